/*
 * Unit of work for ThreadedJob: an action plus a volatile flag that cancels it.
 */
using System;

namespace Utils
{
    public class Task
    {
        public volatile int m_iNeedProcess;
        public Action m_proc;
        public object m_locker = new object();
    }
}
