// Stand-in for Unity's Rigidbody (stubs/UnityEngine): kept values only, no simulation; it marks its colliders as a body
// for the trigger and collision messages.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [SerializeField] bool m_IsKinematic;
        Vector3 m_Velocity;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public void Sleep() { m_Velocity = Vector3.zero; }
    }
}
