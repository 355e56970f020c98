/*
 * Connects a single TCP or UDP client socket, waiting at most ConnectTimeout for the connection.
 * After connecting it creates one receive args and one send args that share the socket, and it
 * starts the base class's receive loop. Every Send overload ends in SendTo with the send args, and
 * any failure the base class reports closes the client. The client also serves as its own IRemote,
 * so receive events name it as the remote.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Garberex;
using Garberex.Serialization;
using Garberex.Collections;
using System.Threading;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 基于全异步的 Socket 通讯客户端基类。
    /// </summary>
    public class AsyncSocketClient : AsyncSocketBase, IRemote
    {
        /// <summary>
        /// Shared counter for generated names, incremented atomically, so the first unnamed client
        /// is named "AsyncSocketClient1".
        /// </summary>
        static int UnknownNameIndex;

        /// <summary>
        /// The default connect timeout is five seconds.
        /// </summary>
        TimeSpan _ConnectTimeout = new TimeSpan(0, 0, 5);
        SocketAsyncEventArgsClient ServerReceiveArgs;
        SocketAsyncEventArgsClient ServerSendArgs;

        /// <summary>
        /// Kept equal to MaxReceiveBufferSize plus the 5-byte message header (2048 + 5), so a full
        /// payload and its header fit in one buffer.
        /// </summary>
        int _MaxReceiveBufferSize2 = 2053;
        int _MaxReceiveBufferSize = 2048;

        /// <summary>
        /// 获取或设置连接服务器的超时时间。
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
        /// 获取或设置用于进行接收数据的最大缓冲区大小。
        /// </summary>
        /// <remarks>
        /// 最小值为 128 字节。
        /// </remarks>
        public int MaxReceiveBufferSize
        {
            get
            {
                return _MaxReceiveBufferSize;
            }
            set
            {
                // Values below 128 are raised to 128; for example, 100 becomes 128, with a socket
                // and args buffer of 133. Changes take effect only at the next open, where the
                // buffers are created.
                if (value < 128)
                {
                    value = 128;
                }

                _MaxReceiveBufferSize = value;
                _MaxReceiveBufferSize2 = value + AsyncSocketBase.DefaultMessageSize;
            }
        }

        /// <summary>
        /// 获取与服务器通讯的 Socket。
        /// </summary>
        public Socket Server
        {
            get
            {
                return _Server;
            }
        }

        Socket _Server;
        Guid _Guid;
        DateTime _AcceptTime;
        object _Tag;
        

        public override bool IsBusy
        {
            get
            {
                // True only when a send is pending and the receive args is either missing or busy.
                return (ServerReceiveArgs == null || ServerReceiveArgs.IsBusy) && base.IsBusy;
            }
        }

        /// <summary>
        /// 创建一个 Tcp 模式的 Garberex.DataComm.Net.Async.AsyncSocketClient 类的实例。
        /// </summary>
        /// <returns></returns>
        public static AsyncSocketClient CreateTcp(string name, string ip, int port)
        {
            return new AsyncSocketClient(name, new SocketInfo(ProtocolMode.Tcp, ip, port));
        }

        /// <summary>
        /// 创建一个 Tcp 模式的 Garberex.DataComm.Net.Async.AsyncSocketClient 类的实例。
        /// </summary>
        /// <returns></returns>
        public static AsyncSocketClient CreateTcp(string ip, int port)
        {
            return CreateTcp(null, ip, port);
        }

        /// <summary>
        /// 创建一个 Udp 模式的 Garberex.DataComm.Net.Async.AsyncSocketClient 类的实例。
        /// </summary>
        /// <returns></returns>
        public static AsyncSocketClient CreateUdp(string name, string ip, int port)
        {
            return new AsyncSocketClient(name, new SocketInfo(ProtocolMode.Udp, ip, port));
        }

        /// <summary>
        /// 创建一个 Udp 模式的 Garberex.DataComm.Net.Async.AsyncSocketClient 类的实例。
        /// </summary>
        /// <returns></returns>
        public static AsyncSocketClient CreateUdp(string ip, int port)
        {
            return CreateUdp(null, ip, port);
        }


        public AsyncSocketClient(string name, SocketInfo socketInfo)
            : base((string.IsNullOrEmpty(name) ? "AsyncSocketClient" + System.Threading.Interlocked.Increment(ref UnknownNameIndex) : name), socketInfo)
        {
        }

        /// <summary>
        /// Starts an asynchronous connect and blocks the caller until the connect callback signals
        /// or the timeout expires. The callback may run on another thread or synchronously, so
        /// results return through captured locals.
        /// </summary>
        protected override void OnOpen()
        {
            ManualResetEvent ConnectTimeoutObject = new ManualResetEvent(false);
            Exception connectEx = null;
            bool isConnected = false, isTimeout = false;
            var socketInfo = this.SocketInfo;
            _Server = socketInfo.CreateSocket();
            // Socket buffers are sized to hold one payload plus the header.
            _Server.SendBufferSize = _MaxReceiveBufferSize2;
            _Server.ReceiveBufferSize = _MaxReceiveBufferSize2;

            SocketAsyncEventArgs e = new SocketAsyncEventArgs();
            e.RemoteEndPoint = socketInfo.EndPoint;
            EventHandler<SocketAsyncEventArgs> handler = new EventHandler<SocketAsyncEventArgs>((ss, ee) =>
            {
                if (ee.SocketError == SocketError.Success)
                {
                    try
                    {
                        // If the wait has already timed out, a late callback skips building the
                        // args and starting the receive loop.
                        if (!isTimeout)
                        {
                            var receiveArgs = new SocketAsyncEventArgsClient(true, false);
                            receiveArgs.AcceptSocket = _Server;
                            receiveArgs.BufferHandler = new ReceiveTranslater(this);
                            receiveArgs.Completed += SocketAsyncCompleted;
                            receiveArgs.SetBuffer(new byte[_MaxReceiveBufferSize2], 0, _MaxReceiveBufferSize2);
                            ServerReceiveArgs = receiveArgs;

                            ServerSendArgs = new SocketAsyncEventArgsClient(false, true);
                            ServerSendArgs.AcceptSocket = _Server;
                            ServerSendArgs.Completed += SocketAsyncCompleted;
                            ServerSendArgs.SetBuffer(new byte[_MaxReceiveBufferSize2], 0, _MaxReceiveBufferSize2);
                            ServerSendArgs.InitSendMode();

                            _Guid = Guid.NewGuid();
                            _AcceptTime = DateTime.Now;
                            // Starts the receive loop. A synchronous completion is processed
                            // directly, because Completed will not be raised.
                            if (!_Server.ReceiveAsync(receiveArgs))
                            {
                                ProcessReceive(receiveArgs);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        connectEx = ex;
                    }
                }
                else
                {
                    // 出错。
                    connectEx = new SocketException((int)ee.SocketError);
                }
                // Set on failure as well. It only means the callback ran, and connectEx tells
                // success from failure.
                isConnected = true;
                ConnectTimeoutObject.Set();
                
            });
            e.Completed += handler;
            
            if (!_Server.ConnectAsync(e))
            {
                handler(this, e);
            }

            // 等侍超时时间
            ConnectTimeoutObject.WaitOne(_ConnectTimeout, true);

            if (isConnected)
            {
                // 连接完成且无超时，判断是否出错
                if (connectEx != null)
                {
                    // On a failed connect the socket is closed before the error is rethrown to the
                    // caller of Open.
                    _Server.Close();
                    throw connectEx;
                }
            }
            else
            {
                // 超时
                isTimeout = true;
                _Server.Close();
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Does nothing when no socket exists, which covers a client that was never opened and a
        /// second close.
        /// </summary>
        protected override void OnClose()
        { 
            if (_Server == null)
            {
                return;
            }

            if (this.ServerReceiveArgs != null)
            {
                // Polls every 333 ms until IsBusy turns false.
                while (this.IsBusy)
                {
                    Thread.Sleep(333);
                }
            }

            if (_Server.Connected)
            {
                try
                {
                    // Shutdown errors are ignored, because the socket is closed next either way.
                    _Server.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                { }
            }
            // Also closes a socket whose connect failed or timed out.
            _Server.Close();

            if (ServerSendArgs != null)
            {
                // Releases a sender that may be blocked in WaitOne on the send args.
                ServerSendArgs.Set();
            }

            // Clearing the socket makes later OnClose calls return early.
            _Server = null;
        }

        /// <summary>
        /// Any receive or send failure, including a remote close, is reported first and then closes
        /// this client.
        /// </summary>
        protected override void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
        {
            // 出错：关闭。
            base.RaiseSocketFaild(asyncEventArgs, operation, exception);
            Close();
        }

        protected override void RaiseSend(SocketAsyncEventArgs e, int sendLength)
        {
            base.RaiseSend(e, sendLength);
        }

        #region Send

        public void Send(int intValue, string stringValue)
        {
            this.Send(intValue, stringValue, null);
        }

        /// <summary>
        /// Writes a 4-byte integer followed by the encoded string and sends it in Full mode, which
        /// matches AsyncSocketReceiveEventArgs.GetValue. For example, "abc" in UTF8 gives a 7-byte
        /// payload.
        /// </summary>
        public void Send(int intValue, string stringValue, object userToken)
        {
            var strBuffers = DefaultEncoding.GetBytes(stringValue);
            var strLength = strBuffers.Length;
            var buffers = new byte[strLength + 4];
            int index = 0;
            BufferConvert.WriteInt32(intValue, buffers, ref index);
            System.Buffer.BlockCopy(strBuffers, 0, buffers, index, strLength);
            Send(ReceiveMode.Full, buffers, 0, buffers.Length, userToken);
        }

        public void Send(string value)
        {
            Send(value, null);
        }

        public void Send(string value, object userToken)
        {
            // Full mode sends only the encoded bytes, with no header.
            var buffers = DefaultEncoding.GetBytes(value);
            Send(ReceiveMode.Full, buffers, 0, buffers.Length, userToken);
        }

        public void Send(byte[] buffer)
        {
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, null);
        }

        public void Send(byte[] buffer, int offset, int count)
        {
            Send(ReceiveMode.Full, buffer, offset, count, null);
        }

        public void Send(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
        }

        public void Send(byte[] buffer, int offset, int count, object userToken)
        {
            Send(ReceiveMode.Full, buffer, offset, count, userToken);
        }

        /// <summary>
        /// Once mode puts the 5-byte mode and length header in front of the payload.
        /// </summary>
        public void OnceSend(byte[] buffer)
        {
            Send(ReceiveMode.Once, buffer, 0, buffer.Length, null);
        }

        public void OnceSend(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.Once, buffer, 0, buffer.Length, userToken);
        }

        public void OnceSend(byte[] buffer, int offset, int count)
        {
            Send(ReceiveMode.Once, buffer, offset, count, null);
        }

        public void OnceSend(byte[] buffer, int offset, int count, object userToken)
        {
            Send(ReceiveMode.Once, buffer, offset, count, userToken);
        }

        /// <summary>
        /// None mode also gets the 5-byte header, but with the None mode byte.
        /// </summary>
        public void NoneSend(byte[] buffer)
        {
            Send(ReceiveMode.None, buffer, 0, buffer.Length, null);
        }

        public void NoneSend(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.None, buffer, 0, buffer.Length, userToken);
        }

        public void NoneSend(byte[] buffer, int offset, int count)
        {
            Send(ReceiveMode.None, buffer, offset, count, null);
        }

        public void NoneSend(byte[] buffer, int offset, int count, object userToken)
        {
            Send(ReceiveMode.None, buffer, offset, count, userToken);
        }

        /// <summary>
        /// Before a successful open ServerSendArgs is null, so SendTo throws ArgumentNullException.
        /// </summary>
        protected void Send(ReceiveMode mode, byte[] buffer, int offset, int count, object userToken)
        {
            SendTo(ServerSendArgs, mode, buffer, offset, count, userToken);
        }

        #endregion

        #region IRemote 成员

        Guid IRemote.Guid
        {
            get
            {
                // Assigned a new value on each successful connect.
                return _Guid;
            }
        }

        DateTime IRemote.AcceptTime
        {
            get
            {
                // Local time recorded when the connect succeeded.
                return _AcceptTime;
            }
        }

        object IRemote.UserToken
        {
            get
            {
                return _Tag;
            }
            set
            {
                _Tag = value;
            }
        }

        void IRemote.Shutdown()
        {
            // Shutting down the remote closes this client.
            Close();
        }
        #endregion
    }
}
