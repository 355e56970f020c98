/*
 * Converts 32- and 64-bit integers to and from little-endian bytes, least significant byte first,
 * with no dependence on the platform's own byte order. The array overloads take the offset by ref
 * and advance it by 4 or 8, so consecutive calls place values end to end and readers must use the
 * same order as writers. The Stream overloads rely on the stream's current position instead.
 */
using System.IO;

namespace Garberex
{
    /// <summary>
    /// 为了兼容WindowsCE及WindowsEmbedding
    /// 这是对BitConvert的简易实现
    /// </summary>
    public static class BufferConvert
    {
        /// <summary> 从字节流中读入Int32 </summary>
        /// <param name="buffer"> Int32的数据的备份 </param>
        /// <param name="offset"> 偏移位置 </param>
        public static int ReadInt32(byte[] buffer, ref int offset)
        {
            // C# evaluates operands left to right, so the four offset++ reads take buffer[offset]
            // through buffer[offset+3] in order; bytes 01 02 00 00 give 0x0201 = 513, and offset
            // ends 4 further on. Reading past the array's end throws IndexOutOfRangeException.
            return buffer[offset++] | (buffer[offset++] << 8) | (buffer[offset++] << 16) | (buffer[offset++] << 24);
        }

        /// <summary> 从字节流中读入Int32 </summary>
        public static int ReadInt32(Stream stream)
        {
            // At end of stream ReadByte returns -1, and the byte cast turns that into 0xFF, so
            // this method raises no end-of-data signal of its own.
            return (byte)stream.ReadByte() | ((byte)stream.ReadByte()) << 8 | ((byte)stream.ReadByte()) << 16 | ((byte)stream.ReadByte()) << 24;
        }

        /// <summary> 向字节流中写入Int32 </summary>
        /// <param name="buffer"> Int32的数据的备份 </param>
        /// <param name="offset"> 偏移位置 </param>
        public static void WriteInt32(int value, byte[] buffer, ref int offset)
        {
            // Low byte first, so 513 is written as 01 02 00 00, matching what ReadInt32 expects.
            buffer[offset++] = (byte)(value);
            buffer[offset++] = (byte)(value >> 8);
            buffer[offset++] = (byte)(value >> 16);
            buffer[offset++] = (byte)(value >> 24);
        }

        /// <summary> 向字节流中写入Int32 </summary>
        public static void WriteInt32(int value, Stream stream)
        {
            stream.WriteByte((byte)(value));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 24));
        }

        /// <summary> 从字节流中读入Int64 </summary>
        /// <param name="buffer"> Int64的数据的备份 </param>
        /// <param name="offset"> 偏移位置 </param>
        public static long ReadInt64(byte[] buffer, ref int offset)
        {
            // Each half is cast to uint so that a set top bit in the low word (from the << 24 on
            // an int) is zero-extended, not sign-extended, when it is ORed into the long; bytes FF
            // FF FF FF 00 00 00 00 therefore give 4294967295, not -1.
            uint low = (uint)(buffer[offset++] | (buffer[offset++] << 8) | (buffer[offset++] << 16) | (buffer[offset++] << 24));
            uint high = (uint)(buffer[offset++] | (buffer[offset++] << 8) | (buffer[offset++] << 16) | (buffer[offset++] << 24));
            return ((long)high << 32) | low;
        }

        /// <summary> 从字节流中读入Int64 </summary>
        public static long ReadInt64(Stream stream)
        {
            // Same layout as the array overload: the first four bytes are the low word, the next
            // four the high word.
            uint low = ((byte)stream.ReadByte()) | ((uint)(byte)stream.ReadByte()) << 8 | ((uint)(byte)stream.ReadByte()) << 16 | ((uint)(byte)stream.ReadByte()) << 24;
            uint high = ((byte)stream.ReadByte()) | ((uint)(byte)stream.ReadByte()) << 8 | ((uint)(byte)stream.ReadByte()) << 16 | ((uint)(byte)stream.ReadByte()) << 24;
            return ((long)high << 32) | low;
        }

        /// <summary> 向字节流中写入Int64 </summary>
        /// <param name="buffer"> Int64的数据的备份 </param>
        /// <param name="offset"> 偏移位置 </param>
        public static void WriteInt64(long value, byte[] buffer, ref int offset)
        {
            // The shift on a long is arithmetic, but only the low 8 bits of each shifted value are
            // kept, so negative values round-trip; -1 is written as eight 0xFF bytes.
            buffer[offset++] = (byte)(value);
            buffer[offset++] = (byte)(value >> 8);
            buffer[offset++] = (byte)(value >> 16);
            buffer[offset++] = (byte)(value >> 24);
            buffer[offset++] = (byte)(value >> 32);
            buffer[offset++] = (byte)(value >> 40);
            buffer[offset++] = (byte)(value >> 48);
            buffer[offset++] = (byte)(value >> 56);
        }

        /// <summary> 向字节流中写入Int64 </summary>
        public static void WriteInt64(long value, Stream stream)
        {
            stream.WriteByte((byte)(value));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)(value >> 32));
            stream.WriteByte((byte)(value >> 40));
            stream.WriteByte((byte)(value >> 48));
            stream.WriteByte((byte)(value >> 56));
        }
    }
}
