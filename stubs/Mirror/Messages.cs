// Stand-in for Mirror: messages (MessageBase) and their byte format (NetworkWriter / NetworkReader),
// plus the packing of a message as [type id][payload] and the dispatch to registered handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
    /// <summary>A network message; subclasses write and read their own fields.</summary>
    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;

        public NetworkWriter() { w = new BinaryWriter(stream); }

        public byte[] ToArray() { w.Flush(); return stream.ToArray(); }

        public void WriteBoolean(bool value) => w.Write(value);
        public void WriteInt16(short value) => w.Write(value);
        public void WriteInt32(int value) => w.Write(value);
        public void WriteInt64(long value) => w.Write(value);
        public void WriteSingle(float value) => w.Write(value);
        public void WriteGuid(Guid value) => w.Write(value.ToByteArray());
        public void WriteVector2(Vector2 value) { w.Write(value.x); w.Write(value.y); }

        /// <summary>Variable-length unsigned integer, 7 bits a byte.</summary>
        public void WritePackedUInt32(uint value)
        {
            while (value >= 0x80) { w.Write((byte)(value | 0x80)); value >>= 7; }
            w.Write((byte)value);
        }

        /// <summary>Zigzag-encoded, so small negative numbers stay short too.</summary>
        public void WritePackedInt32(int value) => WritePackedUInt32((uint)((value << 1) ^ (value >> 31)));

        /// <summary>Byte count + 1 (0 for null), then the bytes.</summary>
        public void WriteBytesAndSize(byte[] buffer)
        {
            if (buffer == null) { WritePackedUInt32(0); return; }
            WritePackedUInt32((uint)buffer.Length + 1);
            w.Write(buffer);
        }

        /// <summary>UTF-8 bytes with their size; null stays null.</summary>
        public void WriteString(string value) => WriteBytesAndSize(value == null ? null : Encoding.UTF8.GetBytes(value));
    }

    public class NetworkReader
    {
        readonly BinaryReader r;

        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer)); }

        public bool ReadBoolean() => r.ReadBoolean();
        public short ReadInt16() => r.ReadInt16();
        public int ReadInt32() => r.ReadInt32();
        public long ReadInt64() => r.ReadInt64();
        public float ReadSingle() => r.ReadSingle();
        public Guid ReadGuid() => new Guid(ReadBytes(16));
        public Vector2 ReadVector2() => new Vector2(r.ReadSingle(), r.ReadSingle());

        byte[] ReadBytes(int count)
        {
            byte[] bytes = r.ReadBytes(count);
            if (bytes.Length != count) throw new EndOfStreamException("ReadBytes out of range");
            return bytes;
        }

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; shift < 35; shift += 7)
            {
                byte b = r.ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if (b < 0x80) return value;
            }
            throw new InvalidDataException("ReadPackedUInt32 too long");
        }

        public int ReadPackedInt32()
        {
            uint v = ReadPackedUInt32();
            return (int)(v >> 1) ^ -(int)(v & 1);
        }

        public byte[] ReadBytesAndSize()
        {
            uint count = ReadPackedUInt32();
            return count == 0 ? null : ReadBytes(checked((int)(count - 1)));
        }

        public string ReadString()
        {
            byte[] bytes = ReadBytesAndSize();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }
    }

    /// <summary>A registered handler: whether it needs an authenticated connection, and how to read and call it.</summary>
    internal class MessageHandler
    {
        public bool requireAuthentication;
        public Action<NetworkConnection, NetworkReader> invoke;
        public string typeName;
    }

    internal static class MessagePacker
    {
        /// <summary>Message type id: FNV-1a hash of the type's full name, the same on every peer.</summary>
        public static int GetId(Type type)
        {
            uint hash = 2166136261;
            foreach (char c in type.FullName)
                hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        public static byte[] Pack(MessageBase msg)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.WriteInt32(GetId(msg.GetType()));
            msg.Serialize(writer);
            return writer.ToArray();
        }

        public static void Register<T>(Dictionary<int, MessageHandler> handlers, Action<NetworkConnection, T> handler, bool requireAuthentication)
            where T : MessageBase, new()
        {
            handlers[GetId(typeof(T))] = new MessageHandler
            {
                requireAuthentication = requireAuthentication,
                typeName = typeof(T).Name,
                invoke = (conn, reader) =>
                {
                    T msg = new T();
                    msg.Deserialize(reader);
                    handler(conn, msg);
                }
            };
        }

        /// <summary>Reads the type id and calls its handler; unknown types are dropped, and so are
        /// messages for handlers that need authentication when the connection has none.</summary>
        public static void Dispatch(Dictionary<int, MessageHandler> handlers, NetworkConnection conn, byte[] data)
        {
            NetworkReader reader = new NetworkReader(data);
            int id = reader.ReadInt32();
            if (!handlers.TryGetValue(id, out MessageHandler handler))
                return;
            if (handler.requireAuthentication && !conn.isAuthenticated)
            {
                Debug.LogWarning($"Dropped {handler.typeName} from {conn}: it needs an authenticated connection");
                return;
            }
            handler.invoke(conn, reader);
        }
    }

    // NetworkManager's own messages: client ready, and the request for a player object.
    internal class ReadyMessage : MessageBase { }
    internal class AddPlayerMessage : MessageBase { }
}
