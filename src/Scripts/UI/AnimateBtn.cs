/*
 * Swaps the Image on this object between its original sprite and m_animSprite every half second,
 * without end, restarting each time the object is enabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace UI
{
    public class AnimateBtn : MonoBehaviour
    {
        public Sprite m_animSprite;
        private Sprite m_defSprite;

        private void OnEnable()
        {
            StartCoroutine(StartAnimateBtn());
        }

        private IEnumerator StartAnimateBtn()
        {
            var image = GetComponent<Image>();
            // The default is captured only once, so re-enabling while m_animSprite is showing
            // still keeps the real starting sprite.
            if (m_defSprite == null)
            {
                m_defSprite = image.sprite;
            }
            var def = m_defSprite;
            while (true)
            {
                yield return new WaitForSeconds(0.5f);
                image.sprite = m_animSprite;
                yield return new WaitForSeconds(0.5f);
                image.sprite = def;
            }
        }
    }
}
