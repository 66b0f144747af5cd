// Stand-in for Unity's UnityEngine.Events (stubs/UnityEngine): UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners stand for those a scene or prefab sets: Instantiate copies them, re-aimed at the copy's own component.
    // Invoke calls a snapshot of the list in order: listeners added or removed meanwhile count from the next Invoke.
    // As in Unity, a listener whose target is a destroyed Object is skipped, and a listener's exception propagates.
    [Serializable]
    public abstract class UnityEventBase
    {
        internal static bool AllowInvoke(Delegate call)
        {
            if (call == null) return false;
            Object target = call.Target as Object;
            return ReferenceEquals(target, null) || target != null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [SerializeField] List<UnityAction> m_calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_calls.Add(call); }
        public void RemoveListener(UnityAction call) { m_calls.Remove(call); }
        public void RemoveAllListeners() { m_calls.Clear(); }
        public void Invoke() { foreach (UnityAction call in m_calls.ToArray()) if (AllowInvoke(call)) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [SerializeField] List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_calls.Remove(call); }
        public void RemoveAllListeners() { m_calls.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in m_calls.ToArray()) if (AllowInvoke(call)) call(arg0); }
    }
}
