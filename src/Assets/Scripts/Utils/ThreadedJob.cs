/*
 * Runs queued tasks on one dedicated thread, started by the constructor, using two lists that swap
 * roles. Callers append to the write list under a lock and signal an event. The thread runs the
 * other list, then swaps and repeats until the freshly swapped list is empty, and then waits
 * again.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Utils
{
    public class ThreadedJob
    {
        private bool m_IsDone;
        private Thread m_thread;
        private int m_iWriteIndex;
        private object m_Handle = new object();
        private List<Task>[] m_tasks = new List<Task>[2];
        private AutoResetEvent m_autoEvent = new AutoResetEvent(false);

        public ThreadedJob()
        {
            StartThread();
        }

        public bool IsDone
        {
            get
            {
                bool isDone;
                lock (m_Handle)
                {
                    isDone = m_IsDone;
                }
                return isDone;
            }
            set
            {
                lock (m_Handle)
                {
                    m_IsDone = value;
                }
            }
        }

        public void PushTask(Task action)
        {
            lock (m_Handle)
            {
                m_tasks[m_iWriteIndex].Add(action);
            }
            // Signals outside the lock. Several signals sent before the thread waits collapse into
            // one, which still works because the thread drains the lists until a swap finds
            // nothing.
            m_autoEvent.Set();
        }

        public void StartThread()
        {
            m_tasks[0] = new List<Task>();
            m_tasks[1] = new List<Task>();
            m_thread = new Thread(new ThreadStart(Run));
            m_thread.Priority = ThreadPriority.Normal;
            m_thread.Start();
        }

        public void AbortThread()
        {
            if (m_thread != null)
            {
                m_thread.Abort();
            }
        }

        protected void ThreadFunction()
        {
            bool hasWork = true;
            while (hasWork)
            {
                // Reads the non-write list without the lock; callers only append to the write
                // list, which is the other one.
                int count = m_tasks[1 - m_iWriteIndex].Count;
                for (int i = 0; i < count; i++)
                {
                    Task task = m_tasks[1 - m_iWriteIndex][i];
                    // Tasks whose flag has been cleared are skipped, which is how Seeker cancels
                    // them.
                    if (task.m_iNeedProcess == 1)
                    {
                        try
                        {
                            task.m_proc();
                        }
                        catch (Exception ex)
                        {
                            // A failing task is logged, and the remaining tasks still run.
                            UnityEngine.Debug.LogError("ThreadedJob: " + ex.ToString());
                        }
                    }
                }

                lock (m_Handle)
                {
                    m_tasks[1 - m_iWriteIndex].Clear();
                    // For example, the first push lands in list 0. The thread first finds list 1
                    // empty, swaps so list 0 becomes the list it reads, and runs it on the next
                    // pass.
                    m_iWriteIndex = 1 - m_iWriteIndex;
                    if (m_tasks[1 - m_iWriteIndex].Count == 0)
                    {
                        hasWork = false;
                    }
                }
            }
        }

        private void Run()
        {
            try
            {
                while (true)
                {
                    // The loop ends only through an exception, which is logged.
                    m_autoEvent.WaitOne();
                    ThreadFunction();
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ThreadedJob: " + ex.ToString());
            }
            IsDone = true;
        }
    }
}
