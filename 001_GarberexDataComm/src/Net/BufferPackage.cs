/*
 * Holds a byte array together with the offset and length of the region in use. The two-argument
 * constructor starts that region at zero.
 */
namespace Garberex.DataComm.Net
{
    public class BufferPackage
    {
        public int Offset;
        public byte[] Buffer;
        public int Length;

        public BufferPackage(byte[] buffer, int count) : this(buffer, 0, count)
        {
        }

        public BufferPackage(byte[] buffer, int offset, int count)
        {
            Buffer = buffer;
            Offset = offset;
            Length = count;
        }
    }
}
