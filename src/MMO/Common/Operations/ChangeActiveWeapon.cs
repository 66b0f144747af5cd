namespace MMO.Common.Operations
{
    // The avatar takes another weapon in hand.
    public class ChangeActiveWeapon
    {
        public class Request
        {
            public int m_weaponId;
        }
    }
}
