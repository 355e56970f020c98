/*
 * A binary writer that collects all written data in a memory stream. It copies that data to the
 * network stream only when the writer is disposed, so a whole message goes out in one write. The
 * default starting capacity is 8192 bytes, and the memory stream grows past it when more is
 * written.
 */
using System.IO;
using System.Net.Sockets;

namespace Garberex.DataComm.vRemoting
{
    /// <summary>
    /// 二进制写入器。
    /// </summary>
    internal class BinaryWriterImpl : BinaryWriter
    {
        private MemoryStream _memoryStream;
        private NetworkStream _networkStream;

        /// <inheritdoc />
        public BinaryWriterImpl(NetworkStream networkStream)
            : this(networkStream, 8192)
        { }

        /// <inheritdoc />
        public BinaryWriterImpl(NetworkStream networkStream, int size)
            : this(new MemoryStream(size), networkStream)
        { }

        private BinaryWriterImpl(MemoryStream memoryStream, NetworkStream networkStream)
            : base(memoryStream)
        {
            _memoryStream = memoryStream;
            _networkStream = networkStream;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This runs only when disposing is true, so data goes to the network only through
                // an explicit Dispose or Close.
                _memoryStream.WriteTo(_networkStream);
                _memoryStream.Close();
                _memoryStream.Dispose();
                _memoryStream = null;
                _networkStream = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// 写入消息类型。
        /// </summary>
        /// <param name="value">消息类型。</param>
        public new void Write(MessageType value)
        {
            // A message type is written as its underlying int, which takes four bytes in the
            // little-endian order that BinaryWriter uses for Int32.
            base.Write((int)value);
        }
    }
}
