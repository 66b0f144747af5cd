using MMO.Common.Mathv;

namespace MMO.Common.Operations
{
    // An item looks (aims) in a direction.
    public class LookToPoint
    {
        public class Request
        {
            public int m_itemId;
            public Vec3 m_point;
        }
    }
}
