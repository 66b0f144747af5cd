using MMO.Common.Mathv;

namespace MMO.Common.NetData
{
    // An item moves (event ItemMoved): where it is, its requested speed in [-1, 1] packed with Flt.PackSByte, and its
    // move direction (yaw) in radians.
    public class ItemMoved
    {
        public int m_itemId;
        public Vec3 m_position;
        public byte m_requestVel;
        public float m_rotation;
    }
}
