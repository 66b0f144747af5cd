/*
 * Arms a weapon's auto attack after its attack check has held long enough. Every 0.1 s while
 * equipped, a passing check adds 0.1 to an accumulator and a failing one resets it. Auto attack is
 * allowed once the total exceeds m_delayTime, and a shot resets it.
 */
using UnityEngine;
using LevelObjects;

namespace Core.Weapon
{
    public class SniperTargeting : TargeringModule
    {
        public float m_delayTime = 2;
        
        float m_oldCheckWeaponTime;
        float m_timeAccum;

        public override void Init(WeaponController weapon)
        {
            base.Init(weapon);
            // Starting the sample clock here makes the first check come 0.1 s after Init.
            m_oldCheckWeaponTime = Time.time;
            m_timeAccum = 0;
        }

        public override void OnUpdate()
        {
            if (m_weapon.IsEquipped == false)
                return;

            if (Time.time - m_oldCheckWeaponTime > 0.1f)
            {
                m_oldCheckWeaponTime = Time.time;

                if (m_weapon.CheckAttack())
                    m_timeAccum += 0.1f;
                else
                    m_timeAccum = 0;
            }
        }

        public override bool IsCanAutoAttack()
        {
            return m_timeAccum > m_delayTime;
        }

        public override float GetProgress()
        {
            // Ratio of accumulated time to the delay; it passes 1 once auto attack is allowed,
            // until a shot resets it.
            return m_timeAccum / m_delayTime;
        }

        public override ForeignPlayer GetTarget()
        {
            return null;
        }

        public override void OnShoot()
        {
            m_timeAccum = 0;
        }

        public override bool IsInTargeting()
        {
            return true;
        }

        public override bool IsCanBeginFire()
        {
            return true;
        }
    }
}
