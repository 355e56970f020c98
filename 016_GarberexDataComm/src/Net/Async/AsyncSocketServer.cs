using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// （高性能）异步Socket服务器
    /// </summary>
    public class AsyncSocketServer : AsyncSocketBase
    {
        #region Private Static Fields

        /// <summary>
        /// 未指定名字时的索引
        /// </summary>
        private static int UnknownNameIndex = 0;

        #endregion

        #region Private Fields

        private readonly Semaphore _ConnectionSemaphore;
        private readonly int _MaxReceiveBufferSize;
        private readonly int _MaxReceiveBufferSize2;
        private readonly int _MaxConnectionCount;
        private readonly GlobalBufferManager _BufferManager;
        private readonly SocketAsyncEventArgsPool _ClientAsyncEventArgsPool;

        private List<IRemoteClientEventArgs> _AcceptClients;
        private int _ListenBacklog;
        private Socket _ServerSocket;
        private ReadOnlyCollection<IRemoteClientEventArgs> _ReadOnlyAcceptClients;

        #endregion

        #region Public Properties

        /// <summary>
        /// 当前连接数
        /// </summary>
        public int ConnectedCount
        {
            get
            {
                lock (_AcceptClients)
                {
                    return _AcceptClients.Count;
                }
            }
        }

        /// <summary>
        /// 最大接收缓存区大小
        /// [默认为：2048]
        /// </summary>
        public int MaxReceiveBufferSize
        {
            get { return _MaxReceiveBufferSize; }
        }

        /// <summary>
        /// 最大连接数
        /// [默认为：1024*100]
        /// </summary>
        public int MaxConnectionCount
        {
            get { return _MaxConnectionCount; }
        }

        /// <summary>
        /// 监听挂起连接队列的最大长度
        /// [默认为：1024]
        /// </summary>
        public int ListenBacklog
        {
            get { return _ListenBacklog; }
        }

        /// <summary>
        /// 只读的已接受的连接列表
        /// </summary>
        public ReadOnlyCollection<IRemoteClientEventArgs> AcceptClients
        {
            get
            {
                lock (_AcceptClients)
                {
                    if (_ReadOnlyAcceptClients == null)
                        _ReadOnlyAcceptClients = new ReadOnlyCollection<IRemoteClientEventArgs>(_AcceptClients);
                }
                return _ReadOnlyAcceptClients;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// 接受新的Socket连接事件。
        /// </summary>
        public event AsyncSocketServerEventHandler SocketConnected;

        /// <summary>
        /// 已断开Socket连接事件。
        /// </summary>
        public event AsyncSocketServerEventHandler SocketDisconnected;
        #endregion

        #region .Ctor

        /// <summary>
        /// （使用默认参数）初始化一个服务器实例。
        /// </summary>
        /// <param name="name">服务器名字</param>
        /// <param name="socketInfo">Socket相关信息</param>
        public AsyncSocketServer(string name, SocketInfo socketInfo)
            : this(name, socketInfo, 1024 * 100, 1024 * 2, 1024 * 10)
        {

        }

        /// <summary>
        /// （默认监听队列为最大连接数10分之一）初始化一个服务器实例。
        /// </summary>
        /// <param name="name">服务器名字</param>
        /// <param name="socketInfo">Socket相关信息</param>
        /// <param name="maxConnectionCount">服务器允许的最大连接数量。[取值范围：大于1024以上。低于1024自动设置_SendAsyncEventArgsPool也是1024。]</param>
        /// <param name="maxReceiveBufferSize">服务器允许接收缓存区字节数量。[取值范围：大于128以上。低于128自动设置为128。]</param>
        public AsyncSocketServer(string name, SocketInfo socketInfo,
            int maxConnectionCount, int maxReceiveBufferSize)
            : this(name, socketInfo, maxConnectionCount, maxReceiveBufferSize, maxConnectionCount / 10)
        {

        }

        /// <summary>
        /// 初始化一个服务器实例。
        /// </summary>
        /// <param name="name">服务器名字</param>
        /// <param name="socketInfo">Socket相关信息</param>
        /// <param name="maxConnectionCount">服务器允许的最大连接数量。[取值范围：大于1024以上。低于1024自动设置_SendAsyncEventArgsPool也是1024。]</param>
        /// <param name="maxReceiveBufferSize">服务器允许接收缓存区字节数量。[取值范围：大于128以上。低于128自动设置为128。]</param>
        /// <param name="listenBacklog">监听挂起连接队列的最大长度。[取值范围：大于1以上。低于1自动设置为最大连接数的10分之一。]</param>
        public AsyncSocketServer(string name, SocketInfo socketInfo,
            int maxConnectionCount, int maxReceiveBufferSize, int listenBacklog)
            : base((string.IsNullOrEmpty(name)) ? ("AsyncSocketServer" + Interlocked.Increment(ref UnknownNameIndex)) : name, socketInfo)
        {
            if (maxConnectionCount < 1024) maxConnectionCount = 1024;
            if (maxReceiveBufferSize < 128) maxReceiveBufferSize = 128;
            if (listenBacklog < 1) listenBacklog = maxConnectionCount / 10;

            this._MaxReceiveBufferSize = maxReceiveBufferSize;
            this._MaxReceiveBufferSize2 = maxReceiveBufferSize + 5;
            this._MaxConnectionCount = maxConnectionCount;
            this._ConnectionSemaphore = new Semaphore(maxConnectionCount, maxConnectionCount);
            this._BufferManager = new GlobalBufferManager(this._MaxReceiveBufferSize2 * maxConnectionCount * 2,
                this._MaxReceiveBufferSize2);
            this._ClientAsyncEventArgsPool = new SocketAsyncEventArgsPool(this, maxConnectionCount,
                SocketAsyncCompleted);
            this._ListenBacklog = listenBacklog;
        }
        #endregion

        #region Open/Close

        /// <summary>
        /// 打开服务器
        /// </summary>
        protected override void OnOpen()
        {
            this._ServerSocket = this.SocketInfo.CreateSocket();
            this._ServerSocket.SendBufferSize = _MaxReceiveBufferSize2;
            this._ServerSocket.ReceiveBufferSize = _MaxReceiveBufferSize2;
            this._ServerSocket.Bind(this.SocketInfo.EndPoint);
            this._ServerSocket.Listen(_ListenBacklog);
            this._AcceptClients = new List<IRemoteClientEventArgs>(MaxConnectionCount / 100);
            this.StartAccept();
        }

        /// <summary>
        /// 关闭服务器
        /// </summary>
        protected override void OnClose()
        {
            while (true)
            {
                if (!IsBusy)
                {
                    lock (_AcceptClients)
                    {
                        for (int i = 0; i < _AcceptClients.Count; )
                        {
                            var e = _AcceptClients[i] as SocketAsyncEventArgsServer;
                            if (!e.IsBusy)
                            {
                                var sket = e.AcceptSocket;
                                this.RaiseDisconnected(e);
                                while (true)
                                {
                                    try
                                    {
                                        if (sket.Connected)
                                        {
                                            sket.Shutdown(SocketShutdown.Both);
                                            sket.Close();
                                        }
                                        break;
                                    }
                                    catch (Exception ee)
                                    {
#if DEBUG
                                        Console.WriteLine(ee.ToString());
#endif
                                    }
                                }
                            }
                            else { i++; }
                        }
                    }
                    bool req;
                    lock (_AcceptClients)
                        req = (_AcceptClients.Count == 0);
                    if (req) break;
                }
                Thread.Sleep(333);
            }
            this._ServerSocket.Close();
            this._ServerSocket = null;
            this._AcceptClients = null;
        }
        #endregion

        #region SaeaPool Methods

        /// <summary>
        /// 从池中取出
        /// </summary>
        /// <returns></returns>
        protected SocketAsyncEventArgs CreateSocketAsyncEventArgs()
        {
            return _ClientAsyncEventArgsPool.Pop();
        }
        #endregion

        #region RaisedAPM

        /// <summary>
        /// 触发套接字（关闭）事件
        /// </summary>
        /// <param name="asyncEventArgs">触发异步套接字异步对象</param>
        /// <param name="operation">异常操作</param>
        /// <param name="exception">异常</param>
        protected override void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
        {
            base.RaiseSocketFaild(asyncEventArgs, operation, exception);
            RaiseDisconnected(asyncEventArgs);
        }

        #endregion

        #region Accept

        /// <summary>
        /// 开始监听连接
        /// </summary>
        protected void StartAccept()
        {
            if (IsRunning)
            {
                _ConnectionSemaphore.WaitOne();
                var acceptAsyncEventArgs = _ClientAsyncEventArgsPool.Pop();
                bool willRaiseEvent = false;
                try
                {
                    willRaiseEvent = this._ServerSocket.AcceptAsync(acceptAsyncEventArgs);
                }
                catch (Exception ex)
                {
                    SwitchState(ex);
                    return;
                }
                if (!willRaiseEvent)
                {
                    ProcessAccept(acceptAsyncEventArgs);
                }
            }
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        /// <param name="e"><inheritdoc /></param>
        protected override void ProcessAccept(SocketAsyncEventArgs e)
        {
            if (!IsRunning) return;

            Socket clientSocket = e.AcceptSocket;
            if (e.SocketError != SocketError.Success)
            {
                RaiseSocketFaild(e, SocketOperation.Accept, e.SocketError);
                StartAccept();
                return;
            }
            clientSocket.ReceiveBufferSize = _MaxReceiveBufferSize2;
            clientSocket.SendBufferSize = _MaxReceiveBufferSize2;
            var saea = e as SocketAsyncEventArgsServer;
            saea.SendAsyncEventArgs.AcceptSocket = clientSocket;
            if (!_BufferManager.SetBuffer(e)) throw new Exception("全局缓冲区空间不足。");
            RaiseConnected(e);
            bool willRaiseEvent = false;
            try
            {
                willRaiseEvent = clientSocket.ReceiveAsync(e);
            }
            catch (Exception ex)
            {
                RaiseSocketFaild(e, SocketOperation.Receive, ex);
                StartAccept();
                return;
            }
            if (!willRaiseEvent) ProcessReceive(e);
            StartAccept();
        }

        /// <summary>
        /// 已与客户端建立连接。
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseConnected(SocketAsyncEventArgs e)
        {
            var saea = e as SocketAsyncEventArgsServer;
            lock (_AcceptClients)
            {
                _AcceptClients.Add(saea);
            }
            saea.ClientInfo.AcceptClient();
            if (SocketConnected != null) SocketConnected(this, new AsyncSocketServerEventArgs(saea));
        }

        /// <summary>
        /// 已断开客户端连接。
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseDisconnected(SocketAsyncEventArgs e)
        {
            var saea = e as SocketAsyncEventArgsServer;
            saea.ClientInfo.IsShutdown = true;
            if (SocketDisconnected != null) SocketDisconnected(this, new AsyncSocketServerEventArgs(saea));
            lock (_AcceptClients)
            {
                _AcceptClients.Remove(saea);
            }
            _BufferManager.FreeBuffer(e);
            _ClientAsyncEventArgsPool.Push(saea);
            _ConnectionSemaphore.Release();
        }
        #endregion

        #region Send

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.Full）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="intValue">随数据发送的整数值（0-3字节）</param>
        /// <param name="stringValue">字符串</param>
        public void SendTo(Socket remoteSocket, int intValue, string stringValue)
        {
            SendTo(remoteSocket, intValue, stringValue, null);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.Full）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="intValue">随数据发送的整数值（0-3字节）</param>
        /// <param name="stringValue">字符串</param>
        /// <param name="userToken">用户数据</param>
        public void SendTo(Socket remoteSocket, int intValue, string stringValue, object userToken)
        {
            var d2 = DefaultEncoding.GetBytes(stringValue);
            int length = d2.Length;
            var d1 = new byte[length + 4];
            int index = 0;
            BufferConvert.WriteInt32(intValue, d1, ref index);
            Buffer.BlockCopy(d2, 0, d1, index, length);
            SendTo(ReceiveMode.Full, remoteSocket, d1, 0, d1.Length, userToken);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.Full）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="value">字符串</param>
        public void SendTo(Socket remoteSocket, string value)
        {
            this.SendTo(remoteSocket, value, null);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.Full）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="value">字符串</param>
        /// <param name="userToken">户数据</param>
        public void SendTo(Socket remoteSocket, string value, object userToken)
        {
            var d = DefaultEncoding.GetBytes(value);
            SendTo(ReceiveMode.Full, remoteSocket, d, 0, d.Length, userToken);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.Full）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        public void SendTo(Socket remoteSocket, byte[] buffer)
        {
            SendTo(ReceiveMode.Full, remoteSocket, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.Full）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        /// <param name="offset">数据在待发送数据的位置</param>
        /// <param name="count">要发送数据的字节数量</param>
        public void SendTo(Socket remoteSocket, byte[] buffer, int offset, int count)
        {
            SendTo(ReceiveMode.Full, remoteSocket, buffer, offset, count, null);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.Full）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        /// <param name="userToken">户数据</param>
        public void SendTo(Socket remoteSocket, byte[] buffer, object userToken)
        {
            SendTo(ReceiveMode.Full, remoteSocket, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.Full）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        /// <param name="offset">数据在待发送数据的位置</param>
        /// <param name="count">要发送数据的字节数量</param>
        /// <param name="userToken">户数据</param>
        public void SendTo(Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
        {
            SendTo(ReceiveMode.Full, remoteSocket, buffer, offset, count, userToken);
        }
        /// <summary>
        /// 发送数据给指定的客户端，在发送完成后关闭服务器（当前服务器的模式为ReceiveMode.Once）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        public void OnceSendTo(Socket remoteSocket, byte[] buffer)
        {
            SendTo(ReceiveMode.Once, remoteSocket, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 发送数据给指定的客户端，在发送完成后关闭服务器（当前服务器的模式为ReceiveMode.Once）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        /// <param name="userToken">户数据</param>
        public void OnceSendTo(Socket remoteSocket, byte[] buffer, object userToken)
        {
            SendTo(ReceiveMode.Once, remoteSocket, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 发送数据给指定的客户端，在发送完成后关闭服务器（当前服务器的模式为ReceiveMode.Once）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        /// <param name="offset">数据在待发送数据的位置</param>
        /// <param name="count">要发送数据的字节数量</param>
        public void OnceSendTo(Socket remoteSocket, byte[] buffer, int offset, int count)
        {
            SendTo(ReceiveMode.Once, remoteSocket, buffer, offset, count, null);
        }

        /// <summary>
        /// 发送数据给指定的客户端，在发送完成后关闭服务器（当前服务器的模式为ReceiveMode.Once）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        /// <param name="offset">数据在待发送数据的位置</param>
        /// <param name="count">要发送数据的字节数量</param>
        /// <param name="userToken">户数据</param>
        public void OnceSendTo(Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
        {
            SendTo(ReceiveMode.Once, remoteSocket, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.None）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        public void NoneSendTo(Socket remoteSocket, byte[] buffer)
        {
            SendTo(ReceiveMode.None, remoteSocket, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.None）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        /// <param name="userToken">户数据</param>
        public void NoneSendTo(Socket remoteSocket, byte[] buffer, object userToken)
        {
            SendTo(ReceiveMode.None, remoteSocket, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.None）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        /// <param name="offset">数据在待发送数据的位置</param>
        /// <param name="count">要发送数据的字节数量</param>
        public void NoneSendTo(Socket remoteSocket, byte[] buffer, int offset, int count)
        {
            SendTo(ReceiveMode.None, remoteSocket, buffer, offset, count, null);
        }

        /// <summary>
        /// 发送数据给指定的客户端（当前服务器的模式为ReceiveMode.None）
        /// </summary>
        /// <param name="remoteSocket">客户端Socekt</param>
        /// <param name="buffer">待发送数据</param>
        /// <param name="offset">数据在待发送数据的位置</param>
        /// <param name="count">要发送数据的字节数量</param>
        /// <param name="userToken">户数据</param>
        public void NoneSendTo(Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
        {
            SendTo(ReceiveMode.None, remoteSocket, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 发送数据给指定客户端。
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="remoteSocket"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="userToken"></param>
        protected internal void SendTo(ReceiveMode mode, Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
        {
            var e = _ClientAsyncEventArgsPool.Pop();
            e.AcceptSocket = remoteSocket;
            e.InitSendMode();
            SendTo(e, mode, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 发送完成
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sendLength"></param>
        protected override void RaiseSend(SocketAsyncEventArgs e, int sendLength)
        {
            base.RaiseSend(e, sendLength);
        }
        #endregion

    }
}
