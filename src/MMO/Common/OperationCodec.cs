/*
 * Maps an operation object's public instance fields to numbered byte keys and back by reflection,
 * keeping no state of its own. Write numbers the fields 0, 1, 2 in a fixed order and encodes each
 * value, and Read builds a fresh object and decodes only the keys it finds. Encode and Decode
 * recurse, so nested objects, lists and dictionaries become nested tables, object[] and
 * Hashtables. A key means only a field's position, so both sides must use the same type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MMO.Common
{
    // Turns an operation's request, response or event object into Photon parameters and back: each public field, in
    // declaration order, is one key. Enums travel as ints, lists and arrays of objects as object[], dictionaries as
    // Hashtables, objects as parameter tables.
    public static class OperationCodec
    {
        static FieldInfo[] Fields(Type type)
        {
            // Type.GetFields promises no order, so sorting by metadata token fixes one order that
            // Write and Read share for the same type.
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
        }

        public static Dictionary<byte, object> Write(object obj)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            FieldInfo[] fields = Fields(obj.GetType());
            for (int i = 0; i < fields.Length; i++)
            {
                parameters[(byte)i] = Encode(fields[i].GetValue(obj));
            }
            return parameters;
        }

        public static T Read<T>(Dictionary<byte, object> parameters)
        {
            return (T)Read(typeof(T), parameters);
        }

        static object Read(Type type, Dictionary<byte, object> parameters)
        {
            // Needs a public parameterless constructor. A key missing from the table leaves the
            // field at that constructor's value, e.g. m_targetItemId stays -1.
            object obj = Activator.CreateInstance(type);
            FieldInfo[] fields = Fields(type);
            for (int i = 0; i < fields.Length; i++)
            {
                object value;
                if (parameters.TryGetValue((byte)i, out value))
                {
                    fields[i].SetValue(obj, Decode(fields[i].FieldType, value));
                }
            }
            return obj;
        }

        static object Encode(object value)
        {
            if (value == null || value is string || value.GetType().IsPrimitive)
                return value;
            if (value is Enum)
                return Convert.ToInt32(value);
            if (value is DateTime)
                return ((DateTime)value).Ticks;
            // Checked before IEnumerable so that arrays such as int[] or float[] pass as they are;
            // string[] has no primitive element and becomes object[].
            if (value is Array && value.GetType().GetElementType().IsPrimitive)
                return value;
            if (value is IDictionary)
            {
                Hashtable table = new Hashtable();
                foreach (DictionaryEntry entry in (IDictionary)value)
                    table[Encode(entry.Key)] = Encode(entry.Value);
                return table;
            }
            // Strings were returned above, so only collections reach here; a List<int> of 3
            // becomes an object[] of 3 boxed ints.
            if (value is IEnumerable)
                return ((IEnumerable)value).Cast<object>().Select(Encode).ToArray();
            return Write(value);
        }

        static object Decode(Type type, object value)
        {
            if (value == null)
                return null;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (type == typeof(DateTime))
                return new DateTime((long)value);
            if (value is Dictionary<byte, object>)
                return Read(type, (Dictionary<byte, object>)value);
            if (value is Hashtable)
            {
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                // The field type must be generic with key and value arguments, such as
                // Dictionary<int, string>.
                Type[] kinds = type.GetGenericArguments();
                foreach (DictionaryEntry entry in (Hashtable)value)
                    dictionary[Decode(kinds[0], entry.Key)] = Decode(kinds[1], entry.Value);
                return dictionary;
            }
            if (value is object[])
            {
                object[] items = (object[])value;
                Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                Array array = Array.CreateInstance(itemType, items.Length);
                for (int i = 0; i < items.Length; i++)
                    array.SetValue(Decode(itemType, items[i]), i);
                // A list field is built through its constructor that takes the typed array, e.g.
                // List<string> from a string[].
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            // Primitives and primitive arrays come back as they were sent.
            return value;
        }
    }
}
