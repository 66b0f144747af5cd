// Stand-in for Unity's player loop (stubs/UnityEngine): messages, frames, coroutines, Invoke, Destroy, Instantiate,
// level loading through the host's level table, and scene references filled with blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 30f;

        // The host's level table: builds the root components of the named level.
        public static Action<string> LevelBuilder;

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static bool s_buildingAsset;
        static bool s_loading;
        internal static event Action FixedStep;
        static readonly Dictionary<Type, Component> s_shared = new Dictionary<Type, Component>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static string s_pendingLevel;

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float rate;
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return s_objects.Where(go => !go.m_destroyed && !go.transform.root.gameObject.m_asset).ToArray();
        }

        static IEnumerable<Behaviour> Behaviours()
        {
            return SceneObjects().SelectMany(go => go.m_components.OfType<Behaviour>()).ToArray();
        }

        // ---- messages ----

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + ":" + name + ":" + argCount;
            if (!s_methods.TryGetValue(key, out MethodInfo found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
                s_methods[key] = found;
            }
            return found;
        }

        internal static object Call(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            return m == null ? null : m.Invoke(target, null);
        }

        // Calls the message if the target has it; an IEnumerator result runs as a coroutine. Exceptions are logged.
        internal static bool SendMessage(object target, string name, object arg = null)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            object[] args = null;
            if (arg != null || m == null)
            {
                MethodInfo withArg = FindMethod(target.GetType(), name, 1);
                if (withArg != null) { m = withArg; args = new[] { arg }; }
            }
            if (m == null) return false;
            try
            {
                object result = m.Invoke(target, args);
                // Any message returning an IEnumerator starts a coroutine here, Update included;
                // Unity accepts coroutines for Start and event messages such as OnCollisionEnter,
                // but reports an error for Update, LateUpdate and FixedUpdate.
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine, name);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        // ---- lifecycle ----

        internal static void Refresh(Behaviour b)
        {
            if (b.m_destroyed || s_loading) return;
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.m_awoken)
            {
                b.m_awoken = true;
                SendMessage(b, "Awake");
                active = !b.m_destroyed && b.gameObject.activeInHierarchy;
            }
            bool on = active && b.enabled;
            if (on && !b.m_onEnabled)
            {
                b.m_onEnabled = true;
                SendMessage(b, "OnEnable");
            }
            else if (!on && b.m_onEnabled)
            {
                b.m_onEnabled = false;
                SendMessage(b, "OnDisable");
            }
            if (!active && b is MonoBehaviour mb) StopCoroutines(mb, c => true);
        }

        internal static void RefreshTree(Transform root)
        {
            List<Behaviour> all = new List<Behaviour>();
            root.Walk(t => all.AddRange(t.gameObject.m_components.OfType<Behaviour>()));
            foreach (Behaviour b in all) Refresh(b);
        }

        // ---- frames ----

        public static void Frame()
        {
            // Each call hands the fixed FrameTime to Time.Advance and sends FixedUpdate exactly
            // once, whereas Unity's frame time varies and FixedUpdate runs zero or more times per
            // frame on its own fixed timestep.
            Time.Advance(FrameTime);
            foreach (Behaviour b in Behaviours())
                if (b.m_onEnabled && !b.m_started && !b.m_destroyed)
                {
                    b.m_started = true;
                    SendMessage(b, "Start");
                }
            RunMessage("FixedUpdate");
            FixedStep?.Invoke();
            EventSystems.PointerInput.Process();
            RunMessage("Update");
            RunCoroutines(false);
            RunInvokes();
            RunMessage("LateUpdate");
            RunCoroutines(true);
            RunDestroys();
            Input.EndFrame();
            if (s_pendingLevel != null) LoadLevelNow();
        }

        static void RunMessage(string name)
        {
            foreach (Behaviour b in Behaviours())
                if (b.m_onEnabled && b.m_started && !b.m_destroyed && b is MonoBehaviour) SendMessage(b, name);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            Coroutine co = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
            if (routine == null) { co.m_done = true; return co; }
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in s_coroutines.Where(c => c.m_owner == (object)owner && which(c)).ToArray())
            {
                co.m_done = true;
                s_coroutines.Remove(co);
            }
        }

        static void Step(Coroutine co)
        {
            co.m_lastFrame = Time.frameCount;
            co.m_waitUntil = null;
            co.m_endOfFrame = false;
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    co.m_stack.Clear();
                }
                if (!moved)
                {
                    if (co.m_stack.Count > 0) co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { co.m_done = true; s_coroutines.Remove(co); }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.m_stack.Push(nested); continue; }
                if (y is WaitForSeconds wait) { float until = Time.time + wait.m_seconds; co.m_waitUntil = () => Time.time >= until; }
                else if (y is WaitForEndOfFrame) co.m_endOfFrame = true;
                else if (y is Coroutine other) co.m_waitUntil = () => other.m_done;
                else if (y is WWW www) co.m_waitUntil = () => www.isDone;
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner.m_destroyed) { StopCoroutines(co.m_owner, c => true); continue; }
                if (co.m_endOfFrame != endOfFrame || (!endOfFrame && co.m_lastFrame == Time.frameCount)) continue;
                if (co.m_waitUntil != null && !co.m_waitUntil()) continue;
                Step(co);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate)
        {
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + delay, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_invokes.Any(e => e.owner == (object)owner && e.method == method);
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (e.owner.m_destroyed) { s_invokes.Remove(e); continue; }
                if (e.time > Time.time || !s_invokes.Contains(e)) continue;
                if (e.rate > 0f) e.time += e.rate;
                else s_invokes.Remove(e);
                SendMessage(e.owner, e.method);
            }
        }

        // ---- Destroy ----

        internal static void DestroyLater(Object obj, float time)
        {
            s_destroys.Add(new KeyValuePair<Object, float>(obj, time));
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in s_destroys.ToArray())
                if (d.Value <= Time.time)
                {
                    s_destroys.Remove(d);
                    if (!d.Key.m_destroyed) DestroyNow(d.Key);
                }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                go.transform.Walk(t => tree.Add(t.gameObject));
                // As in Unity, every component still answers while the tree's OnDisable and OnDestroy run.
                List<Component> components = tree.SelectMany(g => g.m_components).ToList();
                foreach (Component c in components) SendDestroyMessages(c);
                foreach (Component c in components) DestroyComponent(c);
                foreach (GameObject g in tree) { g.m_destroyed = true; s_objects.Remove(g); }
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
            }
            else if (obj is Transform t)
            {
                // Destroying a Transform here destroys its whole GameObject; Unity refuses to
                // destroy a Transform and logs an error instead.
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_gameObject.m_components.Remove(c);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        static void SendDestroyMessages(Component c)
        {
            if (c.m_destroyed || !(c is Behaviour b)) return;
            if (b.m_onEnabled) { b.m_onEnabled = false; SendMessage(b, "OnDisable"); }
            if (b.m_awoken) { b.m_awoken = false; SendMessage(b, "OnDestroy"); }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            SendDestroyMessages(c);
            if (c is MonoBehaviour mb) { StopCoroutines(mb, co => true); CancelInvoke(mb, null); }
            c.m_destroyed = true;
        }

        // ---- levels ----

        public static void LoadLevel(string name)
        {
            s_pendingLevel = name;
        }

        static void LoadLevelNow()
        {
            string name = s_pendingLevel;
            s_pendingLevel = null;
            foreach (GameObject go in SceneObjects().Where(g => g.transform.m_parent == null && !g.m_keepOnLoad).ToArray())
                DestroyNow(go);
            s_shared.Clear();
            Application.loadedLevelName = name;
            // As a scene loads: every object of the level exists, and is set up, before the first Awake.
            s_loading = true;
            try
            {
                LevelBuilder?.Invoke(name);
            }
            finally
            {
                s_loading = false;
            }
            foreach (GameObject go in SceneObjects().Where(g => g.transform.m_parent == null).ToArray()) RefreshTree(go.transform);
        }

        // ---- scene references ----

        static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        static bool IsGameType(Type t) { return t.Assembly != typeof(EngineLoop).Assembly; }

        internal static void RegisterShared(Component c)
        {
            if (c is MonoBehaviour && IsGameType(c.GetType()) && !c.gameObject.m_asset && !s_shared.ContainsKey(c.GetType()))
                s_shared[c.GetType()] = c;
        }

        static Component FindShared(Type type)
        {
            if (s_shared.TryGetValue(type, out Component c) && c) return c;
            return s_shared.Values.FirstOrDefault(s => s && type.IsInstanceOfType(s));
        }

        // Fills the still-null serialized fields as a scene would: strings, arrays, lists and serializable classes get
        // empty values, GameObject and Transform fields a blank child, engine components a child carrying one (a body's
        // collider or rigidbody: the object's own, when it has one), and the game's own MonoBehaviour types the one object
        // of that type in the level (made a child of its first user).
        internal static void FillReferences(object target, Transform owner, int depth = 0)
        {
            // Fields of serializable classes nested more than seven levels down are left unfilled;
            // Unity's serializer goes ten levels deep.
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type ft = f.FieldType;
                object value = null;
                if (ft == typeof(string)) value = "";
                else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                else if (owner != null && (ft == typeof(GameObject) || ft == typeof(Transform) || ft == typeof(RectTransform))) value = Child(owner, f.Name);
                else if (owner != null && typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && ft != typeof(MonoBehaviour) && ft != typeof(Component) && ft != typeof(Behaviour))
                {
                    if (typeof(MonoBehaviour).IsAssignableFrom(ft) && IsGameType(ft) && !owner.root.gameObject.m_asset)
                        value = FindShared(ft) ?? ((GameObject)Child(owner, ft.Name)).AddComponent(ft);
                    else
                        value = (typeof(Collider).IsAssignableFrom(ft) || ft == typeof(Rigidbody) ? owner.GetComponent(ft) : null)
                            ?? ((GameObject)Child(owner, f.Name)).AddComponent(ft);
                }
                else if (!typeof(Object).IsAssignableFrom(ft) && ft.IsClass && ft.IsSerializable && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(ft);
                    FillReferences(value, null, depth + 1);
                }
                if (value != null) f.SetValue(target, ft == typeof(Transform) || ft == typeof(RectTransform) ? ((GameObject)value).transform : value);
            }
        }

        static object Child(Transform owner, string name)
        {
            GameObject child = new GameObject(name);
            child.m_asset = false;
            child.transform.SetParent(owner, false);
            return child;
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3 position, Quaternion rotation, bool placed)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                // Copies every instance field, serialized or not, so private and NonSerialized
                // state carries over to the clone; Unity's Instantiate copies through
                // serialization, so such fields keep the new object's own values.
                foreach (FieldInfo f in AllFields(original.GetType())) f.SetValue(copy, f.GetValue(original));
                copy.name = original.name + "(Clone)";
                copy.m_destroyed = false;
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Key is Component c) CopyFields(c, pair.Value, map, c is Transform ? typeof(Transform) : typeof(Component));
            if (!placed && (parent == null || worldPositionStays)) { position = source.transform.position; rotation = source.transform.rotation; placed = true; }
            if (placed) { clone.transform.position = position; clone.transform.rotation = rotation; }
            if (parent != null) clone.transform.SetParent(parent, placed);
            foreach (Component c in map.Values.OfType<Component>()) RegisterShared(c);
            RefreshTree(clone.transform);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.m_asset = false;
            go.m_activeSelf = source.m_activeSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                map[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
            }
            foreach (Transform child in source.transform.m_children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.m_parent = go.transform;
                go.transform.m_children.Add(childCopy.transform);
            }
            return go;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, Type stop)
        {
            for (Type t = source.GetType(); t != null && t != stop.BaseType; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) && (t != stop || stop == typeof(Transform)))
                    {
                        object value = CopyValue(f.GetValue(source), map);
                        if (value != Skip) f.SetValue(target, value);
                    }
        }

        static readonly object Skip = new object();

        // Copies a serialized value as Unity's Instantiate does: references inside the copied tree are re-pointed (a
        // listener too, when its target is in the tree), arrays, lists and serializable classes are copied, and what
        // Unity doesn't serialize keeps the new object's own value.
        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            Type type = value.GetType();
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Delegate d) return d.Target is Object t && map.TryGetValue(t, out Object to) ? Delegate.CreateDelegate(type, to, d.Method) : d;
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
            if (type.IsValueType) return type.IsSerializable || !IsGameType(type) ? value : Skip;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), map);
                    if (item != Skip) copy.SetValue(item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) { object c = CopyValue(item, map); if (c != Skip) copy.Add(c); }
                return copy;
            }
            if (type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(type);
                CopyFields(value, copy, map, typeof(object));
                return copy;
            }
            return Skip;
        }
    }
}
