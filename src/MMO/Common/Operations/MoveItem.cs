using MMO.Common.Mathv;

namespace MMO.Common.Operations
{
    // An item asks to move: its speed in [-1, 1], its move direction (yaw, radians) and where it is now.
    public class MoveItem
    {
        public class Request
        {
            public int m_itemId;
            public float m_move;
            public float m_rotate;
            public Vec3 m_position;
        }
    }
}
