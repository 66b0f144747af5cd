// Stand-in helper for Unity's physics (stubs/UnityEngine): the simple world shape of a collider (an AABB, or a sphere)
// with the overlap, closest-point and ray tests the queries, the CharacterController and the contact messages use.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only axis-aligned boxes and spheres are modelled, so every test here works on those two
    /// forms, while Unity's physics also tests rotated boxes, capsules and mesh colliders by their
    /// own shapes.
    /// </summary>
    internal struct PhysicsShape
    {
        public Bounds box;
        public bool isSphere;
        public Vector3 center;
        public float radius;

        public static PhysicsShape Box(Bounds box) { return new PhysicsShape { box = box, center = box.center }; }
        public static PhysicsShape Sphere(Vector3 center, float radius)
        {
            return new PhysicsShape { box = new Bounds(center, Vector3.one * radius * 2f), isSphere = true, center = center, radius = radius };
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            if (!isSphere) return box.ClosestPoint(p);
            Vector3 d = p - center;
            float m = d.magnitude;
            return m <= radius ? p : center + d * (radius / m);
        }

        public bool OverlapsSphere(Vector3 c, float r)
        {
            if (isSphere) return (c - center).sqrMagnitude <= (r + radius) * (r + radius);
            return box.SqrDistance(c) <= r * r;
        }

        public bool Overlaps(PhysicsShape o)
        {
            if (isSphere) return o.OverlapsSphere(center, radius);
            if (o.isSphere) return OverlapsSphere(o.center, o.radius);
            return box.Intersects(o.box);
        }

        // A point of the contact between two overlapping shapes.
        public Vector3 ContactPoint(PhysicsShape o)
        {
            if (isSphere) return o.ClosestPoint(center);
            if (o.isSphere) return ClosestPoint(o.center);
            Vector3 a = box.min, b = box.max, oa = o.box.min, ob = o.box.max;
            // For two boxes the point is the middle of their overlap box: x spans [0,2] and [1,3]
            // give (max(0,1) + min(2,3)) * 0.5 = 1.5. Unity's solver computes its own contact
            // points instead, and they need not fall there.
            return new Vector3(Math.Max(a.x, oa.x) + Math.Min(b.x, ob.x), Math.Max(a.y, oa.y) + Math.Min(b.y, ob.y), Math.Max(a.z, oa.z) + Math.Min(b.z, ob.z)) * 0.5f;
        }

        // As Unity: a ray that starts inside the shape doesn't hit it.
        public bool Raycast(Collider owner, Ray ray, float maxDistance, ref RaycastHit hit)
        {
            Vector3 o = ray.origin, d = ray.direction;
            if (d.sqrMagnitude < 1e-12f) return false;
            float t;
            Vector3 normal;
            if (isSphere)
            {
                Vector3 oc = o - center;
                float b = Vector3.Dot(oc, d), c = oc.sqrMagnitude - radius * radius;
                if (c < 0f) return false;
                float disc = b * b - c;
                if (disc < 0f) return false;
                t = -b - (float)Math.Sqrt(disc);
                if (t < 0f) return false;
                normal = (o + d * t - center).normalized;
            }
            else
            {
                Vector3 lo = box.min, hi = box.max;
                float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
                int axis = -1;
                float sign = 0f;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(d[i]) < 1e-12f)
                    {
                        if (o[i] < lo[i] || o[i] > hi[i]) return false;
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                    float s = -1f;
                    if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                    if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
                    tMax = Math.Min(tMax, t2);
                    if (tMin > tMax) return false;
                }
                if (axis < 0 || tMin < 0f) return false;
                t = tMin;
                normal = Vector3.zero;
                normal[axis] = sign;
            }
            if (t > maxDistance) return false;
            hit.m_Point = o + d * t;
            hit.m_Normal = normal;
            hit.m_Distance = t;
            hit.m_Collider = owner;
            return true;
        }
    }
}
