// The code spells weapon, item, EWeaponType and EWeaponSlotType both as MMO.DbProxy.StaticData.X and as StaticData.X,
// and a name cannot stand for a type of another namespace: these point the short spellings at MMO.DbProxy.StaticData.
namespace StaticData
{
    // StaticDb and the account's items hold these, so that a record converts to both spellings.
    public class weapon : MMO.DbProxy.StaticData.weapon
    {
    }

    public class item : MMO.DbProxy.StaticData.item
    {
    }

    // Compared with WeaponController.WeaponType, so its values are of the one enum.
    public static class EWeaponType
    {
        public const MMO.DbProxy.StaticData.EWeaponType GUN = MMO.DbProxy.StaticData.EWeaponType.GUN;
        public const MMO.DbProxy.StaticData.EWeaponType MELEE = MMO.DbProxy.StaticData.EWeaponType.MELEE;
        public const MMO.DbProxy.StaticData.EWeaponType WELD = MMO.DbProxy.StaticData.EWeaponType.WELD;
        public const MMO.DbProxy.StaticData.EWeaponType Granade = MMO.DbProxy.StaticData.EWeaponType.Granade;
        public const MMO.DbProxy.StaticData.EWeaponType ROCKET = MMO.DbProxy.StaticData.EWeaponType.ROCKET;
    }

    // Only the type of a field set in the editor, so an enum with the same values.
    public enum EWeaponSlotType
    {
        WEAPON_SLOT_TYPE_NONE = MMO.DbProxy.StaticData.EWeaponSlotType.WEAPON_SLOT_TYPE_NONE,
        AUTO = MMO.DbProxy.StaticData.EWeaponSlotType.AUTO,
        PISTOL = MMO.DbProxy.StaticData.EWeaponSlotType.PISTOL,
        MELEE = MMO.DbProxy.StaticData.EWeaponSlotType.MELEE,
        GRENADE = MMO.DbProxy.StaticData.EWeaponSlotType.GRENADE,
    }
}
