using MMO.Common.Mathv;

namespace MMO.Common.NetData
{
    // The server's position of the avatar (event ItemSynchPos).
    public class ItemSynchPos
    {
        public int m_itemId;
        public Vec3 m_position;
    }
}
