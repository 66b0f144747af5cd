/*
 * Asks to buy a weapon by id; the response echoes the id with success.
 */
namespace MMO.Common.Operations
{
    public class Cl2Rc_TryBuyWeapon
    {
        public class Request
        {
            public int m_weaponId;
        }

        public class Response
        {
            public bool m_success;
            public int m_weaponId;
        }
    }
}
