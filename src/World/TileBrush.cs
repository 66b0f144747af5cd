using UnityEngine;

namespace World
{
    // A map tile that joins with the tiles beside it: it shows the look that matches which of its four sides
    // (north 1, east 2, south 4, west 8) have a tile of its own name or of a name in Neighbors.
    public class TileBrush : MonoBehaviour
    {
        public string[] m_arNeighbors;
        // The look for each mask of joined sides; null where the tile has none.
        public Transform[] m_arJoinViews;

        int m_iJoinMask = -1;

        public string[] Neighbors
        {
            get { return m_arNeighbors; }
        }

        // True when the look changed, so that the tiles around update in turn.
        public bool UpdateTile(int x, int y, Map map)
        {
            int iMask = 0;
            if (map.GetTileBrush(x, y + 1, name) != null) iMask |= 1;
            if (map.GetTileBrush(x + 1, y, name) != null) iMask |= 2;
            if (map.GetTileBrush(x, y - 1, name) != null) iMask |= 4;
            if (map.GetTileBrush(x - 1, y, name) != null) iMask |= 8;

            if (iMask == m_iJoinMask)
            {
                return false;
            }
            m_iJoinMask = iMask;
            if (m_arJoinViews != null)
            {
                for (int i = 0; i < m_arJoinViews.Length; i++)
                {
                    if (m_arJoinViews[i] != null)
                    {
                        m_arJoinViews[i].gameObject.SetActive(i == iMask);
                    }
                }
            }
            return true;
        }
    }
}
