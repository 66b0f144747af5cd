/*
 * Builds and keeps a flat-topped hex grid of Cells arranged in columns, either generated from
 * child colliders or loaded from a per-level XML file in streaming assets. It owns the static and
 * dynamic navigation maps that the cells write into. Cell (x, y) sits at 1.5·radius·x along X and
 * 2·halfHeight·y along Z, with odd columns shifted up by halfHeight. GetCell, the neighbour
 * helpers and the XML layout all rely on this placement. Save and Load round-trip cell types and
 * heights through GridXml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace Hex
{
    [ExecuteInEditMode]
    public class Grid : MonoBehaviour
    {
        public int m_iWidth;
        public int m_iHeight;
        public float m_fRadius;
        public bool m_bRecordingPlayerPath;
        public bool m_bDebugDraw;

        /// <summary>
        /// Indexed as [column, row]; this stays null until Generate runs or Load finds a file.
        /// </summary>
        private Cell[,] m_arCells;
        /// <summary>
        /// Set once DrawHex has filled m_vDebugHexLines; CreateHole reads that same table.
        /// </summary>
        private bool m_bDebuHexLinesInited;
        private SGSAstar.GridMap m_staticNavMap;
        private SGSAstar.GridMap m_dymanicNavMap;
        /// <summary>
        /// Holds six hex edges as start/end pairs of unit corner directions, filled lazily by
        /// DrawHex.
        /// </summary>
        private Vector3[] m_vDebugHexLines = new Vector3[12];

        public SGSAstar.GridMap StaticNavMap
        {
            get { return m_staticNavMap; }
        }

        public SGSAstar.GridMap DynamicNavMap
        {
            get { return m_dymanicNavMap; }
        }

        public Cell[,] Cells
        {
            get { return m_arCells; }
        }

        private void Start()
        {
            // Load leaves the grid unchanged when no file exists for the current level.
            Load();
        }

        /// <summary>
        /// Returns up to six neighbour indices and drops any that fall outside the width and
        /// height. Because odd columns sit half a row higher, an even column's side neighbours are
        /// rows y-1 and y, while an odd column's are rows y and y+1. For example, (2,3) gives
        /// (1,2),(1,3),(2,2),(2,4),(3,2),(3,3), and (1,3) gives
        /// (0,3),(0,4),(1,2),(1,4),(2,3),(2,4).
        /// </summary>
        public static List<CellId> GetNeighboringCellsIndex(int x, int y, int iWidth, int iHeight)
        {
            List<CellId> result = new List<CellId>();
            bool isOddColumn = x % 2 == 1;
            if (!isOddColumn)
            {
                for (int i = x - 1; i <= x + 1; i++)
                {
                    int maxJ = y;
                    if (i == x)
                    {
                        maxJ = y + 1;
                    }
                    for (int j = y - 1; j <= maxJ; j++)
                    {
                        if (i == x && j == y)
                            continue;
                        if (i < 0 || j < 0 || i >= iWidth || j >= iHeight)
                            continue;

                        CellId id = new CellId();
                        id.i = i;
                        id.j = j;
                        result.Add(id);
                    }
                }
            }
            else
            {
                for (int i = x - 1; i <= x + 1; i++)
                {
                    int maxJ = y + 1;
                    int minJ = y;
                    if (i == x)
                    {
                        minJ = y - 1;
                    }
                    for (int j = minJ; j <= maxJ; j++)
                    {
                        if (i == x && j == y)
                            continue;
                        if (i < 0 || j < 0 || i >= iWidth || j >= iHeight)
                            continue;

                        CellId id = new CellId();
                        id.i = i;
                        id.j = j;
                        result.Add(id);
                    }
                }
            }
            return result;
        }

        public List<Cell> GetNeighboringCells(int x, int y, Predicate<Cell> isValidCell = null)
        {
            List<Cell> result = new List<Cell>();
            List<CellId> indices = GetNeighboringCellsIndex(x, y, m_iWidth, m_iHeight);
            foreach (CellId id in indices)
            {
                // The predicate is optional; cells it rejects are skipped, not replaced.
                if (isValidCell != null && !isValidCell(m_arCells[id.i, id.j]))
                    continue;
                result.Add(m_arCells[id.i, id.j]);
            }
            return result;
        }

        public Cell GetNearNeighboringCell(Vector3 vPoint, int x, int y, Predicate<Cell> isValidCell = null)
        {
            // Returns null when no neighbour passes the predicate; the cell at (x, y) itself is
            // never a candidate.
            float minDistance = 9999999f;
            Cell nearest = null;
            List<Cell> neighbors = GetNeighboringCells(x, y, null);
            foreach (Cell cell in neighbors)
            {
                if (isValidCell != null && !isValidCell(cell))
                    continue;

                float distance = Vector3.Distance(vPoint, transform.position + cell.Center);
                if (distance < minDistance)
                {
                    nearest = cell;
                    minDistance = distance;
                }
            }
            return nearest;
        }

        public Cell GetDirectedNeighboringCell(Cell source, Vector3 vDir)
        {
            // Probes one radius from the source centre along vDir and picks the neighbour closest
            // to that point. vDir is not normalized here, so its length scales the probe distance.
            return GetNearNeighboringCell(source.WorldPos + vDir * m_fRadius, source.X, source.Y, null);
        }

        public Cell GetCell(Vector3 vPoint)
        {
            // halfHeight is cos 30° times the radius, the distance from centre to edge; with
            // radius 1 it is 0.866, so rows are 1.732 apart.
            float halfHeight = Mathf.Cos(0.5235988f) * m_fRadius;
            int x = (int)((vPoint.x - transform.position.x) / (m_fRadius * 1.5f));
            // Truncation gives a first guess; for example, radius 1 and local point (1.6, 0.9)
            // give x = 1, y = 0, whose centre (1.5, 0.866) contains the point. Because the cast
            // truncates toward zero, points slightly below the origin also map to index 0.
            int y = (int)((vPoint.z - transform.position.z) / (halfHeight * 2f));
            if (x >= m_iWidth || y >= m_iHeight || x < 0 || y < 0)
            {
                return null;
            }

            if (Cells[x, y].IsInside(vPoint))
            {
                return Cells[x, y];
            }

            // The guess can be off by one because hexes do not fill the rectangular estimate and
            // odd columns are shifted, so the neighbours are tested as well; the method returns
            // null if none of them contains the point.
            List<Cell> neighbors = GetNeighboringCells(x, y, null);
            foreach (Cell cell in neighbors)
            {
                if (cell.IsInside(vPoint))
                {
                    return cell;
                }
            }
            return null;
        }

        public bool IsNeighboring(Cell first, Cell second)
        {
            List<Cell> neighbors = GetNeighboringCells(first.X, first.Y, null);
            foreach (Cell cell in neighbors)
            {
                if (cell == second)
                {
                    return true;
                }
            }
            return false;
        }

        public void RecalcHeight()
        {
            foreach (Cell cell in m_arCells)
            {
                Ray ray = new Ray();
                // Casts from 10 units above the cell's current centre down 20 units, so only
                // ground within 10 units of the present height is found. Cells with no hit keep
                // their height.
                ray.origin = cell.WorldPos + new Vector3(0f, 10f, 0f);
                ray.direction = new Vector3(0f, -1f, 0f);

                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 20f))
                {
                    // Height is stored relative to the grid's Y, which moves the cell centre and
                    // therefore its WorldPos.
                    cell.Height = hit.point.y - transform.position.y;
                }
            }
        }

        private GridXml ToGridXml()
        {
            GridXml xml = new GridXml();
            xml.m_iWidth = m_iWidth;
            xml.m_iHeight = m_iHeight;
            xml.m_fRadius = m_fRadius;
            xml.m_arCells = new CellXml[m_iWidth * m_iHeight];
            for (int x = 0; x < m_iWidth; x++)
            {
                for (int y = 0; y < m_iHeight; y++)
                {
                    // Cells are flattened row by row at index y·width + x; for example, width 4
                    // puts (1, 2) at 9. FromGridXml reads the same layout.
                    xml.m_arCells[y * m_iWidth + x] = m_arCells[x, y].ToCellXml();
                }
            }
            return xml;
        }

        public void Save()
        {
            string levelName = Application.loadedLevelName;
            // Uses one file per loaded level, named after that level, in streaming assets;
            // FileMode.Create overwrites any existing file.
            string path = Application.streamingAssetsPath + "/" + levelName + ".xml";
            if (!Directory.Exists(Application.streamingAssetsPath))
            {
                Directory.CreateDirectory(Application.streamingAssetsPath);
            }

            using (FileStream stream = File.Open(path, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GridXml));
                serializer.Serialize(stream, ToGridXml());
                stream.Close();
            }
        }

        public GridXml Load()
        {
            string levelName = Application.loadedLevelName;
            string path = Application.streamingAssetsPath + "/" + levelName + ".xml";
            if (!File.Exists(path))
            {
                return null;
            }

            using (FileStream stream = File.Open(path, FileMode.Open))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are rejected and no external resources are resolved while reading.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;

                XmlSerializer serializer = new XmlSerializer(typeof(GridXml));
                GridXml xml;
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    xml = serializer.Deserialize(reader) as GridXml;
                }
                // The file's width, height and radius replace the inspector values before the
                // cells are rebuilt.
                FromGridXml(xml);
                stream.Close();
                return xml;
            }
        }

        private void FromGridXml(GridXml xml)
        {
            m_iWidth = xml.m_iWidth;
            m_iHeight = xml.m_iHeight;
            m_fRadius = xml.m_fRadius;
            m_arCells = new Cell[m_iWidth, m_iHeight];
            // Both nav maps are created before the cells, whose constructors write into them.
            m_staticNavMap = new SGSAstar.GridMap(m_iWidth, m_iHeight);
            m_dymanicNavMap = new SGSAstar.GridMap(m_iWidth, m_iHeight);

            float halfHeight = Mathf.Cos(0.5235988f) * m_fRadius;
            float halfRadius = m_fRadius * 0.5f;
            // Starts one step before cell (0,0), so the first increments put that cell at the
            // origin.
            Vector3 pos = new Vector3(-m_fRadius * 1.5f, 0f, -halfHeight * 2f);
            for (int x = 0; x < m_iWidth; x++)
            {
                pos.x += m_fRadius * 1.5f;
                if (x % 2 == 1)
                {
                    // Odd columns are raised by halfHeight, and pos.z is reset after each column.
                    pos.z += halfHeight;
                }
                for (int y = 0; y < m_iHeight; y++)
                {
                    CellXml cellXml = xml.m_arCells[y * m_iWidth + x];
                    pos.z += halfHeight * 2f;
                    // The saved height is added to Y. fH receives halfHeight and fV receives half
                    // the radius, the pair Cell.IsInside expects.
                    m_arCells[x, y] = new Cell(this, pos + new Vector3(0f, cellXml.h, 0f), halfHeight, halfRadius, x, y);
                    // Setting Type after construction rewrites both nav maps with the loaded
                    // passability.
                    m_arCells[x, y].Type = (EType)cellXml.t;
                }
                pos.z = -halfHeight * 2f;
            }
        }

        private void OnDrawGizmos()
        {
            if (!m_bDebugDraw)
            {
                return;
            }

            if (m_arCells != null)
            {
                foreach (Cell cell in m_arCells)
                {
                    float radius = m_fRadius;
                    // Only free cells are drawn, in green at 95% of the radius; blocked cells are
                    // skipped.
                    if (cell.IsFree)
                    {
                        Gizmos.color = Color.green;
                    }
                    else
                    {
                        continue;
                    }
                    DrawHex(cell.WorldPos, radius * 0.95f);
                }
            }
        }

        private void DrawHex(Vector3 vPos, float fRadius)
        {
            // The direction table is built on first use and then reused, including by CreateHole.
            if (!m_bDebuHexLinesInited)
            {
                m_bDebuHexLinesInited = true;
                float sin = Mathf.Sin(1.0471976f);
                float cos = Mathf.Cos(1.0471976f);
                // Each pair is one edge between adjacent corners of a flat-topped hex: (-cos, sin)
                // to (cos, sin), then on to (1, 0), since normalizing (cos, 0, 0) gives the unit X
                // corner, and so on round all six corners.
                m_vDebugHexLines[0] = new Vector3(-cos, 0f, sin).normalized;
                m_vDebugHexLines[1] = new Vector3(cos, 0f, sin).normalized;
                m_vDebugHexLines[2] = new Vector3(cos, 0f, sin).normalized;
                m_vDebugHexLines[3] = new Vector3(cos, 0f, 0f).normalized;
                m_vDebugHexLines[4] = new Vector3(cos, 0f, 0f).normalized;
                m_vDebugHexLines[5] = new Vector3(cos, 0f, -sin).normalized;
                m_vDebugHexLines[6] = new Vector3(cos, 0f, -sin).normalized;
                m_vDebugHexLines[7] = new Vector3(-cos, 0f, -sin).normalized;
                m_vDebugHexLines[8] = new Vector3(-cos, 0f, -sin).normalized;
                m_vDebugHexLines[9] = new Vector3(-cos, 0f, 0f).normalized;
                m_vDebugHexLines[10] = new Vector3(-cos, 0f, 0f).normalized;
                m_vDebugHexLines[11] = new Vector3(-cos, 0f, sin).normalized;
            }

            // Each even index starts an edge and the following odd index ends it, scaled by
            // fRadius.
            for (int r = 0; r < 12; r += 2)
            {
                Gizmos.DrawLine(vPos + m_vDebugHexLines[r] * fRadius, vPos + m_vDebugHexLines[r + 1] * fRadius);
            }
        }

        [ContextMenu("Generate")]
        public void Generate()
        {
            GenerateImpl();
        }

        private void GenerateImpl()
        {
            // Regenerating discards all cells and both nav maps, including any locks, and marks
            // every cell FREE before holes are cut.
            m_arCells = new Cell[m_iWidth, m_iHeight];
            m_staticNavMap = new SGSAstar.GridMap(m_iWidth, m_iHeight);
            m_dymanicNavMap = new SGSAstar.GridMap(m_iWidth, m_iHeight);

            float halfHeight = Mathf.Cos(0.5235988f) * m_fRadius;
            Vector3 pos = new Vector3(-m_fRadius * 1.5f, 0f, -halfHeight * 2f);
            for (int x = 0; x < m_iWidth; x++)
            {
                pos.x += m_fRadius * 1.5f;
                if (x % 2 == 1)
                {
                    pos.z += halfHeight;
                }
                for (int y = 0; y < m_iHeight; y++)
                {
                    pos.z += halfHeight * 2f;
                    m_arCells[x, y] = new Cell(this, pos, halfHeight, m_fRadius * 0.5f, x, y);
                    m_arCells[x, y].Type = EType.FREE;
                }
                pos.z = -halfHeight * 2f;
            }

            // DrawHex fills the hex's corner directions that CreateHole casts its rays from.
            DrawHex(Vector3.zero, 0f);
            // Each child object, and recursively each of its children, can block cells through its
            // collider.
            for (int i = 0; i < transform.childCount; i++)
            {
                CreateHole(transform.GetChild(i));
            }
        }

        private void CreateHole(Transform obj)
        {
            Collider collider = obj.GetComponent<Collider>();
            if (collider != null)
            {
                foreach (Cell cell in m_arCells)
                {
                    RaycastHit hit;
                    // Casts straight down from 1000 units above the cell centre over 1500 units,
                    // testing against this collider only.
                    Ray ray = new Ray(cell.WorldPos + new Vector3(0f, 1000f, 0f), -Vector3.up);
                    if (collider.Raycast(ray, out hit, 1500f))
                    {
                        cell.Type = EType.NOT_PASS;
                    }
                    else
                    {
                        // When the centre ray misses, the six corner directions are tried as
                        // offsets. They are unit length rather than scaled by the radius, and the
                        // first hit blocks the cell.
                        for (int j = 0; j < 12; j += 2)
                        {
                            ray = new Ray(cell.WorldPos + new Vector3(0f, 1000f, 0f) + m_vDebugHexLines[j], -Vector3.up);
                            if (collider.Raycast(ray, out hit, 1500f))
                            {
                                cell.Type = EType.NOT_PASS;
                                break;
                            }
                        }
                    }
                }
            }

            // Children are visited even when this object has no collider.
            for (int i = 0; i < obj.childCount; i++)
            {
                CreateHole(obj.GetChild(i));
            }
        }
    }
}
