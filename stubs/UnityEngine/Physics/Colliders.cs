// Stand-in for Unity's Collider, BoxCollider, SphereCollider and CapsuleCollider (stubs/UnityEngine): shapes kept as
// world bounds (a sphere as a sphere, the others as their world AABB) that the Physics queries and messages test.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public Collider() { Physics.EnsureStepping(); }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Bounds bounds { get { return Shape.box; } }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!IsLive) return false;
            return Shape.Raycast(this, ray, maxDistance, ref hitInfo);
        }

        internal bool IsLive { get { return !m_destroyed && m_Enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
        internal abstract PhysicsShape Shape { get; }

        // The world AABB of a local box through the transform (position, rotation and lossy scale).
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Matrix4x4 m = t.localToWorldMatrix;
            Vector3 e = size * 0.5f;
            Vector3 world = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(center), world * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        /// <summary>
        /// This box follows the rotation only through its world AABB. A unit cube turned 45 degrees
        /// about Y is tested as a box about 1.41 wide in x and z, so rays and overlaps near its
        /// corners hit here where Unity's oriented box would miss.
        /// </summary>
        internal override PhysicsShape Shape { get { return PhysicsShape.Box(WorldBox(transform, m_Center, m_Size)); } }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override PhysicsShape Shape
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                return PhysicsShape.Sphere(transform.TransformPoint(m_Center), Math.Abs(m_Radius) * scale);
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override PhysicsShape Shape
        {
            get
            {
                float d = Math.Abs(m_Radius) * 2f;
                Vector3 size = new Vector3(d, d, d);
                if (m_Direction >= 0 && m_Direction <= 2) size[m_Direction] = Math.Max(Math.Abs(m_Height), d);
                // A capsule of radius 0.5 and height 2 along Y fills a 1 by 2 by 1 box. Its
                // rounded ends are tested as that box's square corners, unlike Unity's true
                // capsule.
                return PhysicsShape.Box(WorldBox(transform, m_Center, size));
            }
        }
    }
}
