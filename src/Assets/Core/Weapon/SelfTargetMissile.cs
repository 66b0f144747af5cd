/*
 * Declares settings and state for a targeting module with three stages; it overrides none of the
 * base methods, so it reports the base defaults.
 */
using LevelObjects;
using UnityEngine;

namespace Core.Weapon
{
    public class SelfTargetMissile : TargeringModule
    {
        public float m_targetingTime;
        public float m_distance;
        public float m_angle;
        public LayerMask m_layerMask;

        public enum State
        {
            FIND,
            TARGETING,
            TARGET_LOCKED,
        }

        ForeignPlayer m_target;

        State m_state;
        float m_startTargetingTime;
        float m_oldFindTargetTime = 0;
    }
}
