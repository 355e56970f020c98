/*
 * Connects to one server endpoint with a bounded wait, starts the receive loop on success, and
 * sends to that socket through the base class. Any socket failure reported by the base class also
 * closes the client.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// Socket客户端
    /// </summary>
    public class SocketClient: SocketBase
    {
        #region Field

        /// <summary>
        /// 连接超时时限
        /// </summary>
        private TimeSpan _ConnectTimeout = new TimeSpan(0, 0, 3);
        /// <summary>
        /// 连接超时时限
        /// </summary>
        public TimeSpan ConnectTimeout
        {
            get
            {
                return _ConnectTimeout;
            }
            set
            {
                _ConnectTimeout = value;
            }
        }

        /// <summary>
        /// 服务端
        /// </summary>
        private Socket _Server;
        /// <summary>
        /// 服务端
        /// </summary>
        public Socket Server
        {
            get
            {
                return _Server;
            }
        }
        #endregion
        #region Method

        public SocketClient(ProtocolMode mode, string ip, int port) : this(new SocketInfo(mode, ip, port)) { }
        public SocketClient(ProtocolMode mode, int port) : this(new SocketInfo(mode, port)) { }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="socketInfo">Socket连接信息</param>
        public SocketClient(SocketInfo socketInfo): base(socketInfo)
        {

        }

        /// <summary>
        /// 引发连接失效事件
        /// </summary>
        /// <param name="fromSocket">从哪个Socket收到的数据</param>
        /// <param name="exception">异常</param>
        protected override void OnSocketFaild(System.Net.Sockets.Socket fromSocket, System.Exception exception)
        {
            base.OnSocketFaild(fromSocket, exception);
            // Every reported failure, whether on receive or on send, ends the client after the
            // event has been raised.
            base.Close();
        }

        #endregion

        protected override void OnOpen()
        {
            // Signalled by the connect callback, whether the connect succeeded or failed, to
            // release the wait below.
            ManualResetEvent ConnectTimeoutObject = new ManualResetEvent(false);

            _Server = _SocketInfo.CreateSocket();
            Exception connectEx = null;
            //异步尝试连接到服务器
            bool attemptCompleted = false, isTimeout = false;
            _Server.BeginConnect(_SocketInfo.EndPoint, (ar) =>
            {
                try
                {
                    _Server.EndConnect(ar);

                    // If the wait has already given up, a late successful connect does not start
                    // receiving.
                    if (!isTimeout)
                    {
                        BeginReceive(_Server);
                    }
                }
                catch (Exception e)
                {
                    connectEx = e;
                }
                attemptCompleted = true;
                ConnectTimeoutObject.Set();
            }, null);

            //等待连接结果
            ConnectTimeoutObject.WaitOne(this._ConnectTimeout, true);
            // attemptCompleted is false after the wait when ConnectTimeout elapsed first; with the
            // default 3 seconds, TimeoutException is thrown unless the callback ran within that
            // time. A completed attempt rethrows the connect exception, or returns normally with
            // receiving already started.
            if (attemptCompleted)
            {
                //已连接处理
                if (connectEx != null)
                {
                    //没有连接成功
                    throw connectEx;
                }
            }
            else
            {
                //连接超时处理
                isTimeout = true;
                throw new TimeoutException();
            }
        }

        protected override void OnClose()
        {
            // Returns when no socket exists, so calling it before Open or a second time does
            // nothing.
            if (_Server == null) return;
            _Server.Close();
            _Server = null;
        }

        public virtual void BeginSend(byte[] buffer, object tag)
        {
            // If _Server is null, as before Open or after Close, and the IsRunning check passes,
            // creating the SendStateObject throws ArgumentNullException.
            BeginSendTo(buffer, _Server, tag);
        }
        public virtual void BeginSend(byte[] buffer)
        {
            BeginSendTo(buffer, _Server, null);
        }
    }
}
