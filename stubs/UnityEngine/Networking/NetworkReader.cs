// Stand-in for UnityEngine.Networking.NetworkReader: reads what NetworkWriter writes.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        readonly byte[] m_Buffer;
        int m_Position;

        public NetworkReader(byte[] buffer)
        {
            m_Buffer = buffer;
        }

        // Bytes not read yet.
        internal int Remaining { get { return m_Buffer.Length - m_Position; } }

        internal byte ReadByte()
        {
            if (m_Position >= m_Buffer.Length)
                throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + m_Position);
            return m_Buffer[m_Position++];
        }

        ulong ReadLittleEndian(int count)
        {
            ulong value = 0;
            for (int i = 0; i < count; i++)
                value |= (ulong)ReadByte() << (8 * i);
            return value;
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadLittleEndian(2);
        }

        public short ReadInt16()
        {
            return (short)ReadLittleEndian(2);
        }

        public bool ReadBoolean()
        {
            return ReadByte() != 0;
        }

        public float ReadSingle()
        {
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++) bytes[i] = ReadByte();
            if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return BitConverter.ToSingle(bytes, 0);
        }

        public string ReadString()
        {
            // This stub reads a string of any length up to 65535 bytes, unlike Unity's
            // NetworkReader, which throws when the length is 32768 bytes or more.
            int count = ReadUInt16();
            if (count == 0) return "";
            if (m_Position + count > m_Buffer.Length)
                throw new IndexOutOfRangeException("NetworkReader:ReadString out of range: " + count);
            string value = Encoding.UTF8.GetString(m_Buffer, m_Position, count);
            m_Position += count;
            return value;
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Vector4 ReadVector4()
        {
            return new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        internal byte[] ReadBytesAndSize()
        {
            int count = ReadUInt16();
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++) bytes[i] = ReadByte();
            return bytes;
        }

        public NetworkInstanceId ReadNetworkId()
        {
            return new NetworkInstanceId(ReadPackedUInt32());
        }

        public uint ReadPackedUInt32()
        {
            ulong value = ReadPackedUInt64();
            if (value > uint.MaxValue)
                throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + value);
            return (uint)value;
        }

        public ulong ReadPackedUInt64()
        {
            byte a0 = ReadByte();
            if (a0 <= 240) return a0;
            if (a0 <= 248) return 240 + 256 * (ulong)(a0 - 241) + ReadByte();
            if (a0 == 249)
            {
                ulong hi = ReadByte();
                return 2288 + 256 * hi + ReadByte();
            }
            return ReadLittleEndian(a0 - 247);
        }
    }
}
