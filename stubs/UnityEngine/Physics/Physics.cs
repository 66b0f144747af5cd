// Stand-in for Unity's UnityEngine.Physics (stubs/UnityEngine): not a physics engine, but raycasts and overlaps test the
// active, enabled colliders' world shapes, and each fixed step sends the trigger and collision messages of the pairs
// that start or stop overlapping.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        const int AllLayers = ~0;
        const int DefaultRaycastLayers = ~(1 << 2);

        struct Pair
        {
            public Collider a, b;
            public bool trigger;
        }

        static readonly Dictionary<long, Pair> s_pairs = new Dictionary<long, Pair>();

        static Physics() { EngineLoop.FixedStep += Step; }

        internal static void EnsureStepping() { }

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        }

        // The nearest hit; triggers are hit too (Unity's default queriesHitTriggers).
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in LiveColliders(layerMask))
            {
                RaycastHit hit = new RaycastHit();
                if (c.Shape.Raycast(c, ray, maxDistance, ref hit) && (!found || hit.m_Distance < hitInfo.m_Distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in LiveColliders(layerMask))
                if (c.Shape.OverlapsSphere(position, radius)) found.Add(c);
            return found.ToArray();
        }

        internal static List<Collider> LiveColliders(int layerMask)
        {
            List<Collider> live = new List<Collider>();
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                Collider c = (Collider)o;
                if (c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0) live.Add(c);
            }
            return live;
        }

        // ---- trigger and collision messages ----

        static void Step()
        {
            try
            {
                StepPairs();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void StepPairs()
        {
            List<Collider> live = LiveColliders(AllLayers);
            int n = live.Count;
            PhysicsShape[] shapes = new PhysicsShape[n];
            Rigidbody[] bodies = new Rigidbody[n];
            bool[] dynamic = new bool[n], pushing = new bool[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = live[i].Shape;
                bodies[i] = live[i].attachedRigidbody;
                dynamic[i] = bodies[i] != null || live[i] is CharacterController;
                pushing[i] = bodies[i] != null && !bodies[i].isKinematic;
            }

            Dictionary<long, Pair> current = new Dictionary<long, Pair>();
            List<long> order = new List<long>();
            for (int i = 0; i < n; i++)
            {
                if (!dynamic[i]) continue;
                for (int j = 0; j < n; j++)
                {
                    if (j == i || (dynamic[j] && j < i)) continue;
                    Collider a = live[i], b = live[j];
                    if (a.gameObject == b.gameObject || (bodies[i] != null && bodies[i] == bodies[j])) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !pushing[i] && !pushing[j]) continue;
                    if (!shapes[i].Overlaps(shapes[j])) continue;
                    if (a.GetInstanceID() > b.GetInstanceID()) { Collider t = a; a = b; b = t; }
                    long key = Key(a, b);
                    if (current.ContainsKey(key)) continue;
                    current[key] = new Pair { a = a, b = b, trigger = trigger };
                    order.Add(key);
                }
            }

            foreach (KeyValuePair<long, Pair> old in new List<KeyValuePair<long, Pair>>(s_pairs))
            {
                if (current.TryGetValue(old.Key, out Pair now) && now.trigger == old.Value.trigger) continue;
                s_pairs.Remove(old.Key);
                Notify(old.Value, old.Value.trigger ? "OnTriggerExit" : "OnCollisionExit");
            }
            // Only enter and exit messages are sent. Unity also sends OnTriggerStay and
            // OnCollisionStay on every step while a pair keeps overlapping, which this stub never
            // does.
            foreach (long key in order)
            {
                if (s_pairs.ContainsKey(key)) continue;
                Pair pair = current[key];
                s_pairs[key] = pair;
                Notify(pair, pair.trigger ? "OnTriggerEnter" : "OnCollisionEnter");
            }
        }

        static long Key(Collider a, Collider b) { return ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID(); }

        static void Notify(Pair pair, string message)
        {
            object forA = pair.b, forB = pair.a;
            if (!pair.trigger)
            {
                // Only the other collider and this single contact point are filled in here, where
                // Unity gives the whole contact patch of the collision.
                Vector3 point = pair.a.Shape.ContactPoint(pair.b.Shape);
                ContactPoint[] contacts = { new ContactPoint { m_Point = point } };
                forA = new Collision { m_Collider = pair.b, m_Contacts = contacts };
                forB = new Collision { m_Collider = pair.a, m_Contacts = contacts };
            }
            Send(pair.a, message, forA);
            Send(pair.b, message, forB);
        }

        // To the MonoBehaviours on the collider's object, and on its Rigidbody's object if that is another one.
        static void Send(Collider self, string message, object arg)
        {
            GameObject go = self.gameObject;
            if (go == null) return;
            SendToObject(go, message, arg);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != go) SendToObject(rb.gameObject, message, arg);
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour && !c.m_destroyed) EngineLoop.SendMessage(c, message, arg);
        }
    }
}
