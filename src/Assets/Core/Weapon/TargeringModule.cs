/*
 * Base component for weapon targeting: Init stores the weapon for subclasses, and the defaults
 * mean no auto attack, no progress, no target, not targeting and no permission to begin fire.
 */
using UnityEngine;
using LevelObjects;

namespace Core.Weapon
{
    public class TargeringModule : MonoBehaviour
    {
        protected WeaponController m_weapon;

        public virtual void Init(WeaponController weapon)
        {
            this.m_weapon = weapon;
        }

        public virtual bool IsCanAutoAttack()
        {
            return false;
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnShoot()
        {

        }

        public virtual float GetProgress()
        {
            return 0;
        }

        public virtual ForeignPlayer GetTarget()
        {
            return null;
        }

        public virtual bool IsInTargeting()
        {
            return false;
        }

        public virtual bool IsCanBeginFire()
        {
            return false;
        }
    }
}
