/*
 * Each frame, fills m_progress with the progress of the active weapon's targeting module. With no
 * local player, weapon or module, the fill keeps its last value.
 */
using Core.Weapon;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class SniperAutoAttackIndicator : MonoBehaviour
    {
        public Image m_progress;

        // Update is called once per frame
        void Update()
        {
            if (Core.Game.Instance.Rules.LocalPlayer == null || Core.Game.Instance.Rules.LocalPlayer.ActiveWeapon == null)
            {
                return;
            }

            TargeringModule tm = Core.Game.Instance.Rules.LocalPlayer.ActiveWeapon.TargeringModule;

            if (tm != null)
            {
                m_progress.fillAmount = tm.GetProgress();
            }
        }
    }
}
