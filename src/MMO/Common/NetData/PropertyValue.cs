using System.Collections;
using MMO.Common.Mathv;

namespace MMO.Common.NetData
{
    // One named value (an item property, a game rules property or parameter) as it travels: null, bool, the numbers,
    // strings, or a vector. A Vec3 travels as float[3] and a Vec4 as float[4].
    public class PropertyValue
    {
        public string m_name;
        public object m_value;

        public static PropertyValue Create(string name, object value)
        {
            Vec3 v3 = value as Vec3;
            Vec4 v4 = value as Vec4;
            PropertyValue property = new PropertyValue();
            property.m_name = name;
            property.m_value = v3 != null ? new float[] { v3.x, v3.y, v3.z }
                : v4 != null ? new float[] { v4.x, v4.y, v4.z, v4.w }
                : value;
            return property;
        }

        // The value as the game reads it: float arrays of 3 and 4 are vectors again.
        public object Value
        {
            get
            {
                float[] v = m_value as float[];
                if (v != null && v.Length == 3)
                {
                    return new Vec3(v[0], v[1], v[2]);
                }
                if (v != null && v.Length == 4)
                {
                    return new Vec4(v[0], v[1], v[2], v[3]);
                }
                return m_value;
            }
        }

        public static PropertyValue[] FromTable(IDictionary table)
        {
            PropertyValue[] properties = new PropertyValue[table.Count];
            int i = 0;
            foreach (DictionaryEntry entry in table)
            {
                properties[i++] = Create((string)entry.Key, entry.Value);
            }
            return properties;
        }

        public static Hashtable ToTable(PropertyValue[] properties)
        {
            Hashtable table = new Hashtable();
            if (properties != null)
            {
                foreach (PropertyValue property in properties)
                {
                    table[property.m_name] = property.Value;
                }
            }
            return table;
        }
    }
}
