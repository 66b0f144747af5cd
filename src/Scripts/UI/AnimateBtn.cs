using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace UI
{
    public class AnimateBtn : MonoBehaviour
    {
        public Sprite m_animSprite;

        private void OnEnable()
        {
            StartCoroutine(StartAnimateBtn());
        }

        private IEnumerator StartAnimateBtn()
        {
            var image = GetComponent<Image>();
            var def = image.sprite;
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
