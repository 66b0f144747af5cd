using MMO.Common.Mathv;

namespace MMO.Common.NetData
{
    // An item as it enters the world (event ItemCreated).
    public class ItemReplicationSnapshot
    {
        public int m_itemId;
        public EItemType m_type;
        // The avatar of this client, or a bullet it cast.
        public bool m_isMine;
        // An EItemStates value.
        public byte m_state;
        public Vec3 m_position;
        // Yaw in radians.
        public float m_rotation;
        public PropertyValue[] m_properties;

        // Players: the weapons by slot (null where the slot is empty) and the active one's id, -1 for none.
        public WeaponSnapshot[] m_weapons;
        public int m_activeWeaponId = -1;

        // Bullets: the bullet's and the weapon's static data ids, the slot it was fired from, who cast it and its target
        // (-1 for none). Weapons lying in the world: m_dbId is the weapon's static data id.
        public int m_dbId;
        public int m_weaponDbId;
        public int m_slotId = -1;
        public int m_casterId = -1;
        public int m_targetId = -1;
    }
}
