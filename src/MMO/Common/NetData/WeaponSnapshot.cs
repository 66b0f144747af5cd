using MMO.Common.Operations;

namespace MMO.Common.NetData
{
    // One weapon of a player.
    public class WeaponSnapshot
    {
        // The weapon's static data id.
        public int m_weaponId;
        public EWeaponState m_state;
        // Bullets in the weapon and in store; negative for no limit.
        public int m_currBullets;
        public int m_storageBullets;
    }
}
