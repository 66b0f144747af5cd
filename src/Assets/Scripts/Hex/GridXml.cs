/*
 * Serializable form of a grid, with its size and radius as attributes and all cells flattened row
 * by row.
 */
using System;
using System.Xml.Serialization;

namespace Hex
{
    [Serializable]
    public class GridXml
    {
        [XmlAttribute]
        public int m_iWidth;
        [XmlAttribute]
        public int m_iHeight;
        [XmlAttribute]
        public float m_fRadius;
        public CellXml[] m_arCells;
    }
}
