/*
 * Event data describing a failed asynchronous socket operation. It passes the SocketAsyncEventArgs
 * to the base class and keeps the failed operation and the raised exception. Both are fixed at
 * construction and read-only afterwards.
 */
using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步Socket异常
    /// </summary>
    public class AsyncSocketExceptionEventArgs : AsyncSocketEventArgs
    {
        private SocketOperation _Operation;
        private Exception _Exception;


        /// <summary>
        /// 异常引发的操作
        /// </summary>
        public SocketOperation Operation
        {
            get
            {
                return _Operation;
            }
        }
        /// <summary>
        /// 异常信息
        /// </summary>
        public Exception Exception
        {
            get
            {
                return _Exception;
            }
        }
        /// <summary>
        /// 是否关闭
        /// </summary>
        public bool IsCloseException
        {
            get
            {
                // Reference comparison: true only when the stored exception is the exact instance
                // held by AsyncSocketBase.RemoteSocketCloseException, not any other exception of a
                // similar type.
                return _Exception == AsyncSocketBase.RemoteSocketCloseException;
            }
        }


        /*.....构造函数.....*/
        public AsyncSocketExceptionEventArgs(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
            : base(asyncEventArgs)
        {
            this._Operation = operation;
            this._Exception = exception;
        }
    }
}
