// Stand-in for UnityEngine.Networking.NetworkWriter: little-endian binary writer with UNet's packed integers.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        const int k_MaxStringLength = 1024 * 32;

        byte[] m_Buffer = new byte[64];
        int m_Position;

        public NetworkWriter()
        {
        }

        // The bytes written so far.
        public byte[] ToArray()
        {
            byte[] copy = new byte[m_Position];
            Array.Copy(m_Buffer, copy, m_Position);
            return copy;
        }

        // A message frame: ushort length of the body (filled in by FinishMessage), short type, body.
        internal void StartMessage(short msgType)
        {
            m_Position = 0;
            Write((short)0);
            Write(msgType);
        }

        internal void FinishMessage()
        {
            int end = m_Position;
            m_Position = 0;
            Write((ushort)(end - 4));
            m_Position = end;
        }

        void WriteByte(byte value)
        {
            if (m_Position == m_Buffer.Length)
                Array.Resize(ref m_Buffer, m_Buffer.Length * 2);
            m_Buffer[m_Position++] = value;
        }

        void WriteLittleEndian(ulong value, int count)
        {
            for (int i = 0; i < count; i++)
                WriteByte((byte)(value >> (8 * i)));
        }

        void Write(ushort value)
        {
            WriteLittleEndian(value, 2);
        }

        public void Write(short value)
        {
            WriteLittleEndian((ushort)value, 2);
        }

        public void Write(bool value)
        {
            WriteByte((byte)(value ? 1 : 0));
        }

        public void Write(float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);
            for (int i = 0; i < 4; i++) WriteByte(bytes[i]);
        }

        // UTF-8 with a ushort byte count; null is written as the empty string.
        public void Write(string value)
        {
            if (value == null)
            {
                Write((ushort)0);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length >= k_MaxStringLength)
                throw new IndexOutOfRangeException("Serialize(string) too long: " + bytes.Length);
            Write((ushort)bytes.Length);
            for (int i = 0; i < bytes.Length; i++) WriteByte(bytes[i]);
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Vector4 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(NetworkInstanceId value)
        {
            WritePackedUInt32(value.Value);
        }

        // A ushort byte count, then the bytes (a spawn message's state).
        internal void WriteBytesFull(byte[] bytes)
        {
            // Unlike UNet, which writes a zero count for a null array and logs an error without
            // writing anything when the array is longer than 65535 bytes, this stub has neither
            // check. Here null throws, and a longer array gets its count cut to the low 16 bits
            // while all of its bytes still follow.
            Write((ushort)bytes.Length);
            for (int i = 0; i < bytes.Length; i++) WriteByte(bytes[i]);
        }

        // Packed integers: 0-240 in one byte; up to 2287 in two (241-248 + low byte); up to 67823 in three
        // (249 + two bytes); above that a marker 250-255 followed by 3-8 little-endian bytes.
        public void WritePackedUInt32(uint value)
        {
            WritePackedUInt64(value);
        }

        public void WritePackedUInt64(ulong value)
        {
            if (value <= 240)
            {
                WriteByte((byte)value);
            }
            else if (value <= 2287)
            {
                WriteByte((byte)((value - 240) / 256 + 241));
                WriteByte((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                WriteByte(249);
                WriteByte((byte)((value - 2288) / 256));
                WriteByte((byte)((value - 2288) % 256));
            }
            else
            {
                int count = 3;
                while (count < 8 && (value >> (8 * count)) != 0) count++;
                WriteByte((byte)(247 + count));
                WriteLittleEndian(value, count);
            }
        }
    }
}
