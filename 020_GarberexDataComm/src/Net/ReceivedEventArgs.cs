using System.Net.Sockets;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 表示数据接收的EventArgs
    /// </summary>
    public class ReceivedEventArgs : SocketEventArgs
    {
        /// <summary>
        /// 数据
        /// </summary>
        private byte[] _Data;

        /// <summary>
        /// 数据
        /// </summary>
        public byte[] Data
        {
            get
            {
                return _Data;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fromSocket">从哪个Socket收到的数据</param>
        /// <param name="data">收到的数据</param>
        public ReceivedEventArgs(Socket fromSocket, byte[] data)
            : base(fromSocket)
        {
            // The array is stored by reference, so handlers see the same bytes that were passed
            // in.
            _Data = data;
        }
    }
}
