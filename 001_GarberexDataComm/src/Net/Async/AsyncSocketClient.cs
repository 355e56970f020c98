/*
 * Opens a TCP or UDP socket to one server endpoint and exchanges messages through the async
 * machinery of AsyncSocketBase. OnOpen creates the socket, starts a connect, and blocks the caller
 * until the connect callback signals or ConnectTimeout runs out. On success the callback builds a
 * receive args object (with a ReceiveTranslater) and a send args object, both sized at
 * MaxReceiveBufferSize plus 5, and posts the first receive at once. Every Send, OnceSend and
 * NoneSend overload ends in the protected Send, which passes the single ServerSendArgs to the base
 * SendTo with a ReceiveMode. ServerSendArgs is only assigned inside a successful connect callback,
 * so sends depend on a completed open; OnClose shuts the socket, signals the send args and clears
 * Server.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 表示异步套接字客户端
    /// </summary>
    public class AsyncSocketClient : AsyncSocketBase
    {
        /// <summary>
        /// Receive args for the server socket, created in the connect callback; OnClose and IsBusy
        /// both test it for null to tell whether a receive loop was ever started.
        /// </summary>
        private SocketAsyncEventArgsClient ServerReceiveArgs;
        /// <summary>
        /// The one send args object shared by all Send overloads; it is created on connect, put in
        /// send mode with InitSendMode, and Set by OnClose after the socket is closed.
        /// </summary>
        private SocketAsyncEventArgsClient ServerSendArgs;
        /// <summary>
        /// Shared by all instances for default names; Interlocked.Increment gives
        /// AsyncSocketClient1, AsyncSocketClient2 and so on, with no repeats even when constructors
        /// run on several threads.
        /// </summary>
        private static int UnknownNameIndex = 0;

        /// <summary>
        /// Default of 3 seconds, read by OnOpen as the longest time it waits for the connect
        /// callback.
        /// </summary>
        private TimeSpan _ConnectTimeout = new TimeSpan(0, 0, 3);
        /// <summary>
        /// 获取或设置 连接超时时间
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
        /// Size actually used for the socket buffers and both args buffers: the public maximum plus
        /// 5, kept in step by the MaxReceiveBufferSize setter (2048 gives 2053).
        /// </summary>
        private int _MaxReceiveBufferSize2 = 2048 + 5;
        private int _MaxReceiveBufferSize = 2048;
        /// <summary>
        /// 设置或获取 最大网络接收数据大小，默认为2K
        /// </summary>
        public int MaxReceiveBufferSize
        {
            get
            {
                return _MaxReceiveBufferSize;
            }
            set
            {
                // Values below 128 are raised to 128, so setting 100 stores 128 and a padded size
                // of 133; the new size applies to sockets opened later, because OnOpen reads it
                // when it creates the buffers.
                if (value < 128)
                {
                    value = 128;
                }

                _MaxReceiveBufferSize = value;
                _MaxReceiveBufferSize2 = value + 5;
            }
        }

        /// <summary>
        /// 指定套接字信息，实例化异步Client类型
        /// </summary>
        /// <param name="name">指定该实例名</param>
        /// <param name="socketInfo">指定实例要连接的服务端信息</param>
        public AsyncSocketClient(string name, SocketInfo socketInfo)
            : base(string.IsNullOrEmpty(name) ? ("AsyncSocketClient" + Interlocked.Increment(ref UnknownNameIndex)) : name, socketInfo)
        {

        }

        /// <summary>
        /// Assigned by OnOpen and set back to null by OnClose, so null means the client is not
        /// open.
        /// </summary>
        private System.Net.Sockets.Socket _Server;
        /// <summary>
        /// 获取 服务端套接字
        /// </summary>
        public System.Net.Sockets.Socket Server { get { return _Server; } }

        /// <summary>
        /// 打开服务端连接
        /// </summary>
        protected override void OnOpen()
        {
            var si = this.SocketInfo;
            // The protocol and endpoint come from the SocketInfo given at construction; the send
            // and receive buffer sizes of the socket both use the padded size.
            _Server = si.CreateSocket();
            _Server.SendBufferSize = _MaxReceiveBufferSize2;
            _Server.ReceiveBufferSize = _MaxReceiveBufferSize2;

            //连接
            var connectto = new System.Threading.ManualResetEvent(false);
            // connectEx, isConnected and isTimeout are captured by the callback and shared between
            // the callback thread and this waiting thread; a failure is stored in connectEx rather
            // than thrown so that OnOpen can rethrow it on the caller's thread.
            Exception connectEx = null;
            bool isConnected = false, isTimeout = false;
            var connectArgs = new System.Net.Sockets.SocketAsyncEventArgs();
            connectArgs.RemoteEndPoint = si.EndPoint;
            // Runs once per connect, either from Completed on another thread or directly below
            // when ConnectAsync completes synchronously; success or failure, it ends by setting
            // isConnected and signalling connectto, so the wait always ends early once it runs.
            EventHandler<System.Net.Sockets.SocketAsyncEventArgs> connected = (ss, ee) =>
            {
                if (ee.SocketError == System.Net.Sockets.SocketError.Success)
                {
                    try
                    {
                        // When OnOpen has already given up on a timeout, the callback builds no
                        // args for the late connection.
                        if (!isTimeout)
                        {
                            // The receive args carry a ReceiveTranslater bound to this client, and
                            // both args route their completions to SocketAsyncCompleted.
                            var receiveArgs = new SocketAsyncEventArgsClient(true, false);
                            receiveArgs.AcceptSocket = _Server;
                            receiveArgs.BufferHandler = new ReceiveTranslater(this);
                            receiveArgs.Completed += SocketAsyncCompleted;
                            receiveArgs.SetBuffer(new byte[_MaxReceiveBufferSize2], 0, _MaxReceiveBufferSize2);
                            // Once this is set, IsBusy and OnClose treat the connection as having
                            // a receive loop.
                            this.ServerReceiveArgs = receiveArgs;

                            this.ServerSendArgs = new SocketAsyncEventArgsClient(false, true);
                            this.ServerSendArgs.AcceptSocket = _Server;
                            this.ServerSendArgs.Completed += SocketAsyncCompleted;
                            this.ServerSendArgs.SetBuffer(new byte[_MaxReceiveBufferSize2], 0, _MaxReceiveBufferSize2);
                            this.ServerSendArgs.InitSendMode();

                            //端口尽快处于接收消息状态
                            if (!_Server.ReceiveAsync(receiveArgs))
                            {
                                // ReceiveAsync returning false means the receive completed
                                // synchronously and Completed will not fire, so the first batch is
                                // processed here directly.
                                this.ProcessReceive(receiveArgs);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error while setting up the args becomes the connect error that
                        // OnOpen rethrows.
                        connectEx = ex;
                    }
                }
                else
                {
                    // A SocketError other than Success is wrapped in a SocketException so the
                    // caller gets the native error code.
                    connectEx = new SocketException((int)ee.SocketError);
                }
                isConnected = true;
                connectto.Set();
            };
            connectArgs.Completed += connected;
            // ConnectAsync returning false means it completed synchronously with no Completed
            // event, so the same handler is invoked by hand with the same args.
            if (!_Server.ConnectAsync(connectArgs))
            {
                connected(this, connectArgs);
            }
            // Waits at most ConnectTimeout (3 s by default); the true argument leaves the
            // synchronization context before the wait.
            connectto.WaitOne(ConnectTimeout, true);
            // isConnected means the callback ran in time: a recorded error closes the socket and
            // is rethrown, otherwise the open succeeded.
            if (isConnected)
            {
                if (connectEx != null)
                {
                    _Server.Close();
                    throw connectEx;
                }
            }
            else
            {
                // No callback in time: isTimeout is raised so that a later callback skips setup,
                // then the socket is closed and a TimeoutException is thrown.
                isTimeout = true;
                _Server.Close();
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// 关闭服务端连接
        /// </summary>
        protected override void OnClose()
        {
            // Closing a client that is not open, or one already closed, does nothing.
            if (_Server == null) return;

            if (ServerReceiveArgs != null)
            {
                // Only when a receive args exists, the calling thread is polled every 333 ms until
                // IsBusy turns false.
                while (IsBusy)
                {
                    System.Threading.Thread.Sleep(333);
                }
            }
            // Shutdown is tried only on a connected socket and its exceptions are swallowed, so
            // Close always runs.
            if (_Server.Connected)
            {
                try { _Server.Shutdown(SocketShutdown.Both); }
                catch (Exception) { }
            }
            _Server.Close();
            if (ServerSendArgs != null) ServerSendArgs.Set();
            // Clearing the field makes a repeated Close return at once and makes Server report
            // null.
            _Server = null;
        }

        /// <summary>
        /// 获取 信号状态为尚未触发
        /// </summary>
        public override bool IsBusy
        {
            get
            {
                // True only when the receive args is missing or busy and the base also reports
                // busy; for example, with the receive args present and idle the result is false
                // whatever base.IsBusy returns.
                return (ServerReceiveArgs == null || ServerReceiveArgs.IsBusy) && base.IsBusy;
            }
        }

        #region IO Event
        /// <summary>
        /// 请求处理失败事件
        /// </summary>
        /// <param name="asyncEventArgs">异步套接字事件参数</param>
        /// <param name="operation">套接字操作</param>
        /// <param name="exception">异常</param>
        protected override void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
        {
            // After the base reports the failure, the whole client is closed, so a failed socket
            // operation ends the connection.
            base.RaiseSocketFaild(asyncEventArgs, operation, exception);
            this.Close();
        }

        /// <summary>
        /// 激发异步Send请求结束后与服务端通信完成事件
        /// </summary>
        /// <param name="e">异步套接字参数</param>
        /// <param name="sendLength">发送的字节数</param>
        protected override void RaiseSend(SocketAsyncEventArgs e, int sendLength)
        {
            base.RaiseSend(e, sendLength);
        }
        #endregion

        /// <summary>
        /// 与服务端建立TCP连接
        /// </summary>
        /// <param name="name">指定该实例名</param>
        /// <param name="ip">服务端IP</param>
        /// <param name="port">服务端端口</param>
        /// <returns>异步套接字</returns>
        public static AsyncSocketClient CreateTcp(string name, string ip, int port)
        {
            // Only builds the client and its SocketInfo; no socket exists until OnOpen runs.
            return new AsyncSocketClient(name, new SocketInfo(ProtocolMode.Tcp, ip, port));
        }

        /// <summary>
        /// 与服务端建立TCP连接
        /// </summary>
        /// <param name="ip">服务端IP</param>
        /// <param name="port">服务端端口</param>
        /// <returns>实例</returns>
        public static AsyncSocketClient CreateTcp(string ip, int port)
        {
            // A null name makes the constructor generate a numbered default name.
            return AsyncSocketClient.CreateTcp(null, ip, port);
        }

        /// <summary>
        /// 与服务端建立UDP连接
        /// </summary>
        /// <param name="name">指定该实例名</param>
        /// <param name="ip">服务端IP</param>
        /// <param name="port">服务端端口</param>
        /// <returns>异步套接字</returns>
        public static AsyncSocketClient CreateUdp(string name, string ip, int port)
        {
            // For UDP, OnOpen still issues ConnectAsync to the endpoint, which fixes the default
            // remote of the datagram socket.
            return new AsyncSocketClient(name, new SocketInfo(ProtocolMode.Udp, ip, port));
        }

        /// <summary>
        /// 与服务端建立UDP连接
        /// </summary>
        /// <param name="ip">服务端IP</param>
        /// <param name="port">服务端端口</param>
        /// <returns>实例</returns>
        public static AsyncSocketClient CreateUdp(string ip, int port)
        {
            // A null name makes the constructor generate a numbered default name.
            return AsyncSocketClient.CreateUdp(null, ip, port);
        }

        #region Send
        /// <summary>
        /// 同步向服务端发送数据（先发送4个字节的整数，然后再发送字符串内容)建议：发送用utf-8编码，接收端用unicode编码
        /// </summary>
        /// <param name="intValue">整数</param>
        /// <param name="stringValue">字符串</param>
        public void Send(int intValue, string stringValue)
        {
            Send(intValue, stringValue, null);
        }

        /// <summary>
        /// 同步向服务端发送数据（先发送4个字节的整数，然后再发送字符串内容)建议：发送用utf-8编码，接收端用unicode编码
        /// </summary>
        /// <param name="intValue">整数</param>
        /// <param name="stringValue">字符串</param>
        public void Send(int intValue, string stringValue, object userToken)
        {
            // Frame layout: the 4 bytes written by BufferConvert.WriteInt32, then the string
            // encoded with DefaultEncoding; a string that encodes to 5 bytes gives a 9-byte buffer
            // with the text at offset 4, sent in Full mode.
            byte[] srcBuffer = DefaultEncoding.GetBytes(stringValue);
            int srcCount = srcBuffer.Length;
            byte[] buffer = new byte[srcCount + 4];
            int offset = 0;
            BufferConvert.WriteInt32(intValue, buffer, ref offset);
            Buffer.BlockCopy(srcBuffer, 0, buffer, offset, srcCount);
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 异步向服务端发送字符串内容
        /// </summary>
        /// <param name="value">字符串内容</param>
        ///<remarks>
        ///获取服务端返回的信息以AsyncSocketEventArgs参数为准:
        ///AsyncSocketEventArgs.UserToken.Send 原样返回请求的字符串值
        ///AsyncSocketEventArgs.UserToken.Receive 服务端返回的字符串值
        ///如果AsyncSocketEventArgs.GetResponsed()返回值为true才表示收到服务端返回的消息
        ///基于效率优化考虑，该函数接收字符串以utf-8编码来处理
        ///</remarks>
        public void Send(string value)
        {
            Send(value, null);
        }

        /// <summary>
        /// 异步向服务端发送字符串内容
        /// </summary>
        /// <param name="value">字符串内容</param>
        ///<remarks>
        ///获取服务端返回的信息以AsyncSocketEventArgs参数为准:
        ///AsyncSocketEventArgs.UserToken.Send 原样返回请求的字符串值
        ///AsyncSocketEventArgs.UserToken.Receive 服务端返回的字符串值
        ///如果AsyncSocketEventArgs.GetResponsed()返回值为true才表示收到服务端返回的消息
        ///基于效率优化考虑，该函数接收字符串以utf-8编码来处理
        ///</remarks>
        public void Send(string value, object userToken)
        {
            // The whole encoded string goes out as one Full-mode send; the user token travels with
            // the request.
            byte[] buffer = DefaultEncoding.GetBytes(value);
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 异步向服务端发送字节
        /// </summary>
        /// <param name="buffer">字节</param>
        ///<remarks>
        ///获取服务端返回的信息以AsyncSocketEventArgs参数为准:
        ///基于效率优化考虑，该函数只接收字节数据
        ///</remarks>
        public void Send(byte[] buffer)
        {
            // Sends the whole array in Full mode with no user token.
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 异步向服务端发送字节
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="offset">要发送的字节偏移位置</param>
        /// <param name="count">要发送的字节长度</param>
        ///<remarks>
        ///获取服务端返回的信息以AsyncSocketEventArgs参数为准:
        ///AsyncSocketEventArgs.Buffer 原样返回请求的只接本身
        ///AsyncSocketEventArgs.ReceiveCount 返回请求字节本身的长度
        ///AsyncSocketEventArgs.ReceiveBuffer 收到服务端返回的内容
        ///如果AsyncSocketEventArgs.GetResponsed()返回值为true才表示收到服务端返回的消息
        ///基于效率优化考虑，该函数只接收字节数据
        ///</remarks>
        public void Send(byte[] buffer, int offset, int count)
        {
            Send(ReceiveMode.Full, buffer, offset, count, null);
        }

        /// <summary>
        /// 异步向服务端发送字节
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="userToken">用户附加变量</param>
        ///<remarks>
        ///获取服务端返回的信息以AsyncSocketEventArgs参数为准:
        ///基于效率优化考虑，该函数只接收字节数据
        ///</remarks>
        public void Send(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 异步向服务端发送字节
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="offset">要发送的字节偏移位置</param>
        /// <param name="count">要发送的字节长度</param>
        /// <param name="userToken">用户附加变量</param>
        ///<remarks>
        ///获取服务端返回的信息以AsyncSocketEventArgs参数为准:
        ///AsyncSocketEventArgs.Buffer 原样返回请求的只接本身
        ///AsyncSocketEventArgs.ReceiveCount 返回请求字节本身的长度
        ///AsyncSocketEventArgs.ReceiveBuffer 收到服务端返回的内容
        ///如果AsyncSocketEventArgs.GetResponsed()返回值为true才表示收到服务端返回的消息
        ///基于效率优化考虑，该函数只接收字节数据
        ///</remarks>
        public void Send(byte[] buffer, int offset, int count, object userToken)
        {
            Send(ReceiveMode.Full, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 异步向服务端发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        public void OnceSend(byte[] buffer)
        {
            // Same path as Send, but with ReceiveMode.Once.
            Send(ReceiveMode.Once, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 异步向服务端发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="userToken">用户附加变量</param>
        public void OnceSend(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.Once, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 异步向服务端发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="offset">要发送的字节偏移位置</param>
        /// <param name="count">要发送的字节长度</param>
        public void OnceSend(byte[] buffer, int offset, int count)
        {
            Send(ReceiveMode.Once, buffer, offset, count, null);
        }

        /// <summary>
        /// 异步向服务端发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="offset">要发送的字节偏移位置</param>
        /// <param name="count">要发送的字节长度</param>
        /// <param name="userToken">用户附加变量</param>
        public void OnceSend(byte[] buffer, int offset, int count, object userToken)
        {
            Send(ReceiveMode.Once, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 异步向服务端发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        public void NoneSend(byte[] buffer)
        {
            // Same path as Send, but with ReceiveMode.None.
            Send(ReceiveMode.None, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 异步向服务端发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="userToken">用户附加变量</param>
        public void NoneSend(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.None, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 异步向服务端发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="offset">要发送的字节偏移位置</param>
        /// <param name="count">要发送的字节长度</param>
        public void NoneSend(byte[] buffer, int offset, int count)
        {
            Send(ReceiveMode.None, buffer, offset, count, null);
        }

        /// <summary>
        /// 异步向服务端发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="offset">要发送的字节偏移位置</param>
        /// <param name="count">要发送的字节长度</param>
        /// <param name="userToken">用户附加变量</param>
        public void NoneSend(byte[] buffer, int offset, int count, object userToken)
        {
            Send(ReceiveMode.None, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 异步向服务端发送字节
        /// </summary>
        /// <param name="mode">收到的字节解析模式</param>
        /// <param name="buffer">字节</param>
        /// <param name="offset">要发送的字节偏移位置</param>
        /// <param name="count">要发送的字节长度</param>
        /// <param name="userToken">用户附加变量</param>
        ///<remarks>
        ///获取服务端返回的信息以AsyncSocketEventArgs参数为准:
        ///AsyncSocketEventArgs.Buffer 原样返回请求的只接本身
        ///AsyncSocketEventArgs.ReceiveCount 返回请求字节本身的长度
        ///AsyncSocketEventArgs.ReceiveBuffer 收到服务端返回的内容
        ///如果AsyncSocketEventArgs.GetResponsed()返回值为true才表示收到服务端返回的消息
        ///基于效率优化考虑，该函数只接收字节数据
        ///</remarks>
        protected void Send(ReceiveMode mode, byte[] buffer, int offset, int count, object userToken)
        {
            // Every overload ends here; mode tells SendTo how the reply is to be parsed, and all
            // sends share the one ServerSendArgs.
            SendTo(ServerSendArgs, mode, buffer, offset, count, userToken);
        }
        #endregion
    }
}
