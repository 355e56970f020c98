/*
 * Event data for Receiving, raised with each raw received chunk before it is buffered. KeepBuffer
 * starts true and lets a handler discard the chunk.
 */
using System.Net.Sockets;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 表示数据接收前的EventArgs
    /// </summary>
    public class ReceivingEventArgs : ReceivedEventArgs
    {
        /// <summary>
        /// 是否处理缓存数据（是：默认处理，否：丢弃不处理）
        /// </summary>
        private bool _KeepBuffer = true;
        /// <summary>
        /// 是否处理缓存数据（是：默认处理，否：丢弃不处理）
        /// </summary>
        public bool KeepBuffer
        {
            get
            {
                return _KeepBuffer;
            }
            // False makes SocketBase.RaiseReceiving return false, so that chunk is not added and
            // cannot complete a message.
            set
            {
                _KeepBuffer = value;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fromSocket">从哪个Socket收到的数据</param>
        /// <param name="data">收到的数据</param>
        public ReceivingEventArgs(Socket fromSocket, byte[] data)
            : base(fromSocket, data)
        {
        }
    }
}
