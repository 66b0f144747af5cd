using MMO.Common.Mathv;

namespace MMO.Common.Operations
{
    // The client has loaded the level and enters the battle with its loadout.
    public class EnterToWorld
    {
        public class Request
        {
            public string m_accessToken;
            public int m_vehicleId;
            public int m_hatId;
            public int m_parachuteId;
            public Vec4 m_primaryColor;
            public Vec4 m_secondaryColor;
            // The weapon static data id in each slot of the mech, -1 where empty.
            public int[] m_weapons;
        }
    }
}
