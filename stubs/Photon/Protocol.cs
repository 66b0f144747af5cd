// Replacement of the Photon client library (ExitGames.Client.Photon): the messages, and a small binary encoding of
// their parameter values, framed over a TCP stream.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
    public class OperationRequest
    {
        public byte OperationCode;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
        public object this[byte key] { get { return Parameters.TryGetValue(key, out object v) ? v : null; } set { Parameters[key] = value; } }
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
        public object this[byte key] { get { return Parameters.TryGetValue(key, out object v) ? v : null; } set { Parameters[key] = value; } }
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
        public object this[byte key] { get { return Parameters.TryGetValue(key, out object v) ? v : null; } set { Parameters[key] = value; } }
    }

    // One message a frame: [int length][byte kind][body]. Kinds: 1 request, 2 response, 3 event.
    static class Protocol
    {
        /// <summary>
        /// Only these value types, and arrays of them, are encoded; any other type throws
        /// NotSupportedException, while Photon's serializer also takes more types and custom types
        /// registered with PhotonPeer.RegisterType.
        /// </summary>
        static readonly Type[] s_types =
        {
            null, typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double),
            typeof(string), typeof(object), typeof(Hashtable), typeof(Dictionary<byte, object>),
        };

        public static void Write(Stream stream, object message)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter w = new BinaryWriter(body, Encoding.UTF8);
            if (message is OperationRequest req) { w.Write((byte)1); w.Write(req.OperationCode); WriteValue(w, req.Parameters); }
            else if (message is OperationResponse resp) { w.Write((byte)2); w.Write(resp.OperationCode); w.Write(resp.ReturnCode); WriteValue(w, resp.DebugMessage); WriteValue(w, resp.Parameters); }
            else { EventData ev = (EventData)message; w.Write((byte)3); w.Write(ev.Code); WriteValue(w, ev.Parameters); }
            lock (stream)
            {
                stream.Write(BitConverter.GetBytes((int)body.Length), 0, 4);
                body.WriteTo(stream);
                stream.Flush();
            }
        }

        // Returns null when the stream has closed.
        public static object Read(Stream stream)
        {
            byte[] size = ReadExactly(stream, 4);
            byte[] data = size == null ? null : ReadExactly(stream, BitConverter.ToInt32(size, 0));
            if (data == null) return null;
            BinaryReader r = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
            switch (r.ReadByte())
            {
                case 1: return new OperationRequest { OperationCode = r.ReadByte(), Parameters = (Dictionary<byte, object>)ReadValue(r) };
                case 2: return new OperationResponse { OperationCode = r.ReadByte(), ReturnCode = r.ReadInt16(), DebugMessage = (string)ReadValue(r), Parameters = (Dictionary<byte, object>)ReadValue(r) };
                default: return new EventData { Code = r.ReadByte(), Parameters = (Dictionary<byte, object>)ReadValue(r) };
            }
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count; )
            {
                int n;
                try { n = stream.Read(buffer, done, count - done); }
                catch (IOException) { return null; }
                catch (ObjectDisposedException) { return null; }
                if (n <= 0) return null;
                done += n;
            }
            return buffer;
        }

        static byte TypeCode(Type type)
        {
            int code = Array.IndexOf(s_types, type);
            if (code < 1) throw new NotSupportedException("Photon can't serialize " + type);
            return (byte)code;
        }

        static void WriteValue(BinaryWriter w, object value)
        {
            if (value == null) { w.Write((byte)0); return; }
            if (value is Array array)
            {
                w.Write((byte)100);
                w.Write(TypeCode(value.GetType().GetElementType()));
                w.Write(array.Length);
                foreach (object item in array) WriteValue(w, item);
                return;
            }
            w.Write(TypeCode(value.GetType()));
            switch (value)
            {
                case bool v: w.Write(v); break;
                case byte v: w.Write(v); break;
                case short v: w.Write(v); break;
                case int v: w.Write(v); break;
                case long v: w.Write(v); break;
                case float v: w.Write(v); break;
                case double v: w.Write(v); break;
                case string v: w.Write(v); break;
                case Hashtable h:
                    w.Write(h.Count);
                    foreach (DictionaryEntry e in h) { WriteValue(w, e.Key); WriteValue(w, e.Value); }
                    break;
                case Dictionary<byte, object> d:
                    w.Write(d.Count);
                    foreach (KeyValuePair<byte, object> e in d) { w.Write(e.Key); WriteValue(w, e.Value); }
                    break;
            }
        }

        static object ReadValue(BinaryReader r)
        {
            byte code = r.ReadByte();
            if (code == 100)
            {
                Array array = Array.CreateInstance(s_types[r.ReadByte()], r.ReadInt32());
                for (int i = 0; i < array.Length; i++) array.SetValue(ReadValue(r), i);
                return array;
            }
            switch (code)
            {
                case 0: return null;
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadInt16();
                case 4: return r.ReadInt32();
                case 5: return r.ReadInt64();
                case 6: return r.ReadSingle();
                case 7: return r.ReadDouble();
                case 8: return r.ReadString();
                case 10:
                {
                    Hashtable h = new Hashtable();
                    for (int n = r.ReadInt32(); n > 0; n--) { object key = ReadValue(r); h[key] = ReadValue(r); }
                    return h;
                }
                case 11:
                {
                    Dictionary<byte, object> d = new Dictionary<byte, object>();
                    for (int n = r.ReadInt32(); n > 0; n--) { byte key = r.ReadByte(); d[key] = ReadValue(r); }
                    return d;
                }
                default: throw new InvalidDataException("Unknown Photon type code " + code);
            }
        }
    }
}
