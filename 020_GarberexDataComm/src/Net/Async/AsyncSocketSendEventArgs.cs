/*
 * Event data for a completed asynchronous send, wrapping the SocketAsyncEventArgs through the base
 * class.
 */
using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步Socket发送事件返回
    /// </summary>
    public class AsyncSocketSendEventArgs : AsyncSocketEventArgs
    {
        private int _SendLength;


        /// <summary>
        /// 数据发送的长度
        /// </summary>
        public int SendLength
        {
            get
            {
                return _SendLength;
            }
            // The constructor does not set this, so it stays 0 until code in this assembly assigns
            // it.
            internal set
            {
                _SendLength = value;
            }
        }
        /// <summary>
        /// 用户信息
        /// </summary>
        public Object UserToken
        {
            get
            {
                // Read from the wrapped args on each access, so it reflects whatever token they
                // hold at that moment.
                return _AsyncEventArgs.UserToken;
            }
        }


        /*.....构造函数.....*/
        public AsyncSocketSendEventArgs(SocketAsyncEventArgs asyncEventArgs)
            : base(asyncEventArgs)
        {
        }
    }
}
