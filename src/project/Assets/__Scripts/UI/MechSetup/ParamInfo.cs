/*
 * Inspector entry linking a weapon parameter type to its UI object and value text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.MechSetup
{
    [System.Serializable]
    public class ParamInfo
    {
        public EParamType m_type;
        public Transform m_obj;
        public Text m_value;

        public enum EParamType
        {
            DAMAGE,
            RANGE,
            RELOAD_TIME,
            BULLETS_COUNT,
            ATTACK_SPEED,
            AOE,
        }
    }
}
