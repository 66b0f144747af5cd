/*
 * Generic multicast event wrapping an Action<TProc> that starts with an empty handler, so Invoke
 * works even with no listeners.
 */
using System;

namespace Utils
{
    public class Event<TProc>
    {
        Action<TProc> m_action = (TProc a) => { };

        public Action<TProc> Invoke { get { return m_action; } }

        public void AddListener(Action<TProc> proc)
        {
            m_action += proc;
        }

        public void RemoveListener(Action<TProc> proc)
        {
            m_action -= proc;
        }
    }
}
