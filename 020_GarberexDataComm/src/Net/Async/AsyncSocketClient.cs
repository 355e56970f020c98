/*
 * Connects one socket to the endpoint given in SocketInfo and exchanges data with it, using the
 * base class's receive loop and framed send path. OnOpen blocks until the connect finishes or
 * ConnectTimeout passes. On success it creates one args for receiving, wired to a
 * ReceiveTranslater, and one for sending, then starts the receive loop. Every Send, OnceSend and
 * NoneSend overload ends in SendTo on the single send args, so all sends share that args and its
 * wait handle. Faults reported by the base lead to Close. The client acts as its own IRemote, so
 * receive events name it as the remote.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步客户端套接字类。
    /// </summary>
    public class AsyncSocketClient : AsyncSocketBase, IRemote
    {
        /// <summary>
        /// 接收服务器数据的套接字异步参数。
        /// </summary>
        private SocketAsyncEventArgsClient ServerReceiveArgs;
        /// <summary>
        /// 发送数据到服务器的套接字异步参数。
        /// </summary>
        private SocketAsyncEventArgsClient ServerSendArgs;

        /// <summary>
        /// _Guid and _AcceptTime are assigned on each successful connect and exposed through
        /// IRemote; _Tag backs IRemote.UserToken.
        /// </summary>
        private Guid _Guid;
        private DateTime _AcceptTime;
        private object _Tag;

        /// <summary>
        /// 获取或设置连接超时时间。
        /// </summary>
        public TimeSpan ConnectTimeout
        {
            get { return _ConnectTimeout; }
            set { _ConnectTimeout = value; }
        }
        /// <summary>
        /// By default OnOpen waits five seconds for the connect.
        /// </summary>
        private TimeSpan _ConnectTimeout = new TimeSpan(0, 0, 5);

        /// <summary>
        /// 获取或设置最大缓存。
        /// </summary>
        public int MaxReceiveBufferSize
        {
            get { return _MaxReceiveBufferSize; }
            set
            {
                // Values below 128 are raised to 128. The second size adds the 5-byte message
                // header so that a full payload plus its header fits one buffer; for example, 2048
                // gives 2053, matching the defaults.
                if (value < 128) value = 128;
                _MaxReceiveBufferSize = value;
                _MaxReceiveBufferSize2 = value + DefaultMessageSize;
            }
        }
        private int _MaxReceiveBufferSize2 = 2053;
        private int _MaxReceiveBufferSize = 2048;

        /// <summary>
        /// 获取当前服务器连接。
        /// </summary>
        public System.Net.Sockets.Socket Server { get { return _Server; } }
        private System.Net.Sockets.Socket _Server;

        /// <summary>
        /// 获取当前是否已忙。
        /// </summary>
        public override bool IsBusy { get { return (ServerReceiveArgs == null || ServerReceiveArgs.IsBusy) && base.IsBusy; } }

        /// <summary>
        /// 未命名的客户端编号。
        /// </summary>
        private static int UnknownNameIndex = 0;

        /// <summary>
        /// 初始化 AsyncSocketClient 类的新实例。
        /// </summary>
        /// <param name="name">对象名称。</param>
        /// <param name="socketInfo">指示要创建的 Socket 信息。</param>
        public AsyncSocketClient(string name, SocketInfo socketInfo)
            : base((String.IsNullOrEmpty(name) ? "AsyncSocketClient" + Interlocked.Increment(ref UnknownNameIndex) : name), socketInfo) { }

        /// <summary>
        /// 使用 Tcp 方式创建一个新的异步套接字客户端实例。
        /// </summary>
        /// <param name="name">客户端名称。</param>
        /// <param name="ip">客户端地址。</param>
        /// <param name="port">客户端接收的端口号。</param>
        /// <returns>AsyncSocketClient 的新实例。</returns>
        public static AsyncSocketClient CreateTcp(string name, string ip, int port)
        {
            // This only builds the client; the socket is created and connected later, in OnOpen.
            return new AsyncSocketClient(name, new SocketInfo(ProtocolMode.Tcp, ip, port));
        }
        /// <summary>
        /// 使用 Tcp 方式创建一个新的异步套接字客户端实例。
        /// </summary>
        /// <param name="ip">客户端地址。</param>
        /// <param name="port">客户端接收的端口号。</param>
        /// <returns>AsyncSocketClient 的新实例。</returns>
        public static AsyncSocketClient CreateTcp(string ip, int port)
        {
            return CreateTcp(null, ip, port);
        }
        /// <summary>
        /// 使用 Udp 方式创建一个新的异步套接字客户端实例。
        /// </summary>
        /// <param name="name">客户端名称。</param>
        /// <param name="ip">客户端地址。</param>
        /// <param name="port">客户端接收的端口号。</param>
        /// <returns>AsyncSocketClient 的新实例。</returns>
        public static AsyncSocketClient CreateUdp(string name, string ip, int port)
        {
            return new AsyncSocketClient(name, new SocketInfo(ProtocolMode.Udp, ip, port));
        }
        /// <summary>
        /// 使用 Udp 方式创建一个新的异步套接字客户端实例。
        /// </summary>
        /// <param name="ip">客户端地址。</param>
        /// <param name="port">客户端接收的端口号。</param>
        /// <returns>AsyncSocketClient 的新实例。</returns>
        public static AsyncSocketClient CreateUdp(string ip, int port)
        {
            return CreateUdp(null, ip, port);
        }

        /// <summary>
        /// 连接到服务器。
        /// </summary>
        protected override void OnOpen()
        {
            var socketInfo = SocketInfo;

            // The socket's send and receive buffer sizes match the args buffers created below,
            // each one header plus MaxReceiveBufferSize.
            _Server = socketInfo.CreateSocket();
            _Server.SendBufferSize = _MaxReceiveBufferSize2;
            _Server.ReceiveBufferSize = _MaxReceiveBufferSize2;

            var connectArgs = new SocketAsyncEventArgs();
            connectArgs.RemoteEndPoint = socketInfo.EndPoint;
            // The connect callback may run on another thread. It signals this event whether it
            // succeeds or fails, and the locals captured by the delegate carry the outcome back to
            // the waiting thread.
            ManualResetEvent ConnectTimeoutObject = new ManualResetEvent(false);
            bool attemptCompleted = false;
            bool isTimeout = false;
            Exception connectEx = null;
            EventHandler<SocketAsyncEventArgs> evt = delegate(object ss, SocketAsyncEventArgs ee)
            {
                if (ee.SocketError == SocketError.Success)
                {
                    try
                    {
                        // If the wait has already timed out, a late connection gets no receive or
                        // send args.
                        if (!isTimeout)
                        {
                            var receiveArgs = new SocketAsyncEventArgsClient(true, false);
                            receiveArgs.AcceptSocket = _Server;
                            // ProcessReceive uses this BufferHandler in the framed modes. Both
                            // args are given SocketAsyncCompleted as their completion handler.
                            receiveArgs.BufferHandler = new ReceiveTranslater(this);
                            receiveArgs.Completed += SocketAsyncCompleted;
                            receiveArgs.SetBuffer(new byte[_MaxReceiveBufferSize2], 0, _MaxReceiveBufferSize2);

                            ServerReceiveArgs = receiveArgs;
                            ServerSendArgs = new SocketAsyncEventArgsClient(false, true);
                            ServerSendArgs.AcceptSocket = _Server;
                            ServerSendArgs.Completed += SocketAsyncCompleted;
                            ServerSendArgs.SetBuffer(new byte[_MaxReceiveBufferSize2], 0, _MaxReceiveBufferSize2);
                            ServerSendArgs.InitSendMode();

                            // A new identity and accept time are set before the receive loop
                            // starts, so receive events already see them.
                            _Guid = Guid.NewGuid();
                            _AcceptTime = DateTime.Now;

                            // Starts the receive loop. A synchronous completion is processed
                            // inline, because Completed will not fire for it.
                            if (!_Server.ReceiveAsync(receiveArgs))
                            {
                                ProcessReceive(receiveArgs);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Setup exceptions are stored and rethrown from OnOpen on the calling
                        // thread instead of being lost in the callback.
                        connectEx = ex;
                    }
                }
                else
                {
                    connectEx = new SocketException((int)ee.SocketError);
                }
                // The flag is set before the event is signalled, so the check after WaitOne can
                // tell a finished attempt from a timeout.
                attemptCompleted = true;
                ConnectTimeoutObject.Set();
            };
            connectArgs.Completed += evt;

            // When ConnectAsync returns false, it finished synchronously without raising
            // Completed, so the callback is invoked directly on this thread.
            if (!_Server.ConnectAsync(connectArgs))
            {
                evt(this, connectArgs);
            }
            // Waits at most ConnectTimeout; the true argument exits the synchronization context
            // before waiting.
            ConnectTimeoutObject.WaitOne(_ConnectTimeout, true);

            if (attemptCompleted)
            {
                // A failed connect or a setup error is rethrown to the caller.
                if (connectEx != null) throw connectEx;
            }
            else
            {
                // Marks the timeout so that a connect completing later skips creating the args,
                // then reports the timeout to the caller.
                isTimeout = true;
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// 断开连接。
        /// </summary>
        protected override void OnClose()
        {
            // Returns immediately when no socket exists, including after an earlier close, because
            // _Server is cleared at the end of this method.
            if (_Server == null) return;
            if (ServerReceiveArgs != null)
            {
                // Polls every 333 ms while IsBusy is true. Per the override above, IsBusy turns
                // false once either the receive args is not busy or no sends are pending.
                while (IsBusy)
                {
                    Thread.Sleep(333);
                }
            }
            if (_Server.Connected)
            {
                try
                {
                    // Errors from Shutdown are ignored so that the socket is still closed.
                    _Server.Shutdown(SocketShutdown.Both);
                }
                catch (Exception) { }
            }
            // Also closes a socket whose connect failed or timed out.
            _Server.Close();

            // Signals the send args so that a SendTo waiting on it can continue, find the socket
            // closed and report a remote close.
            if (ServerSendArgs != null) ServerSendArgs.Set();
            _Server = null;
        }

        /// <summary>
        /// 触发开始发送数据的事件。
        /// </summary>
        /// <param name="asyncEventArgs"> Socket 异步状态实体。</param>
        /// <param name="operation">操作的类型。</param>
        /// <param name="exception">异常类型。</param>
        protected override void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
        {
            // Subscribers are notified first, then Close is called, so any receive or send fault
            // ends the connection.
            base.RaiseSocketFaild(asyncEventArgs, operation, exception);
            base.Close();
        }
        /// <summary>
        /// 引发数据已经发送成功的事件。
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sendLength"></param>
        protected override void RaiseSend(SocketAsyncEventArgs e, int sendLength)
        {
            // Only forwards to the base method, which detaches the buffer and signals the send
            // args.
            base.RaiseSend(e, sendLength);
        }

        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="intValue">要发送的整形值。</param>
        /// <param name="stringValue">要发送的字符型值。</param>
        public void Send(int intValue, string stringValue)
        {
            Send(intValue, stringValue, null);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="intValue">要发送的整形值。</param>
        /// <param name="stringValue">要发送的字符型值。</param>
        /// <param name="userToken">用户标签。</param>
        public void Send(int intValue, string stringValue, object userToken)
        {
            // The payload is a 4-byte integer followed by the encoded string, the order GetValue
            // reads back. For example, 7 and "ab" in UTF-8 make 6 payload bytes, which become 11
            // on the wire with the Full header.
            byte[] buff2 = this.DefaultEncoding.GetBytes(stringValue);
            int len2 = buff2.Length;
            byte[] buff = new byte[len2 + 4];
            int start = 0;
            BufferConvert.WriteInt32(intValue, buff, ref start);
            Buffer.BlockCopy(buff2, 0, buff, start, len2);
            Send(ReceiveMode.Full, buff, 0, buff.Length, userToken);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="value">要发送的字符串。</param>
        public void Send(string value)
        {
            Send(value, null);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="value">要发送的字符串。</param>
        /// <param name="userToken">用户标签。</param>
        public void Send(string value, object userToken)
        {
            // The string carries no length of its own; the length field in the Full header bounds
            // it.
            byte[] buff = this.DefaultEncoding.GetBytes(value);
            Send(ReceiveMode.Full, buff, 0, buff.Length, userToken);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="buffer"></param>
        public void Send(byte[] buffer)
        {
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, null);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public void Send(byte[] buffer, int offset, int count)
        {
            Send(ReceiveMode.Full, buffer, offset, count, null);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="userToken"></param>
        public void Send(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="userToken"></param>
        public void Send(byte[] buffer, int offset, int count, object userToken)
        {
            Send(ReceiveMode.Full, buffer, offset, count, userToken);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        public void OnceSend(byte[] buffer)
        {
            // Once mode uses the same 5-byte header, with a different mode byte.
            Send(ReceiveMode.Once, buffer, 0, buffer.Length, null);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="userToken">用户标签。</param>
        public void OnceSend(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.Once, buffer, 0, buffer.Length, userToken);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        public void OnceSend(byte[] buffer, int offset, int count)
        {
            Send(ReceiveMode.Once, buffer, offset, count, null);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="userToken">用户标签。</param>
        public void OnceSend(byte[] buffer, int offset, int count, object userToken)
        {
            Send(ReceiveMode.Once, buffer, offset, count, userToken);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        public void NoneSend(byte[] buffer)
        {
            // None mode sends the bytes with no header, so nothing on the wire marks where one
            // message ends.
            Send(ReceiveMode.None, buffer, 0, buffer.Length, null);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="userToken">用户标签。</param>
        public void NoneSend(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.None, buffer, 0, buffer.Length, userToken);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        public void NoneSend(byte[] buffer, int offset, int count)
        {
            Send(ReceiveMode.None, buffer, offset, count, null);
        }
        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        /// <param name="userToken">用户标签。</param>
        public void NoneSend(byte[] buffer, int offset, int count, object userToken)
        {
            Send(ReceiveMode.None, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 发送数据到服务器。
        /// </summary>
        protected void Send(ReceiveMode mode, byte[] buffer, int offset, int count, object userToken)
        {
            // Every overload ends here. ServerSendArgs is null until a successful OnOpen, and in
            // that case SendTo throws ArgumentNullException.
            SendTo(ServerSendArgs, mode, buffer, offset, count, userToken);
        }

        #region Implement IRemote

        Guid IRemote.Guid
        {
            get { return _Guid; }
        }

        DateTime IRemote.AcceptTime
        {
            get { return _AcceptTime; }
        }

        object IRemote.UserToken
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        /// <summary>
        /// Shutting down through IRemote closes this whole client.
        /// </summary>
        void IRemote.Shutdown()
        {
            Close();
        }

        #endregion

    }
}
