/*
 * Provides the shared send and receive machinery for asynchronous sockets. Completions from
 * SocketAsyncEventArgs arrive at SocketAsyncCompleted and are routed to ProcessReceive or
 * ProcessSend, while derived types supply the socket, the args objects and any accept handling. A
 * receive either hands the raw bytes straight to AsyncReceive (None mode) or passes them to the
 * args' BufferHandler, and is then re-posted on the same args until the object stops or the socket
 * disconnects. A send adds a 5-byte header except in None mode, waits on the args' handle before
 * starting, signals it again when the send ends, and counts sends in flight in SendCount. Receive
 * and send failures are reported through SocketFaild.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using Garberex;
using Garberex.Serialization;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步套接字基础类。
    /// </summary>
    /// <remarks>
    /// AsyncSocketBase 是所有异步 Socket 类的基础。
    /// </remarks>
    public abstract class AsyncSocketBase : CommunicationBase
    {

        /// <summary>
        /// 获取默认的序列化和反序列化器。
        /// </summary>
        public static FastBinarySerializer DefaultFormatter = new FastBinarySerializer();

        /// <summary>
        /// 用于发送数据到远程客户端的消息报头长度。
        /// </summary>
        internal const int DefaultMessageSize = 5;
        /// <summary>
        /// 获取 Socket 连接远程终结点关闭时的错误信息。
        /// </summary>
        public static readonly SocketCloseException RemoteSocketCloseException = new SocketCloseException();
        /// <summary>
        /// 接收数据时默认以 byte[] 的方式处理。
        /// </summary>
        public bool EnabledNoneMode
        {
            get { return _EnabledNoneMode; }
            set { _EnabledNoneMode = value; }
        }

        private readonly SocketInfo _SocketInfo;
        /// <summary>
        /// 获取套接字相关信息。
        /// </summary>
        public SocketInfo SocketInfo { get { return _SocketInfo; } }
        private readonly string _Name;
        /// <summary>
        /// 对象名称。
        /// </summary>
        public string Name { get { return _Name; } }

        /// <summary>
        /// Number of sends started by SendTo and not yet finished. Each send increments it once and
        /// decrements it once, either in ProcessSend or at the end of SendTo, so IsBusy and
        /// CurrentSendCount read zero when nothing is pending.
        /// </summary>
        private long SendCount = 0;
        /// <summary>
        /// 获取当前是否已忙。
        /// </summary>
        public virtual bool IsBusy { get { return Interlocked.CompareExchange(ref this.SendCount, 0, 0) != 0; } }
        /// <summary>
        /// 获取当前正在排队的发送次数。
        /// </summary>
        /// <value>
        /// 一个介于 0 到当前客户端可用的发送池的最大发送数量。
        /// </value>
        public long CurrentSendCount { get { return Interlocked.CompareExchange(ref this.SendCount, 0, 0); } }

        private Encoding _DefaultEncoding = Encoding.UTF8;
        /// <summary>
        /// 字符串编码方式。
        /// </summary>
        public Encoding DefaultEncoding
        {
            get { return _DefaultEncoding; }
            set
            {
                // A null assignment falls back to UTF-8, so string sends and GetString never use a
                // null encoding.
                if (value == null) value = Encoding.UTF8;
                _DefaultEncoding = value;
            }
        }

        private bool _EnabledNoneMode = false;

        /// <summary>
        /// 初始化 AsyncSocketBase 类的新实例。
        /// </summary>
        /// <param name="name">对象名称。</param>
        /// <param name="socketInfo">一个能用于创建新的 Socket 对象的相关信息。</param>
        public AsyncSocketBase(string name, SocketInfo socketInfo)
        {
            // A null name is accepted, but SocketInfo is required because derived types create
            // their socket from it.
            if (socketInfo == null) throw new ArgumentNullException("socketInfo");

            this._Name = name;
            this._SocketInfo = socketInfo;
        }

        /// <summary>
        /// 启动错误事件。
        /// </summary>
        public event AsyncSocketExceptionEventHandler SocketFaild;

        /// <summary>
        /// 发送数据后的事件。
        /// </summary>
        public event AsyncSocketSendEventHandler AsyncSend;

        /// <summary>
        /// 接收数据后的事件。
        /// </summary>
        public event AsyncSocketReceiveEventHandler AsyncReceive;

        /// <summary>
        /// 触发开始发送数据的事件。
        /// </summary>
        /// <param name="asyncEventArgs"> Socket 异步状态实体。</param>
        /// <param name="operation">操作的类型。</param>
        /// <param name="errorCode">Socket 相关的错误码。</param>
        protected void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, SocketError errorCode)
        {
            // Wraps the SocketError code in a SocketException so SocketFaild handlers always
            // receive an Exception, whatever the source of the failure.
            RaiseSocketFaild(asyncEventArgs, operation, new SocketException((int)errorCode));
        }
        /// <summary>
        /// 触发开始发送数据的事件。
        /// </summary>
        /// <param name="asyncEventArgs"> Socket 异步状态实体。</param>
        /// <param name="operation">操作的类型。</param>
        /// <param name="exception">异常类型。</param>
        protected virtual void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
        {
            // This overload is virtual so a derived type can act after subscribers are notified;
            // the client closes itself here.
            if (SocketFaild != null) SocketFaild(this, new AsyncSocketExceptionEventArgs(asyncEventArgs, operation, exception));
        }

        /// <summary>
        /// 异步接收或发送操作完成后触发的回调函数。
        /// </summary>
        /// <param name="sender">触发此事件的源。</param>
        /// <param name="e">与发送完成的异步套接字操作关联的 System.Net.Sockets.SocketAsyncEventArgs 对象。</param>
        protected virtual void SocketAsyncCompleted(object sender, SocketAsyncEventArgs e)
        {

            // The same handler is attached to both the receive and the send args, so every
            // Completed event comes through here. Any other operation, such as Connect, throws.
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Accept:
                    ProcessAccept(e);
                    break;
                case SocketAsyncOperation.Receive:
                    ProcessReceive(e);
                    break;
                case SocketAsyncOperation.Send:
                    ProcessSend(e);
                    break;
                default:
                    //不知道在哪执行的操作，引发这个异常
                    throw new ArgumentException("The last operation completed on the socket was not a receive or send");
            }

        }

        /// <summary>
        /// 处理远程客户端连接。
        /// </summary>
        /// <param name="e">与 Receive, ReceiveFrom, 或 ReceiveFromAsync 操作关联的 Socket 异步状态。</param>
        protected virtual void ProcessAccept(SocketAsyncEventArgs e)
        {
        }
        /// <summary>
        /// 处理接收过程。
        /// </summary>
        /// <param name="e">与 Receive, ReceiveFrom, 或 ReceiveFromAsync 操作关联的 Socket 异步状态。</param>
        protected virtual void ProcessReceive(SocketAsyncEventArgs e)
        {
            // After a stop, a completed receive is dropped without being re-posted, which ends the
            // receive loop for this args.
            if (!IsRunning) return; //已经结束

            // The args must be a SocketAsyncEventArgsClient. Its IsBusy flag marks a receive being
            // processed and is cleared again on each branch below.
            var e2 = e as SocketAsyncEventArgsClient;
            e2.IsBusy = true;
            var socket = e2.AcceptSocket;
            var bytes = e.BytesTransferred;

            //检查错误信息
            if (e.SocketError != SocketError.Success)
            {
                e2.IsBusy = false;
                //某个传输已失败。
                RaiseSocketFaild(e, SocketOperation.Receive, e.SocketError);
            }
            else if (bytes == 0)
            {
                // A successful receive of zero bytes means the peer closed its side, so it is
                // reported as RemoteSocketCloseException.
                e2.IsBusy = false;
                RaiseSocketFaild(e, SocketOperation.Receive, RemoteSocketCloseException);
                return;
            }
            else
            {
                // In None mode the chunk goes straight to AsyncReceive with no header parsing.
                // Otherwise it goes to the args' BufferHandler, and a false result from the
                // handler ends the loop with an AccessDenied fault.
                if (_EnabledNoneMode)
                {
                    RaiseNoneReceive(e, e.Buffer, e.Offset, bytes);
                }
                else
                {
                    var buffer = e2.BufferHandler;
                    if (!buffer.ProcessReceiveBuffer(e, e.Buffer, e.Offset, bytes))
                    {
                        e2.IsBusy = false;
                        RaiseSocketFaild(e, SocketOperation.Receive, SocketError.AccessDenied);
                        return;
                    }
                }

                // The receive is re-posted on the same args and buffer only while the object is
                // running, the socket is connected and the args is still connected. Otherwise the
                // loop ends and is reported as a remote close.
                if (IsRunning && socket.Connected && e2.IsConnected)
                {
                    bool willRaiseEvent = false;
                    try
                    {
                        // ReceiveAsync returns false when it completed synchronously; in that case
                        // Completed is not raised and the result must be handled here.
                        willRaiseEvent = socket.ReceiveAsync(e);
                    }
                    catch (Exception ex)
                    {
                        e2.IsBusy = false;
                        RaiseSocketFaild(e, SocketOperation.Receive, ex);
                        return;
                    }
                    // IsBusy is cleared before the queued call, because ProcessReceive sets it
                    // again on entry. Queuing keeps a run of synchronous receives off the stack.
                    e2.IsBusy = false;
                    if (!willRaiseEvent) ThreadPool.QueueUserWorkItem(state => ProcessReceive(e));
                }
                else
                {
                    e2.IsBusy = false;
                    RaiseSocketFaild(e, SocketOperation.Receive, RemoteSocketCloseException);
                }
            }
        }

        /// <summary>
        /// 引发接收到通讯完整数据的事件。
        /// </summary>
        internal protected virtual void RaiseFullReceive(SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
        {
            if (AsyncReceive != null)
            {
                RaiseReceive(ReceiveMode.Full, from, buffer, offset, count);
            }
        }

        /// <summary>
        /// When this object itself implements IRemote, it is its own remote. Otherwise the remote
        /// is the args' ClientInfo, which requires the args to implement IRemoteClientEventArgs.
        /// </summary>
        private IRemote FindRemote(SocketAsyncEventArgsClient eClient)
        {
            var remote = this as IRemote;
            if (remote == null)
            {
                remote = (eClient as IRemoteClientEventArgs).ClientInfo;
            }

            return remote;
        }
        /// <summary>
        /// Refills the single receive-event object owned by the args instead of allocating one per
        /// receive. A handler that keeps the event object or its buffer after the call may
        /// therefore see them overwritten by the next receive on the same args.
        /// </summary>
        private void RaiseReceive(ReceiveMode mode, SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
        {
            var eClient = from as SocketAsyncEventArgsClient;
            var e = eClient.RaiseReceiveEventArgs;
            e._SocketBase = this;
            // The short SetBuffer overload sets both total and read length to count, so the event
            // reports the chunk as complete and as first-time.
            e.SetBuffer(mode, buffer, offset, count, FindRemote(eClient));

            // AsyncReceive is known to be non-null here because both callers check it before
            // calling.
            AsyncReceive(this, e);
        }

        /// <summary>
        /// 引发接收到原始类型数据的事件。
        /// </summary>
        internal protected virtual void RaiseNoneReceive(SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
        {
            if (AsyncReceive != null)
            {
                RaiseReceive(ReceiveMode.None, from, buffer, offset, count);
            }
        }

        /// <summary>
        /// 引发接收到通讯单个数据的事件。
        /// <para>表示数据将分几次接收。</para>
        /// </summary>
        /// <param name="from"></param>
        /// <param name="totalLength">总共需要接收的数据量。</param>
        /// <param name="readLength">当前已接收的数据量。</param>
        /// <param name="buffer">已经接收的数据。</param>
        /// <param name="offset">有效数据起始位置。</param>
        /// <param name="count">该批次有效数据量。</param>
        internal protected virtual void RaiseOnceReceive(SocketAsyncEventArgs from, int totalLength, int readLength, byte[] buffer, int offset, int count)
        {
            if (AsyncReceive != null)
            {
                var eClient = from as SocketAsyncEventArgsClient;
                var e = eClient.RaiseReceiveEventArgs;
                e._SocketBase = this;
                // Unlike the other receive paths, this one passes totalLength and readLength
                // through. For example, if it is called for a 1000-byte message with readLength
                // 1000 and count 400, the event shows IsCompleted true and IsFirstTime false.
                e.SetBuffer(ReceiveMode.Once, totalLength, readLength, buffer, offset, count, FindRemote(eClient));
                AsyncReceive(this, e);
            }
        }
        /// <summary>
        /// 处理发送过程。
        /// </summary>
        /// <param name="e">与发送操作关联的 Socket 异步状态。</param>
        protected virtual void ProcessSend(SocketAsyncEventArgs e)
        {
            // The counter is decremented first so it drops on every completion path, including the
            // early exits below.
            Interlocked.Decrement(ref this.SendCount);
            var e2 = e as SocketAsyncEventArgsClient;
            // The args is still released after a stop, so a later SendTo can get past its wait and
            // reach its not-running check.
            if (!IsRunning) { ReleaseSend(e2); return; } //已经结束

            var socket = e2.AcceptSocket;
            var bytes = e.BytesTransferred;

            // Zero bytes transferred is checked before SocketError. A send that failed without
            // moving any bytes is therefore reported as ConnectionRefused rather than with its own
            // socket error.
            if (bytes == 0)
            {
                ReleaseSend(e2);
                RaiseSocketFaild(e, SocketOperation.Send, SocketError.ConnectionRefused);
                return;
            }

            if (e.SocketError != SocketError.Success)
            {
                //远程连接强制关闭一个连接。
                ReleaseSend(e2);
                RaiseSocketFaild(e, SocketOperation.Send, e.SocketError);
                return;
            }
            //减去发送前添加的数据模式和大小
            bytes -= e2.SendHeadLength;
            // The reported length excludes the 5-byte header, which None mode does not send. A
            // 100-byte payload goes out as a 105-byte frame and is reported as 100.
            RaiseSend(e, bytes);
        }

        /// <summary>
        /// 引发数据已经发送成功的事件。
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sendLength"></param>
        protected virtual void RaiseSend(SocketAsyncEventArgs e, int sendLength)
        {
            // SendTo also calls this, with length 0, for empty sends. Afterwards the args' buffer
            // is detached and its handle is signalled, which lets a SendTo waiting on the same
            // args continue; overrides must call the base for that to happen.
            var eClient = e as SocketAsyncEventArgsClient;

            if (AsyncSend != null)
            {
                var args = eClient.RaiseSendEventArgs;
                args.AsyncEventArgs = eClient;
                args.SendLength = sendLength;
                eClient.IsBusy = false;
                AsyncSend(this, args);
            }
            eClient.SetBuffer(null, 0, 0); //释放缓冲区
            eClient.Set();
        }

        /// <summary>
        /// Frees the args of a send that ends without RaiseSend, so the next SendTo on them does not
        /// wait forever.
        /// </summary>
        private static void ReleaseSend(SocketAsyncEventArgsClient eClient)
        {
            eClient.IsBusy = false;
            eClient.Set();
        }

        /// <summary>
        /// 发送数据到远程客户端。
        /// </summary>
        /// <param name="e">与远程客户端 Socket 连接的 Socket 异步状态。</param>
        /// <param name="mode">表示当前为何种数据模式。</param>
        /// <param name="buffer">要发送的数据的缓冲区。</param>
        /// <param name="bufferOffset">要发送的数据的缓冲区中的偏移量。</param>
        /// <param name="bufferCount">要发送的字节数。</param>
        /// <param name="userToken">用户标签。</param>
        protected internal virtual void SendTo(SocketAsyncEventArgs e, ReceiveMode mode, byte[] buffer, int bufferOffset, int bufferCount, object userToken)
        {
            // Argument problems found here are thrown to the caller. Problems found later are
            // reported through SocketFaild.
            if (e == null) throw new ArgumentNullException("e");
            var e2 = e as SocketAsyncEventArgsClient;
            if (e2 == null) throw new ArgumentException("发送的目标必须是一个 Garberex.DataComm.Net.Async.SocketAsyncEventArgsExts 类型。", "e");

            var remoteSocket = e2.AcceptSocket;
            if (remoteSocket == null) throw new ArgumentNullException("remoteSocket");

            // Waits on the args' handle, which RaiseSend and ReleaseSend signal at the end of each
            // send. The buffer and SendHeadLength set below belong to the args, so a send that
            // gets past this wait reuses them.
            e2.WaitOne();
            Interlocked.Increment(ref this.SendCount);
            e2.IsBusy = true;

            //带上用户标签
            if (userToken != null) e.UserToken = userToken;

            if(!remoteSocket.Connected || !IsRunning)
            {
                // No completion will arrive for a disconnected socket or a stopped object, so the
                // args is released here and the failure is reported as a remote close.
                ReleaseSend(e2);
                RaiseSocketFaild(e, SocketOperation.Send, RemoteSocketCloseException);
            }
            else if (buffer == null || bufferCount == 0)
            {
                // An empty payload sends nothing but still raises AsyncSend with length 0, which
                // also signals the args.
                RaiseSend(e, 0);
            }
            else
            {
                //进行发送
                int len2;
                byte[] buff2;
                int offset;
                // None mode sends the bytes unchanged. With a zero offset, the caller's own array
                // is handed to the socket without a copy, and only its first bufferCount bytes are
                // sent.
                if (mode == ReceiveMode.None)
                {
                    len2 = bufferCount;
                    if (bufferOffset == 0)
                    {
                        buff2 = buffer;
                    }
                    else
                    {
                        buff2 = new byte[len2];
                        Buffer.BlockCopy(buffer, bufferOffset, buff2, 0, len2);
                    }
                }
                else
                {
                    // Other modes add a header: one mode byte, then the payload length written by
                    // BufferConvert.WriteInt32. For 100 payload bytes, buff2 is 105 bytes long,
                    // with the header in bytes 0 to 4 and the data from byte 5.
                    len2 = bufferCount + DefaultMessageSize;
                    buff2 = new byte[len2];

                    offset = 0;
                    buff2[offset++] = (byte)mode;
                    BufferConvert.WriteInt32(bufferCount, buff2, ref offset);
                    Buffer.BlockCopy(buffer, bufferOffset, buff2, offset, bufferCount); //将实际数据添加到实际
                }
                e.SetBuffer(buff2, 0, len2);
                // Stores the header size for ProcessSend to subtract from the reported length: 5
                // in the framed modes and 0 in None mode, where len2 equals bufferCount.
                e2.SendHeadLength = len2 - bufferCount;
                bool willRaiseEvent = false;
                try
                {
                    willRaiseEvent = remoteSocket.SendAsync(e);
                }
                catch (Exception ex)
                {
                    // A SendAsync call that throws never completes, so the args is released and
                    // the send count is undone here before returning.
                    ReleaseSend(e2);
                    RaiseSocketFaild(e, SocketOperation.Send, ex);
                    Interlocked.Decrement(ref this.SendCount);
                    return;
                }
                // A synchronous completion does not raise Completed, so ProcessSend runs inline.
                // ProcessSend does the decrement itself, which is why the return skips the one
                // below.
                if (willRaiseEvent == false)
                {
                    ProcessSend(e);
                }
                return;
            }

            // Only the disconnected and empty-payload paths reach this line. They started no
            // socket send and never pass through ProcessSend.
            Interlocked.Decrement(ref this.SendCount);
        }
    }
}
