using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 表示带有Socket的EventArgs的基类
    /// </summary>
    public class SocketEventArgs : EventArgs
    {
        /// <summary>
        /// Socket
        /// </summary>
        private Socket _Socket;
        /// <summary>
        /// Socket
        /// </summary>
        public Socket Socket
        {
            get
            {
                return _Socket;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="socket">Socket</param>
        public SocketEventArgs(Socket socket)
        {
            // The socket the data came from or went to. It is not checked, so it may be null.
            _Socket = socket;
        }
    }
}
