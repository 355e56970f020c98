using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 表示带有Socket以及Exception的EventArgs
    /// </summary>
    public class SocketExceptionEventArgs : SocketEventArgs
    {
        /// <summary>
        /// 异常
        /// </summary>
        private Exception _Exception;
        /// <summary>
        /// 异常
        /// </summary>
        public virtual Exception Exception
        {
            get
            {
                return _Exception;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="socket">Socket</param>
        /// <param name="exception">异常</param>
        public SocketExceptionEventArgs(Socket socket, Exception exception)
            : base(socket)
        {
            // This is null when nothing failed. SentEventArgs relies on that to set IsSucceed.
            _Exception = exception;
        }
    }
}
