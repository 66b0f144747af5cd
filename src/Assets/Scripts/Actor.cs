/*
 * Moves this object across a hex grid. A left click picks the cell under the mouse as the target,
 * and a Seeker is asked for a path from the object's current cell. Once that path is complete
 * without error, each frame either advances to the next path cell or steps toward it.
 */
using UnityEngine;

public class Actor : MonoBehaviour
{
    public Hex.Grid m_greed;
    public float m_fSpeed;

    private Hex.Seeker m_seeker;
    private Hex.Path m_path;
    private int m_iCurrCell;

    private void Start()
    {
        m_seeker = new Hex.Seeker(m_greed);
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 2000f))
            {
                Hex.Cell target = m_greed.GetCell(hit.point);
                if (target != null)
                {
                    // FindPath returns before the search is done, because the Path is filled on a
                    // worker thread; that is why movement below waits for Complite.
                    m_path = m_seeker.FindPath(m_greed.GetCell(transform.position), target, false);
                    m_iCurrCell = 0;
                }
                else
                {
                    m_path = null;
                }
            }
        }

        if (m_path != null && m_path.Complite && !m_path.Error && m_path.Cells.Length > m_iCurrCell)
        {
            for (int i = 1; i < m_path.Cells.Length; i++)
            {
                Debug.DrawLine(m_path.Cells[i - 1].WorldPos, m_path.Cells[i].WorldPos);
            }

            Hex.Cell next = m_path.Cells[m_iCurrCell];
            Hex.Cell current = m_greed.GetCell(transform.position);
            // A cell counts as reached as soon as the position falls inside it, not when it
            // arrives at the cell's centre.
            if (current == next)
            {
                m_iCurrCell++;
            }
            else
            {
                Vector3 dir = (next.WorldPos - transform.position).normalized;
                transform.position = transform.position + dir * m_fSpeed * Time.deltaTime;
            }
        }
    }
}
