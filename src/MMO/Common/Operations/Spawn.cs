/*
 * Battle requests: a rules input with keys and values, a vehicle change with its colors as float
 * arrays, equipping a weapon to a slot, and a spawn with no fields.
 */
namespace MMO.Common.Operations
{
    // The player's inputs that the rules take (SendGameRulesEvent.m_input).
    public enum EWeaponInput : byte
    {
        WI_JUMP,
    }

    public class SendGameRulesEvent
    {
        public class Request
        {
            public byte m_input;
            /// <summary>
            /// m_keys[i] pairs with m_values[i], and both travel as object[].
            /// </summary>
            public string[] m_keys;
            public string[] m_values;
        }
    }

    public class ChangeVehicle
    {
        public class Request
        {
            public int m_vehicleId;
            public float[] m_primaryColor;
            public float[] m_secondaryColor;
        }
    }

    public class EquipWeapon
    {
        public class Request
        {
            public int m_weaponDbId;
            public int m_slot;
        }
    }

    public class Spawn
    {
        public class Request
        {
        }
    }
}
