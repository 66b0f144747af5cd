/*
 * Requests paths asynchronously. FindPath hands an A* search over the grid's static or dynamic nav
 * map to one of four worker threads shared by all seekers, and returns a Path at once that the
 * worker later fills and flags Complite. Each seeker keeps its latest path and task, so repeated
 * requests reuse them and a superseded request is cancelled.
 */
using System;

namespace Hex
{
    public class SeekerTask : Utils.Task
    {
        /// <summary>
        /// Target and start indices, compared against new requests to detect repeats.
        /// </summary>
        public int m_iToX;
        public int m_iToY;
        public int m_iFromX;
        public int m_iFromY;
    }

    public class Seeker
    {
        private static int s_taskCount;
        /// <summary>
        /// Created by the first Seeker and shared by every later one.
        /// </summary>
        private static Utils.ThreadedJob[] s_thread = null;

        private Path m_currentPath;
        private SeekerTask m_task;
        private Grid m_grid;
        private bool m_bEnable = true;

        public Seeker(Grid grid)
        {
            m_grid = grid;
            if (s_thread == null)
            {
                s_thread = new Utils.ThreadedJob[4];
                for (int i = 0; i < s_thread.Length; i++)
                {
                    s_thread[i] = new Utils.ThreadedJob();
                }
            }
        }

        public bool Enabled
        {
            get { return m_bEnable; }
            set { m_bEnable = value; }
        }

        public Path FindPath(Cell from, Cell to, bool bWithDinamic = false)
        {
            Cell realTo = to;
            // When the endpoints match and the search is still running, the in-flight path is
            // returned instead of starting a new search.
            if (m_currentPath != null && m_currentPath.From == from && m_currentPath.To == to && !m_currentPath.Complite)
            {
                return m_currentPath;
            }

            if (m_task != null)
            {
                // When the coordinates match the last task, the current path is returned even if
                // it has already finished or failed.
                if (m_task.m_iToX == to.X && m_task.m_iToY == to.Y && m_task.m_iFromX == from.X && m_task.m_iFromY == from.Y)
                {
                    return m_currentPath;
                }
                // Cancels the older task: the worker skips it if it has not started, but a search
                // already running still finishes and fills its own Path.
                m_task.m_iNeedProcess = 0;
            }

            Path path = m_currentPath = new Path(this, from, to, realTo);
            m_task = new SeekerTask { m_iToX = to.X, m_iToY = to.Y, m_iFromX = from.X, m_iFromY = from.Y };
            m_task.m_iNeedProcess = 1;
            m_task.m_proc = new Action(() =>
            {
                SGSAstar.GridMap navMap = m_grid.StaticNavMap;
                if (bWithDinamic)
                {
                    navMap = m_grid.DynamicNavMap;
                }

                SGSAstar.NativeAStar.SNodeIndex start = new SGSAstar.NativeAStar.SNodeIndex(from.X, from.Y);
                SGSAstar.NativeAStar.SNodeIndex goal = new SGSAstar.NativeAStar.SNodeIndex(to.X, to.Y);
                SGSAstar.NativeAStar.SNodeIndex[] nodes = SGSAstar.NativeAStar.FindPath(start, goal, navMap);

                if (nodes != null)
                {
                    int index = 0;
                    Cell[] cells = new Cell[nodes.Length];
                    foreach (SGSAstar.NativeAStar.SNodeIndex node in nodes)
                    {
                        cells[index] = m_grid.Cells[node.i, node.j];
                        index++;
                    }
                    // Cells or Error are written first and Complite last, each under a lock on the
                    // Path.
                    lock (path)
                    {
                        path.SetNewWay(null, cells);
                    }
                }
                else
                {
                    lock (path)
                    {
                        path.Error = true;
                    }
                }

                lock (path)
                {
                    path.Complite = true;
                }
            });

            // Workers are chosen round-robin by a static counter shared by all seekers.
            s_thread[s_taskCount % s_thread.Length].PushTask(m_task);
            s_taskCount++;
            return m_currentPath;
        }
    }
}
