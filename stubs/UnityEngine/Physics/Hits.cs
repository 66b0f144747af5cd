// Stand-in for Unity's RaycastHit, Collision, ContactPoint and ControllerColliderHit (stubs/UnityEngine): the results
// the Physics queries, the contact messages and CharacterController.Move hand to the game.
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }
        public Collider collider { get { return m_Collider; } }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point;

        public Vector3 point { get { return m_Point; } }
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts;

        public Collider collider { get { return m_Collider; } }
        public ContactPoint[] contacts { get { return m_Contacts; } }
    }

    public class ControllerColliderHit
    {
        internal Collider m_Collider;

        public Collider collider { get { return m_Collider; } }
    }
}
