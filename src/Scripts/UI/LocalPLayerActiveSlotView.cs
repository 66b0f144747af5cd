/*
 * Two HUD views for the local player's weapons. LocalPLayerActiveSlotView copies the active
 * weapon's icon every frame. LocalPlayerWeaponSlot binds to the first weapon whose slot type
 * equals m_type. Its Update finds that weapon each frame, styles the slot, notices a new weapon by
 * instance id, and draws the ammo label and the cooldown overlay. OnActivate and DropWeapon act on
 * the same first match when called from button events.
 */
using System;
using MMO.DbProxy;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class LocalPLayerActiveSlotView : MonoBehaviour
    {
        public Image m_icon;

        // Update is called once per frame
        void Update()
        {
            // If either the player or its active weapon is null, the icon keeps whatever sprite it
            // had last.
            if (Core.Game.Instance.Rules.LocalPlayer != null && Core.Game.Instance.Rules.LocalPlayer.ActiveWeapon != null)
            {
                m_icon.sprite = Core.Game.Instance.Rules.LocalPlayer.ActiveWeapon.m_icon;
            }
        }
    }

    public class LocalPlayerWeaponSlot : MonoBehaviour
    {
        public Text m_bulletsCount;
        public Image m_icon;
        public Image m_cooldown;
        public Core.Weapon.ESlotType m_type;
        public CanvasGroup m_canvasGroup;
        public StaticData.EWeaponSlotType m_weaponSlotType;

        /// <summary>
        /// This holds the last counts shown; the label text is rebuilt only when one of them
        /// differs.
        /// </summary>
        private int m_oldBulletsCount = 0;
        private int m_oldStorageBulletsCount = 0;
        /// <summary>
        /// Copied into controller.IsEnable every frame; when false it also keeps the slot dimmed.
        /// </summary>
        private bool m_isEnable = true;

        /// <summary>
        /// A value of -1 means no weapon is bound. It is compared with controller.InstanceId to
        /// notice when a different weapon fills the slot.
        /// </summary>
        private int m_currInstanceId = -1;

        public Button m_dropWeapon;



        /// <summary>
        /// A weapon in an ITEM slot is used at once through OneShoot; any other slot makes its
        /// weapon the active one. The loop stops at the first match.
        /// </summary>
        public void OnActivate()
        {
            foreach (var w in Core.Game.Instance.Rules.LocalPlayer.Weapons)
            {
                if (w != null && w.Slot != null && w.Slot.Type == m_type)
                {
                    if (w.Slot.Type == Core.Weapon.ESlotType.ITEM)
                    {
                        w.OneShoot();
                    }
                    else
                    {
                        Core.Game.Instance.Rules.LocalPlayer.SetActiveWeapon(w);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Asks the server to drop the first weapon in this slot, sending its Id and the slot type
        /// cast to int. Nothing is sent when no weapon matches.
        /// </summary>
        public void DropWeapon()
        {
            Core.Weapon.WeaponController weapon = null;
            foreach (var w in Core.Game.Instance.Rules.LocalPlayer.Weapons)
            {
                if (w != null && w.Slot != null && w.Slot.Type == m_type)
                {
                    weapon = w;
                    break;
                }
            }

            if (weapon != null)
            {
                MMO.Client.Unity.Operations.Cl2Sv_DropWeapon.SendRequest(Core.Game.Instance.NetGame,
                        weapon.Id, (int)m_type);
            }




        }

        private void UpdateBulletsLable(Core.Weapon.WeaponController controller)
        {
            if (controller.BaseWeapon.CurrBulletsCount != m_oldBulletsCount
                || controller.BaseWeapon.StorageBulletsCount != m_oldStorageBulletsCount)
            {
                m_oldBulletsCount = controller.BaseWeapon.CurrBulletsCount;
                m_oldStorageBulletsCount = controller.BaseWeapon.StorageBulletsCount;

                // The cache is updated before this return, so a negative magazine count keeps the
                // label empty until either count changes.
                if (m_oldBulletsCount < 0)
                {
                    m_bulletsCount.text = string.Empty;
                    return;
                }



                // When the weapon's static bullets_count is 1, one total is shown: 1 loaded plus 4
                // stored gives "5". Other weapons show "loaded/stored", for example "12/60".
                if (StaticDb.Instance.weapon[controller.BaseWeapon.Id].bullets_count.Value == 1)
                {
                    m_bulletsCount.text = (m_oldBulletsCount + m_oldStorageBulletsCount).ToString();
                }
                else
                {
                    m_bulletsCount.text = m_oldBulletsCount + "/" + m_oldStorageBulletsCount;
                }
            }
        }

        void Update()
        {
            if (Core.Game.Instance.Rules.LocalPlayer != null)
            {
                Core.Weapon.WeaponController controller = null;
                foreach (var w in Core.Game.Instance.Rules.LocalPlayer.Weapons)
                {
                    if (w != null && w.Slot != null && w.Slot.Type == m_type)
                    {
                        controller = w;
                        break;
                    }
                }


                // A missing weapon, or zero total ammo, greys out the slot. It also resets
                // m_currInstanceId, so a refill or a new weapon restyles the slot on a later
                // frame.
                if (controller == null || controller.BaseWeapon.CurrBulletsCount + controller.BaseWeapon.StorageBulletsCount == 0)
                {
                    m_canvasGroup.alpha = 0.5f;
                    m_canvasGroup.interactable = false;
                    m_icon.color = Color.black;
                    m_bulletsCount.text = string.Empty;
                    if (m_dropWeapon != null)
                    {
                        m_dropWeapon.gameObject.SetActive(false);
                    }
                    m_currInstanceId = -1;
                }
                else
                {
                    if (m_currInstanceId != controller.InstanceId)
                    {
                        // Setting both caches to -999 makes UpdateBulletsLable see a change and
                        // redraw for the new weapon.
                        m_oldBulletsCount = -999;
                        m_oldStorageBulletsCount = -999;
                        m_icon.sprite = controller.m_icon;
                        m_icon.color = Color.white;
                        // Grenades are shown but cannot be clicked.
                        m_canvasGroup.interactable = !(controller.WeaponType == StaticData.EWeaponType.Granade);
                        m_canvasGroup.alpha = 1.0f;
                        if (m_dropWeapon != null)
                        {
                            m_dropWeapon.gameObject.SetActive(true);
                        }
                    }
                    m_currInstanceId = controller.InstanceId;

                    if (!controller.IsCanFire())
                    {
                        m_canvasGroup.alpha = 0.5f;
                    }
                    else
                    {
                        m_canvasGroup.alpha = 1.0f;
                    }

                    UpdateBulletsLable(controller);

                    // A cooldown of 0.5 or less shows no overlay. A longer one fills from 1 down
                    // to 0 as CooldownProgress goes from 0 to 1, so progress 0.25 gives a fill of
                    // 0.75.
                    if (controller.BaseWeapon.Cooldown > 0.5f)
                    {
                        m_cooldown.fillAmount = 1.0f - controller.BaseWeapon.CooldownProgress;
                    }
                    else
                    {
                        m_cooldown.fillAmount = 0.0f;
                    }
                    // Reload is assigned after the cooldown fill, so it takes priority over it.
                    if (controller.BaseWeapon.State == MMO.Common.Operations.EWeaponState.WS_RELOAD)
                    {
                        m_cooldown.fillAmount = 1.0f - controller.BaseWeapon.ReloadProgress;
                    }


                    controller.IsEnable = m_isEnable;

                    // This runs after the IsCanFire alpha is set, so a disabled slot stays dimmed
                    // whatever the fire state.
                    if (!m_isEnable)
                    {
                        m_canvasGroup.alpha = 0.5f;
                        
                    }
                    
                }
            }
            
        }
    }
}
