// Stand-in for Unity's CharacterController (stubs/UnityEngine): an upright box collider whose Move slides the transform
// axis by axis (y, x, z) up to the solid colliders' world bounds in the way, and reports the colliders it ran into.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        const float Skin = 1e-4f;

        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        bool m_IsGrounded;
        Vector3 m_Velocity;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public bool isGrounded { get { return m_IsGrounded; } }
        public Vector3 velocity { get { return m_Velocity; } }

        // Upright whatever the rotation: radius scaled by the larger of x and z, height by y.
        internal override PhysicsShape Shape
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = Math.Abs(m_Radius) * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
                float h = Math.Max(Math.Abs(m_Height * s.y), r * 2f);
                return PhysicsShape.Box(new Bounds(transform.TransformPoint(m_Center), new Vector3(r * 2f, h, r * 2f)));
            }
        }

        // Solid colliders outside the controller's own hierarchy block the move, except those it already overlaps.
        public void Move(Vector3 motion)
        {
            // Unlike Unity's Move, this returns no CollisionFlags and has no step offset or slope
            // limit, so a blocked axis just stops at the obstacle and never climbs onto it.
            Transform self = transform;
            Vector3 start = self.position;
            m_IsGrounded = false;
            List<Collider> hits = new List<Collider>();
            Vector3 moved = motion;
            if (IsLive)
            {
                Bounds box = Shape.box;
                List<KeyValuePair<Collider, Bounds>> solids = new List<KeyValuePair<Collider, Bounds>>();
                foreach (Collider c in Physics.LiveColliders(~0))
                {
                    if (c == this || c.isTrigger || c.transform.IsChildOf(self)) continue;
                    Bounds b = c.Shape.box;
                    if (Apart(box, b, -1)) solids.Add(new KeyValuePair<Collider, Bounds>(c, b));
                }
                foreach (int axis in new[] { 1, 0, 2 })
                {
                    float d = motion[axis];
                    if (d == 0f) continue;
                    float allowed = Math.Abs(d);
                    List<Collider> blockers = new List<Collider>();
                    foreach (KeyValuePair<Collider, Bounds> s in solids)
                    {
                        if (Apart(box, s.Value, axis)) continue;
                        float gap = d > 0f ? s.Value.min[axis] - box.max[axis] : box.min[axis] - s.Value.max[axis];
                        if (gap < -Skin || gap > allowed + Skin) continue;
                        gap = Math.Max(gap, 0f);
                        if (gap < allowed - Skin) blockers.Clear();
                        if (gap < allowed) allowed = gap;
                        blockers.Add(s.Key);
                    }
                    moved[axis] = Math.Sign(d) * allowed;
                    Vector3 c = box.center;
                    c[axis] += moved[axis];
                    box.center = c;
                    if (blockers.Count == 0) continue;
                    if (axis == 1 && d < 0f) m_IsGrounded = true;
                    foreach (Collider b in blockers) if (!hits.Contains(b)) hits.Add(b);
                }
            }
            self.position = start + moved;
            m_Velocity = Time.deltaTime > 0f ? moved / Time.deltaTime : Vector3.zero;
            foreach (Collider c in hits)
                Physics.SendToObject(gameObject, "OnControllerColliderHit", new ControllerColliderHit { m_Collider = c });
        }

        // True when the boxes don't strictly overlap on the axes other than skipAxis (all axes for -1).
        static bool Apart(Bounds a, Bounds b, int skipAxis)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            for (int i = 0; i < 3; i++)
                if (i != skipAxis && (amin[i] >= bmax[i] - Skin || bmin[i] >= amax[i] - Skin)) return true;
            return false;
        }
    }
}
