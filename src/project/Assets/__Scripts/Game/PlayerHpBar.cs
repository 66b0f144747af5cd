/*
 * Each frame, sets the fill of an image to the local player's HP progress, starting full; while
 * there is no local player the bar keeps its last value.
 */
using Core.Weapon;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class LocalPlayerHpBar : MonoBehaviour
    {

        public Image m_progress;
        // Use this for initialization
        void Start ()
        {
            m_progress.fillAmount = 1.0f;
        }
	
        // Update is called once per frame
        void Update()
        {
            if (Core.Game.Instance.Rules.LocalPlayer != null)
            {
                m_progress.fillAmount = Core.Game.Instance.Rules.LocalPlayer.HpProgress;
            }
        }
    }
}
