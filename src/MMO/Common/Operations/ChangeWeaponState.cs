namespace MMO.Common.Operations
{
    // A weapon starts or stops firing, or reloads.
    public class ChangeWeaponState
    {
        public class Request
        {
            public int m_weaponId;
            public byte m_slotType;
            public EWeaponState m_state;
        }
    }
}
