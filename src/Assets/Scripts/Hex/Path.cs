/*
 * Holds the result of a path search between two cells. A worker fills the cell list and sets Error
 * or Complite, and Way lazily turns the cells into world positions. Merge splices another path
 * over the start of this one, and two Bézier helpers turn points into curves.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Hex
{
    public class Path
    {
        private bool m_bError;
        private Cell m_from;
        private Cell m_to;
        private Cell m_realTo;
        private Vector3[] m_way;
        private Cell[] m_cells;
        private bool m_bComplite;

        public Path(Seeker owner, Cell from, Cell to, Cell realTo)
        {
            m_from = from;
            m_to = to;
            m_realTo = realTo;
        }

        public bool Error
        {
            get { return m_bError; }
            set { m_bError = value; }
        }

        public bool Complite
        {
            get { return m_bComplite; }
            set { m_bComplite = value; }
        }

        public Cell From
        {
            get { return m_from; }
        }

        public Cell To
        {
            get { return m_to; }
        }

        public Cell RealTo
        {
            get { return m_realTo; }
        }

        public Vector3[] Way
        {
            get
            {
                // Way is built once from Cells and cached; SetNewWay with a null way forces a
                // rebuild from the new cells on the next read.
                if (m_way == null)
                {
                    m_way = new Vector3[m_cells.Length];
                    for (int i = 0; i < m_way.Length; i++)
                    {
                        m_way[i] = m_cells[i].WorldPos;
                    }
                }
                return m_way;
            }
        }

        public Cell[] Cells
        {
            get { return m_cells; }
        }

        public int Merge(Path path, int iIndex)
        {
            // The new length is the whole other path plus this path's points after iIndex. For
            // example, 10 points here, iIndex 3 and a 4-point path give 10 - 3 + 4 - 1 = 10: the 4
            // new points, then points 4 to 9.
            int length = Way.Length - iIndex + path.Way.Length - 1;
            Vector3[] way = new Vector3[length];
            Cell[] cells = new Cell[length];
            for (int i = 0; i < path.Way.Length; i++)
            {
                way[i] = path.Way[i];
                cells[i] = path.Cells[i];
            }

            int source = iIndex + 1;
            for (int i = path.Way.Length; i < length; i++)
            {
                way[i] = Way[source];
                cells[i] = Cells[source];
                source++;
            }

            SetNewWay(way, cells);
            // The return value is always 1.
            return 1;
        }

        public void SetNewWay(Vector3[] way, Cell[] cells)
        {
            m_way = way;
            m_cells = cells;
        }

        public Vector3[] MakeSmoothCurve(Vector3[] arrayToCurve, float smoothness)
        {
            List<Vector3> points;
            List<Vector3> curvedPoints;
            int pointsLength = 0;
            int curvedLength = 0;

            if (smoothness < 1f)
            {
                smoothness = 1f;
            }

            pointsLength = arrayToCurve.Length;
            // The sample count is points × rounded smoothness. For example, 3 points and
            // smoothness 2 give curvedLength 5 and 6 samples at t = 0, 0.2 … 1. Empty input gives
            // a capacity of -1, which the List constructor rejects.
            curvedLength = pointsLength * Mathf.RoundToInt(smoothness) - 1;
            curvedPoints = new List<Vector3>(curvedLength);

            float t = 0f;
            for (int pointInTimeOnCurve = 0; pointInTimeOnCurve < curvedLength + 1; pointInTimeOnCurve++)
            {
                t = Mathf.InverseLerp(0f, curvedLength, pointInTimeOnCurve);
                points = new List<Vector3>(arrayToCurve);
                // Uses De Casteljau's method: repeated linear blends reduce the copy to one point,
                // the value at t of a single Bézier curve over all input points. Only the first
                // and last inputs lie on the result.
                for (int j = pointsLength - 1; j > 0; j--)
                {
                    for (int i = 0; i < j; i++)
                    {
                        points[i] = (1f - t) * points[i] + t * points[i + 1];
                    }
                }
                curvedPoints.Add(points[0]);
            }

            return curvedPoints.ToArray();
        }

        public Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // Cubic Bernstein form: t = 0 returns p0 and t = 1 returns p3, while p1 and p2 only
            // pull the curve toward them.
            float u = 1f - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            Vector3 p = uuu * p0;
            p += 3f * uu * t * p1;
            p += 3f * u * tt * p2;
            p += ttt * p3;
            return p;
        }
    }
}
