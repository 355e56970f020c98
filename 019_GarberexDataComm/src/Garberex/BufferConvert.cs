/*
 * Converts 32- and 64-bit integers to and from little-endian bytes, either in a byte array at a
 * caller-held offset or through a Stream one byte at a time. The array overloads take the offset
 * by ref and move it past every byte they touch, so a caller can chain several reads or writes
 * over one buffer. The stream overloads rely on the stream's own position instead. A value written
 * by a WriteInt32 or WriteInt64 overload comes back unchanged from the matching Read overload.
 */
using System;
using System.IO;

namespace Garberex
{
    /// <summary>
    /// 提供二进制转换相关操作
    /// </summary>
    public static class BufferConvert
    {
        /// <summary>
        /// 从字节缓冲区读取一个 32 位整数
        /// </summary>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        /// <returns>一个 32 位整数 - <see cref="System.Int32"/></returns>
        public static int ReadInt32(byte[] buffer, ref int offset)
        {
            // Least significant byte first: bytes 78 56 34 12 at offset 0 give 0x12345678 and
            // leave offset at 4. The caller must leave four bytes from offset, or the array index
            // throws.
            return buffer[offset++] |
                (buffer[offset++] << 8) |
                (buffer[offset++] << 16) |
                (buffer[offset++] << 24);
        }

        /// <summary>
        /// 从字节缓冲区读取一个 32 位整数
        /// </summary>
        /// <param name="stream">缓冲区流</param>
        /// <returns>一个 32 位整数 - <see cref="System.Int32"/></returns>
        public static int ReadInt32(Stream stream)
        {
            // Same little-endian order as the array overload. The byte cast keeps only the low
            // eight bits of each int returned by ReadByte.
            return (byte)stream.ReadByte() |
                ((byte)stream.ReadByte() << 8) |
                ((byte)stream.ReadByte() << 16) |
                ((byte)stream.ReadByte() << 24);
        }

        /// <summary>
        /// 将一个 32 位整数写进字节缓冲区
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        public static void WriteInt32(int value, byte[] buffer, ref int offset)
        {
            // Writes the low byte first, so 0x01020304 becomes 04 03 02 01 and -1 becomes FF FF FF
            // FF. Offset ends four past its start.
            buffer[offset++] = (byte)value;
            buffer[offset++] = (byte)(value >> 8);
            buffer[offset++] = (byte)(value >> 16);
            buffer[offset++] = (byte)(value >> 24);
        }

        /// <summary>
        /// 将一个 32 位整数写进字节缓冲区
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="stream">缓冲区流</param>
        public static void WriteInt32(int value, Stream stream)
        {
            stream.WriteByte((byte)value);
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 24));
        }

        /// <summary>
        /// 从字节缓冲区读取一个 64 位整数
        /// </summary>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        /// <returns>一个 64 位整数 - <see cref="System.Int64"/></returns>
        public static long ReadInt64(byte[] buffer, ref int offset)
        {
            // Each half is built as a uint so that a low word with its top bit set, such as
            // 0x80000000, is not sign-extended. A sign-extended word would fill the upper 32 bits
            // with ones when ORed into the long.
            uint low = (uint)(buffer[offset++] |
                (buffer[offset++] << 8) |
                (buffer[offset++] << 16) |
                (buffer[offset++] << 24));
            uint hig = (uint)(buffer[offset++] |
                (buffer[offset++] << 8) |
                (buffer[offset++] << 16) |
                (buffer[offset++] << 24));
            // The high word is shifted into bits 32 to 63 and the low word fills bits 0 to 31.
            // Eight bytes are consumed in all.
            return ((long)hig << 32) | low;
        }

        /// <summary>
        /// 从字节缓冲区读取一个 64 位整数
        /// </summary>
        /// <param name="stream">缓冲区流</param>
        /// <returns>一个 64 位整数 - <see cref="System.Int64"/></returns>
        public static long ReadInt64(Stream stream)
        {
            // Reads eight bytes from the stream in the same order as the array overload: four for
            // the low word, then four for the high word.
            uint low = (uint)((byte)stream.ReadByte() |
                ((byte)stream.ReadByte() << 8) |
                ((byte)stream.ReadByte() << 16) |
                ((byte)stream.ReadByte() << 24));
            uint hig = (uint)((byte)stream.ReadByte() |
                ((byte)stream.ReadByte() << 8) |
                ((byte)stream.ReadByte() << 16) |
                ((byte)stream.ReadByte() << 24));
            return ((long)hig << 32) | low;
        }

        /// <summary>
        /// 将一个 64 位整数写进字节缓冲区
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        public static void WriteInt64(long value, byte[] buffer, ref int offset)
        {
            // Writes the eight bytes least significant first, matching ReadInt64. For example,
            // 0x0102030405060708 is stored as 08 07 06 05 04 03 02 01.
            buffer[offset++] = (byte)value;
            buffer[offset++] = (byte)(value >> 8);
            buffer[offset++] = (byte)(value >> 16);
            buffer[offset++] = (byte)(value >> 24);
            buffer[offset++] = (byte)(value >> 32);
            buffer[offset++] = (byte)(value >> 40);
            buffer[offset++] = (byte)(value >> 48);
            buffer[offset++] = (byte)(value >> 56);
        }

        /// <summary>
        /// 将一个 64 位整数写进字节缓冲区
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="stream">缓冲区流</param>
        public static void WriteInt64(long value, Stream stream)
        {
            stream.WriteByte((byte)value);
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
