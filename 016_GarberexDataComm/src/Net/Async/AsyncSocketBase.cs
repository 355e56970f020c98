/*
 * Base class for socket endpoints built on SocketAsyncEventArgs: it dispatches completed
 * operations, turns received bytes into AsyncReceive events and frames outgoing data. Every args
 * object passed in is treated as a SocketAsyncEventArgsClient, which supplies the socket, a busy
 * flag, reusable event-args objects, a ReceiveTranslater and the WaitOne/Set pair that brackets
 * each send. A receive either goes straight to handlers in None mode or goes through the
 * translater, and it is then posted again on the same args. SendTo adds a 5-byte header unless the
 * mode is None and counts outstanding sends in SendCount. ProcessSend lowers that count and raises
 * AsyncSend. Failures are reported through SocketFaild rather than thrown.
 */
using System;
using System.Net.Sockets;
using Garberex.Serialization;
using System.Text;
using System.Threading;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 表示异步 Socket 类。
    /// </summary>
    public abstract class AsyncSocketBase : CommunicationBase
    {
        /// <summary>
        /// 表示默认消息长度。
        /// </summary>
        internal const int DefaultMessageSize = sizeof(int) + 1;

        /// <summary>
        /// 远程 Socket 被关闭是抛出的异常。
        /// </summary>
        public static readonly Exception RemoteSocketCloseException = new SocketCloseException();

        /// <summary>
        /// 远程 Socket 被关闭是抛出的 Socket 异常。
        /// </summary>
        internal class SocketCloseException : SocketException
        {
            /// <summary>
            /// The shared RemoteSocketCloseException instance carries the ConnectionAborted code
            /// and is reported whenever the peer closes or the socket is found disconnected.
            /// </summary>
            public SocketCloseException()
                : base((int)SocketError.ConnectionAborted)
            {
            }
        }

        /// <summary>
        /// 默认的本对象中使用的二进制序列化实现。
        /// </summary>
        public static BinaryData DefaultFormatter = new BinaryData();

        #region Fields

        /// <summary>
        /// Set once in the constructor and never null.
        /// </summary>
        private readonly SocketInfo _SocketInfo;
        private readonly string _Name;
        /// <summary>
        /// Counts sends started by SendTo that have not finished. Every path out of SendTo lowers
        /// it exactly once, either directly or through ProcessSend.
        /// </summary>
        private long SendCount = 0L;

        #endregion

        #region Events

        private AsyncSocketExceptionEventHandler SocketFaildEvent;

        /// <summary>
        /// 异步 Socket 执行失败时引发的事件。
        /// </summary>
        public event AsyncSocketExceptionEventHandler SocketFaild
        {
            // Lock-free add: it combines the value with a snapshot and publishes the result only
            // if the field still holds that snapshot. Otherwise it retries with the newer value.
            add
            {
                AsyncSocketExceptionEventHandler received = SocketFaildEvent;
                AsyncSocketExceptionEventHandler recent;
                do
                {
                    recent = received;
                    AsyncSocketExceptionEventHandler newReceive = (AsyncSocketExceptionEventHandler)Delegate.Combine(recent, value);
                    // If another thread changed the field in between, CompareExchange returns that
                    // newer delegate, which differs from recent, so the loop combines again and no
                    // handler is lost.
                    received = Interlocked.CompareExchange(ref SocketFaildEvent, newReceive, recent);
                } while (received != recent);
            }
            remove
            {
                AsyncSocketExceptionEventHandler received = SocketFaildEvent;
                AsyncSocketExceptionEventHandler recent;
                do
                {
                    recent = received;
                    // If value is not in the list, Delegate.Remove returns the list unchanged and
                    // the exchange succeeds without effect.
                    AsyncSocketExceptionEventHandler newReceive = (AsyncSocketExceptionEventHandler)Delegate.Remove(recent, value);
                    received = Interlocked.CompareExchange(ref SocketFaildEvent, newReceive, recent);
                } while (received != recent);
            }
        }

        private AsyncSocketSendEventHandler AsyncSendEvent;
        /// <summary>
        /// 异步 Socket 发送完成时引发的事件。
        /// </summary>
        public event AsyncSocketSendEventHandler AsyncSend
        {
            // This uses the same compare-and-swap loop as SocketFaild.
            add
            {
                AsyncSocketSendEventHandler received = AsyncSendEvent;
                AsyncSocketSendEventHandler recent;
                do
                {
                    recent = received;
                    AsyncSocketSendEventHandler newReceive = (AsyncSocketSendEventHandler)Delegate.Combine(recent, value);
                    received = Interlocked.CompareExchange(ref AsyncSendEvent, newReceive, recent);
                } while (received != recent);
            }
            remove
            {
                AsyncSocketSendEventHandler received = AsyncSendEvent;
                AsyncSocketSendEventHandler recent;
                do
                {
                    recent = received;
                    AsyncSocketSendEventHandler newReceive = (AsyncSocketSendEventHandler)Delegate.Remove(recent, value);
                    received = Interlocked.CompareExchange(ref AsyncSendEvent, newReceive, recent);
                } while (received != recent);
            }
        }

        private AsyncSocketReceiveEventHandler AsyncReceiveEvent;

        /// <summary>
        /// 异步 Socket 接收到信息后引发的事件。
        /// </summary>
        public event AsyncSocketReceiveEventHandler AsyncReceive
        {
            // This uses the same compare-and-swap loop as SocketFaild.
            add
            {
                AsyncSocketReceiveEventHandler received = AsyncReceiveEvent;
                AsyncSocketReceiveEventHandler recent;
                do
                {
                    recent = received;
                    AsyncSocketReceiveEventHandler newReceive = (AsyncSocketReceiveEventHandler)Delegate.Combine(recent, value);
                    received = Interlocked.CompareExchange(ref AsyncReceiveEvent, newReceive, recent);
                } while (received != recent);
            }
            remove
            {
                AsyncSocketReceiveEventHandler received = AsyncReceiveEvent;
                AsyncSocketReceiveEventHandler recent;
                do
                {
                    recent = received;
                    AsyncSocketReceiveEventHandler newReceive = (AsyncSocketReceiveEventHandler)Delegate.Remove(recent, value);
                    received = Interlocked.CompareExchange(ref AsyncReceiveEvent, newReceive, recent);
                } while (received != recent);
            }
        }

        #endregion

        /// <summary>
        /// 打开/禁用接收模式。
        /// </summary>
        public bool EnabledNoneMode
        {
            // When true, ProcessReceive hands raw received bytes to AsyncReceive and skips the
            // translater.
            get { return _EnabledNoneMode; }
            set { _EnabledNoneMode = value; }
        }
        /// <summary>
        /// 获取 Socket 相关信息。
        /// </summary>
        public SocketInfo SocketInfo
        {
            get { return _SocketInfo; }
        }
        /// <summary>
        /// 获取当前传输对象的名称。
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }
        /// <summary>
        /// 获取一个值，该值指示当前传输对象是否有正在执行的传输操作。
        /// </summary>
        public virtual bool IsBusy
        {
            // CompareExchange with 0 and 0 acts as an atomic read, because it can only write 0
            // over a value that is already 0.
            get { return Interlocked.CompareExchange(ref SendCount, 0, 0) != 0; }
        }

        public long CurrentSendCount
        {
            // Returns the number of outstanding sends, read atomically the same way as IsBusy.
            get { return Interlocked.CompareExchange(ref SendCount, 0, 0); }
        }

        private Encoding _DefaultEncoding = Encoding.UTF8;
        /// <summary>
        /// 默认情况下的编码。
        /// </summary>
        public Encoding DefaultEncoding
        {
            get { return _DefaultEncoding; }
            set
            {
                // A null value falls back to UTF-8, so the property never returns null.
                if (value == null) value = Encoding.UTF8;
                _DefaultEncoding = value;
            }
        }

        bool _EnabledNoneMode = false;

        /// <summary>
        /// 初始化一个异步 Socket 类。
        /// </summary>
        /// <param name="name">该类型的名称。</param>
        /// <param name="socketInfo">Socket 信息。</param>
        public AsyncSocketBase(string name, SocketInfo socketInfo)
        {
            // name may be null; only socketInfo is required.
            if (socketInfo == null) throw new ArgumentNullException("socketInfo");

            _Name = name;
            _SocketInfo = socketInfo;
        }

        #region Events Raiser

        /// <summary>
        /// 引发 SocketFaild 事件。
        /// </summary>
        protected void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, SocketError errorCode)
        {
            // Wraps the raw error code in a SocketException so that handlers always receive an
            // Exception.
            RaiseSocketFaild(asyncEventArgs, operation, new SocketException((int)errorCode));
        }

        /// <summary>
        /// 引发 SocketFaild 事件。
        /// </summary>
        protected virtual void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
        {
            if (SocketFaildEvent != null) SocketFaildEvent(this, new AsyncSocketExceptionEventArgs(asyncEventArgs, operation, exception));
        }

        #endregion

        #region Async Events

        /// <summary>
        /// Used when an accept, receive or send operation completes.
        /// </summary>
        protected virtual void SocketAsyncCompleted(object sender, SocketAsyncEventArgs e)
        {
            // Any operation other than Accept, Receive or Send throws from inside the completion
            // callback.
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Accept:
                    // ProcessAccept does nothing here, so accepting is left to subclasses.
                    ProcessAccept(e);
                    break;
                case SocketAsyncOperation.Receive:
                    ProcessReceive(e);
                    break;
                case SocketAsyncOperation.Send:
                    ProcessSend(e);
                    break;
                default:
                    throw new ArgumentException("The last operation completed on the socket was not a receive or send");
            }
        }

        /// <summary>
        /// 处理接收到连接后发生的事情。
        /// </summary>
        protected virtual void ProcessAccept(SocketAsyncEventArgs e)
        {
        }
        /// <summary>
        /// 处理接收完成后发生的事情。
        /// </summary>
        protected virtual void ProcessReceive(SocketAsyncEventArgs e)
        {
            // Once stopped, a completed receive is dropped without events and without being posted
            // again.
            if (!IsRunning) return;

            // The args must be a SocketAsyncEventArgsClient, because the lines below use it
            // without a null check.
            SocketAsyncEventArgsClient arg = e as SocketAsyncEventArgsClient;

            // The busy flag is cleared on every exit path below, including after the receive is
            // posted again.
            arg.IsBusy = true;
            Socket remoteSocket = arg.AcceptSocket;
            int receiveLength = e.BytesTransferred;

            #region 判断是否是错误的传输

            // 当对方正常断开连接后：
            if (receiveLength == 0)
            {
                // This test comes before the SocketError test, so a receive that failed and moved
                // 0 bytes is reported as a remote close, not with its own error code.
                arg.IsBusy = false;
                RaiseSocketFaild(e, SocketOperation.Receive, RemoteSocketCloseException);
                return;
            }

            // 操作出现错误
            if (e.SocketError != SocketError.Success)
            {
                arg.IsBusy = false;
                RaiseSocketFaild(e, SocketOperation.Receive, e.SocketError);
                return;
            }

            #endregion

            #region 接收信息

            if (_EnabledNoneMode)
            {
                // In None mode the bytes passed on lie in e.Buffer itself, which the later
                // ReceiveAsync refills. Handlers must use them before they return.
                RaiseNoneReceive(e, e.Buffer, e.Offset, receiveLength);
            }
            else
            {
                // Each client args carries its own translater.
                ReceiveTranslater controller = arg.BufferHandler;

                // 进入循环读取
                if (!controller.ProcessReceiveBuffer(e, e.Buffer, e.Offset, receiveLength))
                {
                    arg.IsBusy = false;
                    // A false result from the translater is reported as AccessDenied, and the
                    // receive is not posted again.
                    RaiseSocketFaild(e, SocketOperation.Receive, SocketError.AccessDenied);
                    return;
                }
            }

            #endregion

            #region 继续读取

            // The receive is posted again only while running and while both the socket and the
            // args report a connection. Otherwise the peer is treated as closed.
            if (IsRunning && remoteSocket.Connected && arg.IsConnected)
            {
                bool willRaiseEvent = false;
                try
                {
                    // The same args and buffer are reused for the next receive.
                    willRaiseEvent = remoteSocket.ReceiveAsync(e);
                }
                catch (Exception ex)
                {
                    arg.IsBusy = false;
                    RaiseSocketFaild(e, SocketOperation.Receive, ex);
                    return;
                }

                arg.IsBusy = false;
                if (!willRaiseEvent)
                {
                    // A false return from ReceiveAsync means it completed at once and no Completed
                    // event fires, so the data is handled on a pool thread to keep the stack flat.
                    ThreadPool.QueueUserWorkItem(state => ProcessReceive(e));
                }
            }
            else
            {
                arg.IsBusy = false;
                // No further receive is posted on this connection.
                RaiseSocketFaild(e, SocketOperation.Receive, RemoteSocketCloseException);
            }

            #endregion
        }
        /// <summary>
        /// 引发一个完全的接收信息的事件。
        /// </summary>
        /// <param name="from">引发该事件的 SocketAsyncEventArgs 类型的实例。</param>
        /// <param name="buffer">接收到的字节数组。</param>
        /// <param name="offset">偏移量。</param>
        /// <param name="count">数量。</param>
        protected internal virtual void RaiseFullReceive(SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
        {
            // Nothing is built when no handler is attached.
            if (AsyncReceiveEvent != null)
            {
                RaiseReceive(ReceiveMode.Full, from, buffer, offset, count);
            }
        }
        void RaiseReceive(ReceiveMode mode, SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
        {
            SocketAsyncEventArgsClient e = from as SocketAsyncEventArgsClient;
            // This event-args object is reused, and the next receive on the same args fills it
            // again.
            AsyncSocketReceiveEventArgs eventArgs = e.RaiseReceiveEventArgs;

            eventArgs._SocketBase = this;
            eventArgs.SetBuffer(mode, buffer, offset, count);

            AsyncReceiveEvent(this, eventArgs);
        }
        /// <summary>
        /// 引发一个直接的接收信息的事件。
        /// </summary>
        /// <param name="from">引发该事件的 SocketAsyncEventArgs 类型的实例。</param>
        /// <param name="buffer">接收到的字节数组。</param>
        /// <param name="offset">偏移量。</param>
        /// <param name="count">数量。</param>
        protected internal virtual void RaiseNoneReceive(SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
        {
            if (AsyncReceiveEvent != null)
            {
                RaiseReceive(ReceiveMode.None, from, buffer, offset, count);
            }
        }
        /// <summary>
        /// 引发一个数据包的传输的事件。
        /// </summary>
        /// <param name="from">引发该事件的 SocketAsyncEventArgs 类型的实例。</param>
        /// <param name="totalLength">整个流的总大小。</param>
        /// <param name="readLength">当前数据包的实际大小。</param>
        /// <param name="buffer">接收到的字节数组。</param>
        /// <param name="offset">偏移量。</param>
        /// <param name="count">数量。</param>
        protected internal virtual void RaiseOnceReceive(SocketAsyncEventArgs from, int totalLength, int readLength, byte[] buffer, int offset, int count)
        {
            if (AsyncReceiveEvent != null)
            {
                SocketAsyncEventArgsClient e = from as SocketAsyncEventArgsClient;
                AsyncSocketReceiveEventArgs eventArgs = e.RaiseReceiveEventArgs;

                // Besides the buffer slice, it records the stream's total length and the current
                // packet's length.
                eventArgs.SetBuffer(ReceiveMode.Once, totalLength, readLength, buffer, offset, count);

                AsyncReceiveEvent(this, eventArgs);
            }
        }

        /// <summary>
        /// 处理发送完成后发生的事情。
        /// </summary>
        protected virtual void ProcessSend(SocketAsyncEventArgs e)
        {
            // The count drops before the IsRunning check, so it stays balanced even after the
            // endpoint stops.
            Interlocked.Decrement(ref SendCount);
            if (!IsRunning) return;
            SocketAsyncEventArgsClient arg = e as SocketAsyncEventArgsClient;
            Socket remoteSocket = arg.AcceptSocket;
            int sendLength = e.BytesTransferred;

            #region 判断是否是错误的传输

            // 当对方正常断开连接后：
            if (sendLength == 0)
            {
                // A send that moved 0 bytes is reported as ConnectionRefused.
                RaiseSocketFaild(e, SocketOperation.Send, SocketError.ConnectionRefused);
                return;
            }

            // 操作出现错误
            if (e.SocketError != SocketError.Success)
            {
                RaiseSocketFaild(e, SocketOperation.Send, e.SocketError);
                return;
            }

            #endregion

            // This removes the 5-byte header added by SendTo (none in None mode), so handlers see
            // the payload size. For example, a 100-byte payload sent as 105 bytes reports 100.
            sendLength -= arg.SendHeadLength;
            RaiseSend(e, sendLength);
        }

        /// <summary>
        /// 引发一个发送的事件。
        /// </summary>
        /// <param name="e">引发该事件的 SocketAsyncEventArgs 类型的实例。</param>
        /// <param name="sendLength">实际发送的长度。</param>
        protected virtual void RaiseSend(SocketAsyncEventArgs e, int sendLength)
        {
            SocketAsyncEventArgsClient arg = e as SocketAsyncEventArgsClient;

            if (AsyncSendEvent != null)
            {
                // These send event args are reused from the client args, not allocated for each
                // send.
                AsyncSocketSendEventArgs args = arg.RaiseSendEventArgs;
                args.AsyncEventArgs = arg;
                args.SendLength = sendLength;
                arg.IsBusy = false;
                AsyncSendEvent(this, args);
            }
            // Detaching the buffer stops the args from holding the sent array. Set is the
            // counterpart of the WaitOne at the start of SendTo.
            arg.SetBuffer(null, 0, 0);
            arg.Set();
        }
        /// <summary>
        /// Sends the specified data to a remote host using the specified Socket.
        /// </summary>
        /// <param name="e">SocketAsyncEventArgs object to use for this transmission.</param>
        /// <param name="mode">消息类型。</param>
        /// <param name="buffer">The buffer that contains the data to send.</param>
        /// <param name="bufferOffset">The zero-based location in buffer at which to begin sending data.</param>
        /// <param name="bufferCount">The number of bytes in buffer to send.</param>
        /// <param name="userToken">用户自定义标识。</param>
        protected internal virtual void SendTo(SocketAsyncEventArgs e, ReceiveMode mode, byte[] buffer, int bufferOffset, int bufferCount, object userToken)
        {
            // These argument checks throw before WaitOne and before the count goes up, so they
            // leave SendCount unchanged.
            if (e == null) throw new ArgumentNullException("e");
            SocketAsyncEventArgsClient arg = e as SocketAsyncEventArgsClient;
            if (arg == null) throw new ArgumentException("发送的目标必须是一个 Garberex.DataComm.Net.Async.SocketAsyncEventArgsExts 类型。", "e");
            Socket remoteSocket = arg.AcceptSocket;
            if (remoteSocket == null) throw new ArgumentNullException("remoteSocket");
            // Waits before counting the send, pairing with the Set in RaiseSend.
            arg.WaitOne();

            Interlocked.Increment(ref SendCount);
            arg.IsBusy = true;
            // A null token leaves the args' previous UserToken in place.
            if (userToken != null) e.UserToken = userToken;

            // 检测对方是否正常连接到该 Socket
            if (!remoteSocket.Connected || !IsRunning)
            {
                // Nothing is sent on this path, and the count is lowered at the end of the method.
                RaiseSocketFaild(e, SocketOperation.Send, RemoteSocketCloseException);
            }
            // 检查是否有传输的内容，删减时判断的基本情况
            else if (buffer == null || bufferCount == 0)
            {
                // A null or empty buffer is reported as a completed send of length 0.
                RaiseSend(e, 0);
            }
            else
            {
                // 发送完整结构
                int sendCount;
                byte[] sendBuffer;
                // None mode sends no header. With offset 0 the caller's own array is sent without
                // a copy, so it must not change until the send completes. For example, offset 2
                // and count 5 instead copy bytes 2 to 6 into a new 5-byte array.
                if (mode == ReceiveMode.None)
                {
                    sendCount = bufferCount;
                    // 发送指定数组
                    if (bufferOffset == 0) sendBuffer = buffer;
                    // 重新组织数组
                    else
                    {
                        sendBuffer = new byte[sendCount];
                        System.Buffer.BlockCopy(buffer, bufferOffset, sendBuffer, 0, sendCount);
                    }
                }
                else
                {
                    // 添加结构长度
                    sendCount = bufferCount + DefaultMessageSize;

                    // Framed layout: byte 0 holds the mode, the next four bytes hold bufferCount
                    // as written by BufferConvert.WriteInt32, and the payload follows. For
                    // example, a 100-byte payload becomes a 105-byte array.
                    sendBuffer = new byte[sendCount];
                    int offset = 0;

                    // 写入消息类型
                    sendBuffer[offset++] = (byte)mode;
                    // 写入原始消息长度
                    BufferConvert.WriteInt32(bufferCount, sendBuffer, ref offset);
                    // 写入原始消息
                    System.Buffer.BlockCopy(buffer, bufferOffset, sendBuffer, offset, bufferCount);
                }
                e.SetBuffer(sendBuffer, 0, sendCount);
                // Gives 5 when framed and 0 in None mode. ProcessSend subtracts this value from
                // the bytes sent.
                arg.SendHeadLength = sendCount - bufferCount;

                // 开始异常处理
                bool willRaiseEvent = false;
                try
                {
                    willRaiseEvent = remoteSocket.SendAsync(e);
                }
                catch (Exception ex)
                {
                    // 触发错误事件
                    RaiseSocketFaild(e, SocketOperation.Send, ex);
                    // ProcessSend will not run for this send, so the count is lowered here.
                    Interlocked.Decrement(ref SendCount);
                    return;
                }

                if (!willRaiseEvent)
                {
                    // A send that completed at once is finished on the calling thread. Unlike
                    // receive, it is not queued to the thread pool.
                    ProcessSend(e);
                }

                // Returning here skips the final decrement, because ProcessSend has already
                // lowered the count or will lower it later.
                return;
            }
            Interlocked.Decrement(ref SendCount);
        }

        #endregion
    }
}
