/*
 * Serializable form of one cell, holding its type as an integer and its height.
 */
using System;
using System.Xml.Serialization;

namespace Hex
{
    [Serializable]
    public class CellXml
    {
        [XmlAttribute]
        public int t;
        [XmlAttribute]
        public float h;
    }
}
