namespace MMO.DbProxy.StaticData
{
    // The values of weapon.weapon_type_id.
    public enum EWeaponType
    {
        GUN = 0,
        MELEE = 1,
        WELD = 2,
        Granade = 3,
        ROCKET = 4,
    }

    // The values of weapon.weapon_slot_type_id: the mech's slot a weapon goes in.
    public enum EWeaponSlotType
    {
        WEAPON_SLOT_TYPE_NONE = 0,
        AUTO = 1,
        PISTOL = 2,
        MELEE = 3,
        GRENADE = 4,
    }

    // The older names of weapon.weapon_slot_type_id, which the weapon pick-up screen uses; the first four are the same slots
    // as AUTO, PISTOL, MELEE and GRENADE.
    public enum WeaponSlotType
    {
        WEAPON_SLOT_MAIN = 1,
        WEAPON_SLOT_ADDITIONAL = 2,
        WEAPON_SLOT_MELEE = 3,
        WEAPON_SLOT_GRENADE = 4,
        WEAPON_SLOT_SECONDARY = 5,
        WEAPON_SLOT_DAGGER = 6,
        WEAPON_SLOT_HEAVY = 7,
    }

    // The part of a unit that a shot hit.
    public enum EChunks
    {
        NONE = 0,
        BODY = 1,
        HEAD = 2,
    }
}
