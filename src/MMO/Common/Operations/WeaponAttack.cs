using MMO.Common.Mathv;

namespace MMO.Common.Operations
{
    // A shot of a weapon. A ray weapon sends where the ray ended and what it hit; a bullet weapon sends the muzzle
    // direction and, with a targeting module, its target.
    public class WeaponAttack
    {
        public class Request
        {
            public int m_itemId;
            public int m_weaponId;
            public int m_slot;
            public Vec3 m_position;
            // The direction, or for a ray the end point.
            public Vec3 m_direction;
            public int m_targetItemId = -1;
            public int m_hitItemId = -1;
            // The part hit: an EChunks value.
            public int m_chunkId;
        }
    }
}
