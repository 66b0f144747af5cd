/*
 * One hex cell of a Grid, keeping its centre relative to the grid, its size halves and its grid
 * indices. It mirrors its passability into the grid's two navigation maps: the static map tracks
 * only the type, while the dynamic map also folds in Lock.
 */
using UnityEngine;

namespace Hex
{
    public class Cell
    {
        private EType m_eType;
        private Vector3 m_vCenter;
        private float m_fHorizontal;
        private float m_fVertival;
        private int m_iX;
        private int m_iY;
        private Grid m_parentGrid;
        private bool m_bLocked;

        public Cell(Grid grid, Vector3 vPos, float fH, float fV, int x, int y)
        {
            m_vCenter = vPos;
            m_fHorizontal = fH;
            m_fVertival = fV;
            m_iX = x;
            m_iY = y;
            m_bLocked = false;
            m_parentGrid = grid;
            // The grid's nav maps must exist before any cell is built, since this constructor
            // writes into both of them.
            m_parentGrid.StaticNavMap.SetState(m_iX, m_iY, IsFree);
            m_parentGrid.DynamicNavMap.SetState(m_iX, m_iY, IsFree);
        }

        public Vector3 Center
        {
            get { return m_vCenter; }
        }

        public EType Type
        {
            get { return m_eType; }
            set
            {
                m_eType = value;
                m_parentGrid.StaticNavMap.SetState(m_iX, m_iY, IsFree);
                // The dynamic map gets plain IsFree here; a lock is folded into it only through
                // UpdateDynamicMap.
                m_parentGrid.DynamicNavMap.SetState(m_iX, m_iY, IsFree);
            }
        }

        public Vector3 WorldPos
        {
            // Only the grid's position is added to the centre; the grid's rotation and scale are
            // not applied.
            get { return m_parentGrid.transform.position + m_vCenter; }
        }

        public int X
        {
            get { return m_iX; }
        }

        public int Y
        {
            get { return m_iY; }
        }

        public bool IsFree
        {
            get { return m_eType != EType.NOT_PASS; }
        }

        public float Height
        {
            get { return m_vCenter.y; }
            set { m_vCenter.y = value; }
        }

        public CellXml ToCellXml()
        {
            return new CellXml() { t = (int)m_eType, h = Height };
        }

        public bool IsInside(Vector3 vPoint)
        {
            float dx = Mathf.Abs(vPoint.x - WorldPos.x);
            float dz = Mathf.Abs(vPoint.z - WorldPos.z);
            if (dx > m_fVertival * 2f || dz > m_fHorizontal)
            {
                return false;
            }
            // This is a flat-topped hex test in the XZ plane. For example, with radius 1 (vertical
            // 0.5, horizontal 0.866), the corner dx = 1, dz = 0 gives 0.866 - 0.866 = 0, which
            // lies exactly on the edge.
            return 2f * m_fVertival * m_fHorizontal - m_fHorizontal * dx - m_fVertival * dz >= 0f;
        }

        public void Lock()
        {
            m_bLocked = true;
            UpdateDynamicMap();
        }

        public void UnLock()
        {
            m_bLocked = false;
            UpdateDynamicMap();
        }

        public void UpdateDynamicMap()
        {
            m_parentGrid.DynamicNavMap.SetState(m_iX, m_iY, IsFree && !m_bLocked);
        }
    }
}
