/*
 * Runs a TCP listening server on top of SocketAsyncEventArgs. OnOpen binds and listens, then
 * StartAccept and ProcessAccept form a loop. Each accept takes a semaphore slot and a pooled args
 * object, gives the accepted socket a slice of the shared buffer manager, records the client,
 * starts its first receive and posts the next accept. RaiseDisconnected undoes those steps in
 * reverse order, returning the buffer, the args object and the slot, and OnClose drives it for
 * every client before it closes the listener. The SendTo family wraps outgoing data in a pooled
 * args object and hands it to the base class in one of three delivery modes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// SocketAsyncEventArgs服务器。
    /// </summary>
    public class AsyncSocketServer : AsyncSocketBase
    {
        /// <summary>
        /// Limits how many accepted clients can be live at once; a pending accept blocks on it when
        /// all slots are taken.
        /// </summary>
        private readonly Semaphore _ConnectionSemaphore;
        private readonly int _MaxReceiveBufferSize;
        /// <summary>
        /// Receive size plus DefaultMessageSize. It is used for socket send and receive buffer
        /// sizes and as the slot size in the buffer manager.
        /// </summary>
        private readonly int _MaxReceiveBufferSize2;
        private readonly int _MaxConnectionCount;
        private readonly GlobalBufferManager _BufferManager;
        private readonly SocketAsyncEventArgsPool _ClientAsyncEventArgsPool;
        /// <summary>
        /// Live clients, changed from accept and disconnect threads, so every touch of it locks the
        /// list itself. It is replaced in OnOpen and set to null in OnClose.
        /// </summary>
        private List<IRemoteClientEventArgs> _AcceptClients;
        private int _ListenBacklog;
        private Socket _ServerSocket;
        private ReadOnlyCollection<IRemoteClientEventArgs> _ReadOnlyAcceptClients;
        /// <summary>
        /// Shared by every server instance; it only feeds generated names for servers built without
        /// a name.
        /// </summary>
        private static Int32 UnknownNameIndex = 0;

        /// <summary>
        /// 已经连接的客户端数量
        /// </summary>
        public int ConnectedCount
        {
            get
            {
                // The lock is needed because RaiseConnected and RaiseDisconnected add and remove
                // entries from other threads.
                lock (_AcceptClients)
                {
                    return _AcceptClients.Count;
                }
            }
        }

        /// <summary>
        /// 接收缓冲区字节数
        /// </summary>
        public int MaxReceiveBufferSize
        {
            get
            {
                return _MaxReceiveBufferSize;
            }
        }

        /// <summary>
        /// 最大允许连接的客户端数
        /// </summary>
        public int MaxConnectionCount
        {
            get
            {
                return _MaxConnectionCount;
            }
        }

        /// <summary>
        /// 监听等候队列数量。
        /// </summary>
        public int ListenBacklog
        {
            get
            {
                return _ListenBacklog;
            }
        }

        /// <summary>
        /// 已经连接的客户端列表
        /// </summary>
        public ReadOnlyCollection<IRemoteClientEventArgs> AcceptClients
        {
            get
            {
                // The wrapper is built once and then reused. It is a live view over the list, not
                // a snapshot, and reads through it do not take the lock.
                lock (_AcceptClients)
                {
                    if (_ReadOnlyAcceptClients == null)
                        _ReadOnlyAcceptClients = new ReadOnlyCollection<IRemoteClientEventArgs>(_AcceptClients);
                }
                return _ReadOnlyAcceptClients;
            }
        }

        /// <summary>
        /// 客户端连接完成时发生
        /// </summary>
        public event AsyncSocketServerEventHandler SocketConnected;
        /// <summary>
        /// 客户端断开完成时发生
        /// </summary>
        public event AsyncSocketServerEventHandler SocketDisconnected;

        /// <param name="name">名称</param>
        /// <param name="socketInfo">Socket信息</param>
        public AsyncSocketServer(string name, SocketInfo socketInfo)
            : this(name, socketInfo, 102400, 2048, 10240)
        {
        }
        /// <param name="name">名称</param>
        /// <param name="socketInfo">Socket信息</param>
        /// <param name="maxConnectionCount">最大允许连接的客户端数量</param>
        /// <param name="maxReceiveBufferSize">每个接收网络包的最大byte数</param>
        public AsyncSocketServer(string name, SocketInfo socketInfo, int maxConnectionCount, int maxReceiveBufferSize)
            : this(name, socketInfo, maxConnectionCount, maxReceiveBufferSize, maxConnectionCount / 10)
        {
        }
        /// <param name="name">名称</param>
        /// <param name="socketInfo">Socket信息</param>
        /// <param name="maxConnectionCount">最大允许连接的客户端数量</param>
        /// <param name="maxReceiveBufferSize">每个接收网络包的最大byte数</param>
        /// <param name="listenBacklog">监听等候队列数量</param>
        public AsyncSocketServer(string name, SocketInfo socketInfo, int maxConnectionCount, int maxReceiveBufferSize, int listenBacklog)
            : base(string.IsNullOrEmpty(name) ? "AsyncSocketServer" + Interlocked.Increment(ref AsyncSocketServer.UnknownNameIndex) : name, socketInfo)
        {
            // Values below the floors are raised to them. For example, a request for 500
            // connections, 64 bytes and backlog 0 becomes 1024 connections, 128 bytes and backlog
            // 102.
            if (maxConnectionCount < 1024)
                maxConnectionCount = 1024;
            if (maxReceiveBufferSize < 128)
                maxReceiveBufferSize = 128;
            // The backlog from the four-argument constructor is computed before this clamp. A
            // request for 500 connections passes 50, which is kept even though the count becomes
            // 1024.
            if (listenBacklog < 1)
                listenBacklog = maxConnectionCount / 10;

            this._MaxReceiveBufferSize = maxReceiveBufferSize;
            this._MaxReceiveBufferSize2 = maxReceiveBufferSize + DefaultMessageSize;
            this._MaxConnectionCount = maxConnectionCount;
            // The semaphore starts full, one slot per allowed connection. StartAccept takes a slot
            // and RaiseDisconnected gives it back. It is unnamed, so each server has its own count.
            this._ConnectionSemaphore = new Semaphore(maxConnectionCount, maxConnectionCount);
            // There are two slots of _MaxReceiveBufferSize2 bytes per allowed connection.
            // SetBuffer in ProcessAccept fails once no slot is free.
            this._BufferManager = new GlobalBufferManager(this._MaxReceiveBufferSize2 * maxConnectionCount * 2, this._MaxReceiveBufferSize2);
            // Pre-creates maxConnectionCount args objects, for example 1024, all wired to
            // SocketAsyncCompleted so that one handler sees every completion.
            this._ClientAsyncEventArgsPool = new SocketAsyncEventArgsPool(this, maxConnectionCount, new EventHandler<SocketAsyncEventArgs>(SocketAsyncCompleted));

            this._ListenBacklog = listenBacklog;
        }

        /// <summary>
        /// 执行监听
        /// </summary>
        protected override void OnOpen()
        {
            // The socket is created fresh on each open, and its buffer sizes are set before Bind
            // and Listen.
            this._ServerSocket = this.SocketInfo.CreateSocket();
            this._ServerSocket.SendBufferSize = this._MaxReceiveBufferSize2;
            this._ServerSocket.ReceiveBufferSize = this._MaxReceiveBufferSize2;
            this._ServerSocket.Bind(this.SocketInfo.EndPoint);
            this._ServerSocket.Listen(this._ListenBacklog);

            // This is only an initial capacity, e.g. 1024 / 100 = 10; the list grows as clients
            // connect.
            this._AcceptClients = new List<IRemoteClientEventArgs>(this.MaxConnectionCount / 100);

            // Posts the first accept; each completed accept posts the next.
            StartAccept();
        }

        /// <summary>
        /// 停止监听，关闭已经连接的客户端
        /// </summary>
        protected override void OnClose()
        {
            // Polls until the client list is empty, sleeping 333 ms between passes while the
            // server is busy or clients remain.
            bool clientsRemain = true;
            //关闭客户端连接
            while (clientsRemain)
            {
                if (!IsBusy)
                {
                    lock (_AcceptClients)
                    {
                        int index = 0;
                        // index is not advanced after a disconnect because RaiseDisconnected removes
                        // the entry, which shifts the next client into that index.
                        while (index < _AcceptClients.Count)
                        {
                            // A client whose args are busy is skipped and picked up on a later
                            // pass.
                            SocketAsyncEventArgsServer e = _AcceptClients[index] as SocketAsyncEventArgsServer;
                            if (!e.IsBusy)
                            {
                                // The socket is read before RaiseDisconnected, because returning
                                // the args to the pool clears AcceptSocket.
                                var clientSocket = e.AcceptSocket;
                                RaiseDisconnected(e);
                                // Repeats the shutdown attempt until it completes without an
                                // exception; a socket that is already disconnected exits at once.
                                while (true)
                                {
                                    try
                                    {
                                        if (clientSocket.Connected)
                                        {
                                            clientSocket.Shutdown(SocketShutdown.Both);
                                            clientSocket.Close();
                                        }
                                        break;
                                    }
                                    catch (Exception) { }
                                }
                            }
                            else index++;
                        }
                    }

                    lock (_AcceptClients) { clientsRemain = _AcceptClients.Count != 0; }
                }
                if (clientsRemain) Thread.Sleep(333);
            }
            //停止监听端口
            _ServerSocket.Close();
            _ServerSocket = null;
            // After this, members that lock _AcceptClients need the next OnOpen to create a new
            // list.
            _AcceptClients = null;
        }

        protected SocketAsyncEventArgs CreateSocketAsyncEventArgs()
        {
            // When the pool is empty, Pop creates a new object, so this always returns an
            // instance.
            return _ClientAsyncEventArgsPool.Pop();
        }

        protected override void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
        {
            base.RaiseSocketFaild(asyncEventArgs, operation, exception);
            // Any failure reported through this override also tears the client down, which returns
            // its buffer, its args and its semaphore slot.
            RaiseDisconnected(asyncEventArgs);
        }

        
        protected void StartAccept()
        {
            if (this.IsRunning)
            {
                // Blocks the calling thread, which is usually a completion thread coming from
                // ProcessAccept, until a disconnect releases a slot. This pauses the accept loop
                // when the server is full.
                _ConnectionSemaphore.WaitOne();
                SocketAsyncEventArgsServer cli = _ClientAsyncEventArgsPool.Pop();
                bool willRaiseEvent = false;             
                try
                {
                    willRaiseEvent = _ServerSocket.AcceptAsync(cli);
                }
                catch (Exception ex)
                {
                    // The exception goes to SwitchState, and no further accept is posted from
                    // here.
                    this.SwitchState(ex);
                    return;
                }
                // A synchronous completion raises no Completed event, so it is handled here.
                // It is queued to the thread pool, so a run of synchronous accepts does not
                // deepen the stack.
                if (!willRaiseEvent)
                {
                    ThreadPool.QueueUserWorkItem(state => this.ProcessAccept(cli));
                }
            }
        }

        protected override void ProcessAccept(System.Net.Sockets.SocketAsyncEventArgs e)
        {
            // When the server has stopped, no further accept is started, which ends the loop.
            if (!this.IsRunning)
                return;
            Socket s = e.AcceptSocket;
            if (e.SocketError != SocketError.Success)
            {
                // A failed accept is reported, and the loop continues with a fresh accept.
                this.RaiseSocketFaild(e, SocketOperation.Accept, e.SocketError);
                StartAccept();
            }
            else
            {
                // Accepted sockets are given the same buffer sizes as the listener.
                s.ReceiveBufferSize = this._MaxReceiveBufferSize2;
                s.SendBufferSize = this._MaxReceiveBufferSize2;
                var ee = e as SocketAsyncEventArgsServer;
                // The paired send args share the accepted socket, so sends to this client can use
                // it.
                ee.SendAsyncEventArgs.AcceptSocket = s;

                // Gives the receive args its region of the global buffer; without a free region
                // the accept fails with an exception.
                if (!_BufferManager.SetBuffer(e))
                    throw new Exception("全局缓冲区空间不足。");

                // The client is added to the list before its first receive is started, so a
                // receive that completes at once and disconnects finds it there.
                this.RaiseConnected(e);

                bool willRaiseEvent = false;          
                try
                {
                    // The first receive for this client. Later receives are driven by the receive
                    // processing path.
                    willRaiseEvent = s.ReceiveAsync(e);
                }
                catch (Exception ex)
                {
                    // The client is already in the list, so the RaiseSocketFaild override removes
                    // it, frees its buffer, recycles the args and releases the slot.
                    this.RaiseSocketFaild(e, SocketOperation.Receive, ex);
                    StartAccept();
                    return;
                }
                // A synchronous receive completion is processed inline, so the next accept waits
                // until that processing returns.
                if (!willRaiseEvent)
                    ProcessReceive(e);

                StartAccept();
            }
        }

        protected virtual void RaiseConnected(SocketAsyncEventArgs e)
        {
            SocketAsyncEventArgsServer ee = e as SocketAsyncEventArgsServer;
            lock (_AcceptClients)
                _AcceptClients.Add(ee);

            // Marks the client info as accepted; Push in the pool calls RejectClient when the args
            // are recycled.
            ee.ClientInfo.AcceptClient();

            // Handlers run after the client is listed, so ConnectedCount and AcceptClients already
            // include it.
            if (this.SocketConnected != null)
                this.SocketConnected(this, new AsyncSocketServerEventArgs(ee));
        }

        protected virtual void RaiseDisconnected(SocketAsyncEventArgs e)
        {
            SocketAsyncEventArgsServer ee = e as SocketAsyncEventArgsServer;

            // Flagged before the handlers run, so they see the client as shut down while it is
            // still listed.
            ee.ClientInfo.IsShutdown = true;

            if (this.SocketDisconnected != null)
                this.SocketDisconnected(this, new AsyncSocketServerEventArgs(ee));
            // Remove returns false for args that were never added, such as a failed accept, and
            // the other steps still run.
            lock (_AcceptClients)
                _AcceptClients.Remove(ee);

            // The buffer region goes back to the manager before the args are reset and pooled.
            _BufferManager.FreeBuffer(e);

            _ClientAsyncEventArgsPool.Push(ee);
            // Released last, so a new accept can proceed only after the args object is back in the
            // pool.
            _ConnectionSemaphore.Release();
        }

        #region Send
        public void SendTo(Socket remoteSocket, int intValue, string stringValue)
        {
            SendTo(remoteSocket, intValue, stringValue, null);
        }

        public void SendTo(Socket remoteSocket, int intValue, string stringValue, object userToken)
        {
            // The frame is a four-byte integer followed by the encoded string. For a string that
            // encodes to 3 bytes, the buffer is 7 bytes: the integer sits in bytes 0–3 and the
            // string in bytes 4–6.
            var str = DefaultEncoding.GetBytes(stringValue);
            var strCount = str.Length;
            var buffer = new byte[strCount + 4];
            int offset = 0;
            Garberex.BufferConvert.WriteInt32(intValue, buffer, ref offset);
            // The string bytes are copied at the offset that WriteInt32 leaves after writing the
            // integer.
            Buffer.BlockCopy(str, 0, buffer, offset, strCount);
            SendTo(ReceiveMode.Full, remoteSocket, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 发送消息，稳定模式
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="value">字符串</param>
        public void SendTo(Socket remoteSocket, string value)
        {
            SendTo(remoteSocket, value, null);
        }
        public void SendTo(Socket remoteSocket, string value, Object userToken)
        {
            // The string is encoded with DefaultEncoding and sent in Full mode, with no length or
            // integer prefix.
            var buffer = DefaultEncoding.GetBytes(value);
            SendTo(ReceiveMode.Full, remoteSocket, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 发送消息，完整无缺模式
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        public void SendTo(Socket remoteSocket, byte[] buffer)
        {
            // The byte-array SendTo overloads all send in Full mode; they differ only in range and
            // token defaults.
            SendTo(ReceiveMode.Full, remoteSocket, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 发送消息，完整无缺模式
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">字节数</param>
        public void SendTo(Socket remoteSocket, byte[] buffer, int offset, int count)
        {
            SendTo(ReceiveMode.Full, remoteSocket, buffer, offset, count, null);
        }

        /// <summary>
        /// 发送消息，完整无缺模式
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="userToken">用于发送完成时做相关操作</param>
        public void SendTo(Socket remoteSocket, byte[] buffer, object userToken)
        {
            SendTo(ReceiveMode.Full, remoteSocket, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 发送消息，完整无缺模式
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">字节数</param>
        /// <param name="userToken">用于发送完成时做相关操作</param>
        public void SendTo(Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
        {
            SendTo(ReceiveMode.Full, remoteSocket, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 单包发送，验证但不保证不丢包
        /// 缓冲区大小受发送缓冲区尺寸限制
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        public void OnceSendTo(Socket remoteSocket, byte[] buffer)
        {
            // Like the SendTo overloads but in Once mode; per the summary, the data size is
            // bounded by the send buffer size.
            SendTo(ReceiveMode.Once, remoteSocket, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 单包发送，验证但不保证不丢包
        /// 缓冲区大小受发送缓冲区尺寸限制
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="userToken">用于发送完成时做相关操作</param>
        public void OnceSendTo(Socket remoteSocket, byte[] buffer, object userToken)
        {
            SendTo(ReceiveMode.Once, remoteSocket, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 单包发送，验证但不保证不丢包
        /// 缓冲区大小受发送缓冲区尺寸限制
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">字节数</param>
        public void OnceSendTo(Socket remoteSocket, byte[] buffer, int offset, int count)
        {
            SendTo(ReceiveMode.Once, remoteSocket, buffer, offset, count, null);
        }

        /// <summary>
        /// 单包发送，验证但不保证不丢包
        /// 缓冲区大小受发送缓冲区尺寸限制
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">字节数</param>
        /// <param name="userToken">用于发送完成时做相关操作</param>
        public void OnceSendTo(Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
        {
            SendTo(ReceiveMode.Once, remoteSocket, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 以最快的方式发送，无任何验证
        /// 缓冲区大小受发送缓冲区尺寸限制
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        public void NoneSendTo(Socket remoteSocket, byte[] buffer)
        {
            // Same shape as OnceSendTo, but in None mode.
            SendTo(ReceiveMode.None, remoteSocket, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 以最快的方式发送，无任何验证
        /// 缓冲区大小受发送缓冲区尺寸限制
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="userToken">用于发送完成时做相关操作</param>
        public void NoneSendTo(Socket remoteSocket, byte[] buffer, object userToken)
        {
            SendTo(ReceiveMode.None, remoteSocket, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 以最快的方式发送，无任何验证
        /// 缓冲区大小受发送缓冲区尺寸限制
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">字节数</param>
        public void NoneSendTo(Socket remoteSocket, byte[] buffer, int offset, int count)
        {
            SendTo(ReceiveMode.None, remoteSocket, buffer, offset, count, null);
        }

        /// <summary>
        /// 以最快的方式发送，无任何验证
        /// 缓冲区大小受发送缓冲区尺寸限制
        /// </summary>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">字节数</param>
        /// <param name="userToken">用于发送完成时做相关操作</param>
        public void NoneSendTo(Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
        {
            SendTo(ReceiveMode.None, remoteSocket, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="mode">是否可以保证不丢包</param>
        /// <param name="remoteSocket">远程Socket</param>
        /// <param name="buffer">缓冲区</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">字节数</param>
        /// <param name="userToken">用于发送完成时做相关操作</param>
        protected internal void SendTo(ReceiveMode mode, Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
        {
            // Sends draw from the same pool as accepts, so heavy sending can make Pop create extra
            // instances beyond the initial capacity.
            SocketAsyncEventArgsServer e = _ClientAsyncEventArgsPool.Pop();
            e.AcceptSocket = remoteSocket;
            // Prepares the pooled object for sending before the base SendTo overload takes it
            // over.
            e.InitSendMode();
            SendTo(e, mode, buffer, offset, count, userToken);
        }

        protected override void RaiseSend(SocketAsyncEventArgs e, int sendLength)
        {
            // Only forwards to the base class; it is an override point for subclasses.
            base.RaiseSend(e, sendLength);
        }
        #endregion
    }

    public class AsyncSocketServerEventArgs : AsyncSocketEventArgs
    {
        private IRemote _ClientInfo;
        public IRemote ClientInfo
        {
            get
            {
                return _ClientInfo;
            }
        }
        internal AsyncSocketServerEventArgs(SocketAsyncEventArgsServer asyncEventArgs)
            : base(asyncEventArgs)
        {
            // Copies the client info reference out of the server args when the event args are
            // created.
            _ClientInfo = asyncEventArgs.ClientInfo;
        }
    }

    internal sealed class SocketAsyncEventArgsPool
    {
        Stack<SocketAsyncEventArgsServer> pool;
        EventHandler<System.Net.Sockets.SocketAsyncEventArgs> completed;
        private AsyncSocketServer _socketServer;
        public SocketAsyncEventArgsPool(AsyncSocketServer socketServer, int capacity, EventHandler<System.Net.Sockets.SocketAsyncEventArgs> completed)
        {
            // The stack is filled up front with capacity instances; Pop adds more on demand.
            pool = new Stack<SocketAsyncEventArgsServer>(capacity);
            this.completed = completed;
            this._socketServer = socketServer;
            for (var i = 0; i < capacity; i++)
            {
                pool.Push(Create());
            }
        }
        private SocketAsyncEventArgsServer Create()
        {
            var item = new SocketAsyncEventArgsServer(this._socketServer);

            // Each item gets its own ReceiveTranslater bound to the server.
            item.BufferHandler = new ReceiveTranslater(this._socketServer);
            item.Completed += this.completed;
            // Hooks the paired send args to the same handler, so a single callback sees both
            // receive and send completions.
            item.SendAsyncEventArgs.Completed += this.completed;

            return item;
        }

        public int Count
        {
            get
            {
                lock (pool)
                {
                    return pool.Count;
                }
            }
        }

        public SocketAsyncEventArgsServer Pop()
        {
            lock (pool)
            {
                // An empty pool never blocks: it creates a new item instead, so the pool can grow
                // past its initial size.
                if (pool.Count == 0)
                    return Create();
                return pool.Pop();
            }
        }


        public void Push(SocketAsyncEventArgsServer item)
        {
            if (item == null)
            {
                // A null item is rejected before any reset or locking happens.
                throw new ArgumentNullException("item");
            }
            // Clears every per-client field on both the receive args and the paired send args, so
            // the next Pop gets an item with no leftover socket, buffer, token or busy flag.
            item.ClientInfo.RejectClient();
            if (item.RaiseReceiveEventArgs != null)
                item.RaiseReceiveEventArgs.Clear();
            // Detaches the buffer region; RaiseDisconnected has already freed that region in the
            // buffer manager.
            item.SetBuffer(null, 0, 0);
            item.AcceptSocket = null;
            item.UserToken = null;
            item.IsBusy = false;
            item.RaiseReceiveEventArgs.Tag = null;
            item.RaiseSendEventArgs.Tag = null;
            item.SendAsyncEventArgs.AcceptSocket = null;
            item.SendAsyncEventArgs.SetBuffer(null, 0, 0);
            item.SendAsyncEventArgs.UserToken = null;
            item.SendAsyncEventArgs.IsBusy = false;
            item.SendAsyncEventArgs.Set();
            // Only the stack operation is locked; the reset above runs on the caller's thread
            // before the item becomes visible to Pop.
            lock (pool)
            {
                pool.Push(item);
            }
        }
    }
}
