using MMO.Common.Mathv;

namespace MMO.Common.Operations
{
    // A bullet that this client cast exploded.
    public class CreateExplosion
    {
        public class Request
        {
            public Vec3 m_position;
            public int m_bulletItemId;
            // The item hit, -1 for none.
            public int m_hitItemId;
            public int m_weaponDbId;
        }
    }
}
