/*
 * Event data that wraps the framework's SocketAsyncEventArgs for the async socket classes and adds
 * a user Tag. The wrapped args are given at construction; only code in this assembly can replace
 * them, and subclasses can read the protected field directly.
 */
using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 表示异步套接字事件参数
    /// </summary>
    public class AsyncSocketEventArgs : EventArgs
    {
        /// <summary>
        /// 保存异步套接字事件参数
        /// </summary>
        protected SocketAsyncEventArgs _AsyncEventArgs;

        /// <summary>
        /// This class never reads or writes it; it holds whatever the event's handlers store.
        /// </summary>
        private object _Tag;
        /// <summary>
        /// 获取 用户自定义变量，可用于识别用户身份等
        /// </summary>
        public object Tag { get { return _Tag; } set { _Tag = value; } }

        /// <summary>
        /// 获取 异步事件参数
        /// </summary>
        public System.Net.Sockets.SocketAsyncEventArgs AsyncEventArgs
        {
            get
            {
                return _AsyncEventArgs;
            }
            internal set
            {
                _AsyncEventArgs = value;
            }
        }

        /// <summary>
        /// 初始化异步套接字事件参数
        /// </summary>
        /// <param name="asyncEventArgs">套接字异常事件参数</param>
        public AsyncSocketEventArgs(SocketAsyncEventArgs asyncEventArgs)
        {
            _AsyncEventArgs = asyncEventArgs;
        }
    }
}
