using MMO.Common.Mathv;
using MMO.Common.Operations;

namespace MMO.Common.NetData
{
    // The payloads of the battle server's item events (see EGameEventCode).

    public class Sv2Cl_ItemDestroyed
    {
        public int m_itemId;
    }

    public class Sv2Cl_ItemProperty
    {
        public int m_itemId;
        public PropertyValue m_property;
    }

    public class Sv2Cl_ItemLookingTo
    {
        public int m_itemId;
        // The look direction.
        public Vec3 m_point;
    }

    public class Sv2Cl_ItemState
    {
        public int m_itemId;
        // An EItemStates value.
        public byte m_state;
    }

    public class Sv2Cl_ItemTeleported
    {
        public int m_itemId;
        public Vec3 m_position;
        // Yaw in radians.
        public float m_rotation;
    }

    public class Sv2Cl_ItemVisibility
    {
        public int m_itemId;
        public bool m_visible;
    }

    public class Sv2Cl_ItemJump
    {
        public int m_itemId;
    }

    public class Sv2Cl_ItemEmoji
    {
        public int m_itemId;
        public string m_emoji;
    }

    // Both ItemAddInteractor and ItemRemoveInteractor; the removal needs only the instance id.
    public class Sv2Cl_ItemInteractor
    {
        public int m_itemId;
        public int m_interactorId;
        public int m_instanceId;
    }

    public class Sv2Cl_ItemWeapons
    {
        public int m_itemId;
        // By slot, null where the slot is empty.
        public WeaponSnapshot[] m_weapons;
        // -1 for none.
        public int m_activeWeaponId;
    }

    public class Sv2Cl_ItemActiveWeapon
    {
        public int m_itemId;
        public int m_weaponId;
    }

    public class Sv2Cl_WeaponState
    {
        public int m_itemId;
        public int m_slot;
        public EWeaponState m_state;
        public int m_currBullets;
        public int m_storageBullets;
    }
}
