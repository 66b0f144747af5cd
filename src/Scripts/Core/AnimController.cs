using UnityEngine;

namespace Scripts.Core
{
    // Drives the animator of a mech view: the weapon in hand, reloading, firing, speed, standing on the ground, death.
    // The view's animator is looked up at each call, since the mech model can change.
    public class AnimController
    {
        LevelObjects.ItemView m_itemView;

        public void Init(LevelObjects.ItemView itemView)
        {
            m_itemView = itemView;
        }

        public void SetItemId(int iItemId)
        {
            Set("ItemId", iItemId);
        }

        public void SetReload(bool bReload)
        {
            Set("Reload", bReload ? 1 : 0);
        }

        public void SetFire(bool bFire)
        {
            Set("Fire", bFire ? 1 : 0);
        }

        public void UpdateSpeed(float fSpeed)
        {
            Set("Speed", Mathf.RoundToInt(fSpeed));
        }

        public void SetGrounded(bool bGrounded)
        {
            Set("Grounded", bGrounded ? 1 : 0);
        }

        public void SetDead(bool bDead)
        {
            Set("Dead", bDead ? 1 : 0);
        }

        void Set(string strName, int iValue)
        {
            if (m_itemView == null || m_itemView.View == null || m_itemView.View.m_animator == null)
            {
                return;
            }
            m_itemView.View.m_animator.SetInteger(strName, iValue);
        }
    }
}
