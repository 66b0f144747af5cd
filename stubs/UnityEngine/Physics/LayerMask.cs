// Stand-in for Unity's UnityEngine.LayerMask (stubs/UnityEngine): a bit mask of layers with a fixed table of layer names.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // Unity's built-in layers, then the game's own layer names (asked for by name in src) from 8 on.
        static readonly Dictionary<int, string> s_names = new Dictionary<int, string>
        {
            { 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" },
            { 8, "MapCell" },
        };

        [SerializeField] int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }

        public static int NameToLayer(string layerName)
        {
            foreach (KeyValuePair<int, string> entry in s_names)
                if (entry.Value == layerName) return entry.Key;
            return -1;
        }
    }
}
