/*
 * Provides the shared send and receive machinery for asynchronous sockets built on
 * SocketAsyncEventArgs. Completed operations arrive through SocketAsyncCompleted, which routes
 * receives to ProcessReceive and sends to ProcessSend. A receive is either handed raw to
 * AsyncReceive or parsed by the args' BufferHandler, and then the same args object is re-armed for
 * the next read. Sends go through SendTo, which frames the data, counts it in SendCount and lets
 * only one send run at a time on each args object through WaitOne and Set. Failures are reported
 * through SocketFaild, where one shared exception instance marks a remote close.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using Garberex;
using Garberex.Serialization;
using Garberex.Collections;
using System.Runtime.CompilerServices;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 基于全异步的 Socket 封装基类。
    /// </summary>
    public abstract class AsyncSocketBase : CommunicationBase
    {
        #region 实例变量及属性

        /// <summary>
        /// 消息头的长度（模式 1 字节 + 数据长度 4 字节）。
        /// </summary>
        internal const int DefaultMessageSize = 5;        
        /// <summary>
        /// Shared by every instance; AsyncSocketReceiveEventArgs.GetEntity uses it to deserialize
        /// received Full-mode payloads.
        /// </summary>
        public static FastBinarySerializer DefaultFormatter = new FastBinarySerializer();
        /// <summary>
        /// Number of sends started by SendTo and not yet finished. It is incremented in SendTo and
        /// decremented once in ProcessSend or on each early exit of SendTo.
        /// </summary>
        long SendCount;
        /// <summary>
        /// A single shared instance, so listeners can test for a remote close by reference, as
        /// AsyncSocketExceptionEventArgs.IsCloseException does.
        /// </summary>
        public static readonly SocketCloseException RemoteSocketCloseException = new SocketCloseException();
        readonly SocketInfo _SocketInfo;
        readonly string _Name;
        bool _EnabledNoneMode;

        /// <summary>
        /// 获取或设置一个值，指示接收数据时是否启用 ReceiveMode.None 模式。
        /// 如果启用此模式，将不会自动处理数据。
        /// </summary>
        public bool EnabledNoneMode
        {
            get
            {
                return _EnabledNoneMode;
            }
            set
            {
                _EnabledNoneMode = value;
            }
        }

        /// <summary>
        /// 获取 Socket 的连接信息。
        /// </summary>
        public SocketInfo SocketInfo
        {
            get
            {
                return _SocketInfo;
            }
        }

        /// <summary>
        /// 获取当前的 Socket 异步通讯客户端或服务器的名称。
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
        }

        /// <summary>
        /// 获取当前是否正在发送数据。如果正在发送，返回 true,否则为 false.
        /// </summary>
        public virtual bool IsBusy
        {
            get
            {
                // CompareExchange with equal values reads the 64-bit counter atomically and leaves
                // it unchanged, so the read is not torn on 32-bit platforms.
                return 0 != System.Threading.Interlocked.CompareExchange(ref SendCount, 0, 0);
            }
        }

        /// <summary>
        /// 获取当前异步发送队列中所挂起的发送请求数量。
        /// </summary>
        public long CurrentSendCount
        {
            get
            {
                return System.Threading.Interlocked.CompareExchange(ref SendCount, 0, 0);
            }
        }

        /// <summary>
        /// 获取或设置用于发送的默认字符编码。
        /// </summary>
        public Encoding DefaultEncoding
        {
            get
            {
                return _DefaultEncoding;
            }
            set
            {
                // Null falls back to UTF8, so GetBytes and GetString callers always have an
                // encoding.
                if (value == null)
                {
                    value = Encoding.UTF8;
                }
                _DefaultEncoding = value;
            }
        }

        public event AsyncSocketExceptionEventHandler SocketFaild;
        public event AsyncSocketSendEventHandler AsyncSend;
        public event AsyncSocketReceiveEventHandler AsyncReceive;
        Encoding _DefaultEncoding = Encoding.UTF8; 
        
        #endregion

        #region 构造函数

        /// <summary>
        /// The name may be null here; only socketInfo is checked.
        /// </summary>
        public AsyncSocketBase(string name, SocketInfo socketInfo)
        {
            if (socketInfo == null)
            {
                throw new ArgumentNullException("socketInfo");
            }

            _Name = name;
            _SocketInfo = socketInfo; 
        }

        #endregion

        #region 引发消息

        protected void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, SocketError errorCode)
        {
            // Wraps the raw SocketError code in a SocketException so listeners always receive an
            // Exception.
            RaiseSocketFaild(asyncEventArgs, operation, new SocketException((int)errorCode));
        }

        protected virtual void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
        {
            if (SocketFaild != null)
            {
                SocketFaild(this, new AsyncSocketExceptionEventArgs(asyncEventArgs, operation, exception));
            }
        }

        #endregion

        #region 响应异步操作

        /// <summary>
        /// Registered as the Completed handler of the receive and send args. Connect completions
        /// use their own handler, so any other operation type reaching this method throws.
        /// </summary>
        protected virtual void SocketAsyncCompleted(object sender, SocketAsyncEventArgs e)
        {
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Accept:
                    this.ProcessAccept(e);
                    break;

                case SocketAsyncOperation.Receive:
                    this.ProcessReceive(e);
                    break;

                case SocketAsyncOperation.Send:
                    this.ProcessSend(e);
                    break;

                default:
                    throw new ArgumentException("The last operation completed on the socket was not a receive or send");
            }
        }

        protected virtual void ProcessAccept(SocketAsyncEventArgs e)
        { }

        /// <summary>
        /// Handles one completed read and then re-arms the same args, so each connection has a
        /// single receive loop that reuses one buffer.
        /// </summary>
        protected virtual void ProcessReceive(SocketAsyncEventArgs e)
        {
            if (!IsRunning)
            {
                // 已停止运行
                return;
            }

            var eClient = e as SocketAsyncEventArgsClient;
            eClient.IsBusy = true;
            var remote = eClient.AcceptSocket;
            // This holds the number of bytes read, not an offset into the buffer.
            int receiveOffset = e.BytesTransferred;
            if (e.SocketError != SocketError.Success)
            {
                // 异常
                eClient.IsBusy = false;
                RaiseSocketFaild(e, SocketOperation.Receive, e.SocketError);
                return;
            }
            else if (receiveOffset == 0)
            {
                // A successful read of zero bytes means the remote side closed the connection,
                // which is reported with the shared close exception.
                eClient.IsBusy = false;
                RaiseSocketFaild(e, SocketOperation.Receive, RemoteSocketCloseException);
                return;
            }
            else if (_EnabledNoneMode)
            {
                // 无消息模式
                this.RaiseNoneReceive(e, e.Buffer, e.Offset, receiveOffset);
            }
            else
            {
                // 常规模式
                var handler = eClient.BufferHandler;
                // A false result is reported as SocketError.AccessDenied, and the receive loop
                // stops without re-arming.
                if (!handler.ProcessReceiveBuffer(e, e.Buffer, e.Offset, receiveOffset))
                {
                    // 缓冲区已溢出, 或者长度无效。
                    eClient.IsBusy = false;
                    RaiseSocketFaild(e, SocketOperation.Receive, SocketError.AccessDenied);
                    return;
                }
            }

            // 如果此时已经中断，则跳出。
            if (IsRunning && remote.Connected && eClient.IsConnected)
            {
                // 处理完消息后，准备接收后续数据
                bool willRaiseEvent = false;
                try
                {
                    willRaiseEvent = remote.ReceiveAsync(e);
                }
                catch (Exception ex)
                {
                    eClient.IsBusy = false;
                    RaiseSocketFaild(e, SocketOperation.Receive, ex);
                    return;
                }
                // Cleared only after the next ReceiveAsync has been issued, so IsBusy covers the
                // whole time between processing and re-arming.
                eClient.IsBusy = false;
                if (!willRaiseEvent)
                {
                    // ReceiveAsync returned false, so it completed synchronously and will not
                    // raise Completed. It is queued to the thread pool so that consecutive
                    // synchronous completions do not deepen the stack.
                    System.Threading.ThreadPool.QueueUserWorkItem(state => ProcessReceive(e));
                }
            }
            else
            {
                eClient.IsBusy = false;
                RaiseSocketFaild(e, SocketOperation.Receive, RemoteSocketCloseException);
            }
        }

        #region 引发接收

        /// <summary>
        /// Full-mode delivery: the total and read lengths both equal count.
        /// </summary>
        protected internal virtual void RaiseFullReceive(SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
        {
            if (AsyncReceive != null)
            {
                RaiseReceive(ReceiveMode.Full, from, buffer, offset, count);
            }
        }

        /// <summary>
        /// A client implements IRemote itself and returns itself. Otherwise the remote comes from
        /// the ClientInfo carried by the receive args.
        /// </summary>
        IRemote FindRemote(SocketAsyncEventArgsClient eClient)
        {
            var remote = this as IRemote;
            if (remote == null)
            {
                remote = (eClient as IRemoteClientEventArgs).ClientInfo;
            }
            return remote;
        }

        private void RaiseReceive(ReceiveMode mode, SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
        {
            var eClient = from as SocketAsyncEventArgsClient;
            // One event-args object is reused for every receive on the same args. In None mode the
            // buffer is the socket's receive buffer, which is refilled as soon as the handler
            // returns, so handlers must copy the data they keep.
            var e = eClient.RaiseReceiveEventArgs;
            e._SocketBase = this;
            e.SetBuffer(mode, buffer, offset, count, FindRemote(eClient));
            AsyncReceive(this, e);
        }

        protected internal virtual void RaiseNoneReceive(SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
        {
            if (AsyncReceive != null)
            {
                RaiseReceive(ReceiveMode.None, from, buffer, offset, count);
            }
        }

        /// <summary>
        /// Once-mode delivery of one chunk: totalLength is the full message size and readLength is
        /// the amount delivered so far. For example, a 10000-byte message read in 4000-byte pieces
        /// gives readLength values of 4000, 8000 and 10000.
        /// </summary>
        protected internal virtual void RaiseOnceReceive(SocketAsyncEventArgs from, int totalLength, int readLength, byte[] buffer, int offset, int count)
        {
            if (AsyncReceive != null)
            {
                var eClient = from as SocketAsyncEventArgsClient;
                var e = eClient.RaiseReceiveEventArgs;
                e.SetBuffer(ReceiveMode.Once, totalLength, readLength, buffer, offset, count, FindRemote(eClient));
                AsyncReceive(this, e);
            }
        }

        #endregion

        protected virtual void ProcessSend(SocketAsyncEventArgs e)
        {
            // Decremented before anything else so that the count drops even when the socket has
            // stopped.
            System.Threading.Interlocked.Decrement(ref SendCount);

            if (!IsRunning)
            {
                // 已停止运行。
                ReleaseSend(e);
                return;
            }

            var eClient = e as SocketAsyncEventArgsClient;
            var socket = eClient.AcceptSocket;
            int bytesTransferred = e.BytesTransferred;
            if (bytesTransferred == 0)
            {
                ReleaseSend(e);
                // Zero bytes sent is reported as ConnectionRefused.
                RaiseSocketFaild(e, SocketOperation.Send, SocketError.ConnectionRefused);
            }
            else
            {
                if (e.SocketError != SocketError.Success)
                {
                    ReleaseSend(e);
                    RaiseSocketFaild(e, SocketOperation.Send, e.SocketError);
                }
                else
                {
                    // Removes the 5-byte header, which Full mode does not send, from the reported
                    // length. For example, 105 bytes transferred gives a SendLength of 100.
                    bytesTransferred -= eClient.SendHeadLength;
                    RaiseSend(e, bytesTransferred);
                }
            }
        }

        /// <summary>
        /// Clears the send buffer and signals the args after the handler runs, so the next sender
        /// waiting in WaitOne can reuse the args.
        /// </summary>
        protected virtual void RaiseSend(SocketAsyncEventArgs e, int sendLength)
        {
            var eClient = e as SocketAsyncEventArgsClient;
            if (AsyncSend != null)
            {
                var newE = eClient.RaiseSendEventArgs;
                newE.AsyncEventArgs = eClient;
                newE.SendLength = sendLength;
                eClient.IsBusy = false;
                AsyncSend(this, newE);
            }
            // Detaches the buffer so the args no longer holds the sent array.
            eClient.SetBuffer(null, 0, 0);
            eClient.Set();
        }

        /// <summary>
        /// Used on every failed send path so that a waiting sender is released even though no
        /// AsyncSend event is raised.
        /// </summary>
        private static void ReleaseSend(SocketAsyncEventArgs e)
        {
            var eClient = e as SocketAsyncEventArgsClient;
            eClient.IsBusy = false;
            eClient.Set();
        }

        #endregion

        #region SendHelpers

        /// <summary>
        /// Frames and starts one send on the given args. Every return path after WaitOne reaches
        /// RaiseSend or ReleaseSend, both of which call Set.
        /// </summary>
        internal protected virtual void SendTo(SocketAsyncEventArgs e, ReceiveMode mode, byte[] buffer, int bufferOffset, int bufferCount, object userToken)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            var eClient = e as SocketAsyncEventArgsClient;
            if (eClient == null)
            {
                throw new ArgumentException("发送的目标必须是一个 Garberex.DataComm.Net.Async.SocketAsyncEventArgsExts 类型。", "e");
            }

            var remote = eClient.AcceptSocket;
            if (remote == null)
            {
                throw new ArgumentNullException("remoteSocket");
            }

            // Blocks until the previous send on this args calls Set, so sends on the same args run
            // one at a time.
            eClient.WaitOne();
            System.Threading.Interlocked.Increment(ref SendCount);
            eClient.IsBusy = true;
            // A null token keeps whatever UserToken the args already holds, so a send without a
            // token reports the earlier token in AsyncSend.
            if (userToken != null)
            {
                e.UserToken = userToken;
            }
            
            if (!remote.Connected || !IsRunning)
            {
                // 如果断开连接则处理
                ReleaseSend(e);
                RaiseSocketFaild(e, SocketOperation.Send, RemoteSocketCloseException);
                System.Threading.Interlocked.Decrement(ref SendCount);
                return;
            }
            if (buffer == null || bufferCount == 0)
            {
                // 缓冲区没有内容，直接引发事件。
                RaiseSend(e, 0);
                System.Threading.Interlocked.Decrement(ref SendCount);
                return;
            }

            int sendByteLength;
            byte[] sendBytes;
            // Full mode sends the raw bytes with no header. With offset 0 the caller's array is
            // sent without copying, so it must not change until the send completes.
            if (mode == ReceiveMode.Full)
            {
                sendByteLength = bufferCount;
                if (bufferOffset == 0)
                {
                    sendBytes = buffer;
                }
                else
                {
                    sendBytes = new byte[sendByteLength];
                    System.Buffer.BlockCopy(buffer, bufferOffset, sendBytes, 0, sendByteLength);
                }
            }
            else
            {
                // 设置缓冲区长度
                sendByteLength = bufferCount + DefaultMessageSize;

                sendBytes = new byte[sendByteLength];
                int index = 0;
                sendBytes[index++] = (byte)mode;
                Garberex.BufferConvert.WriteInt32(bufferCount, sendBytes, ref index);
                // 拷贝发送的实际数据
                System.Buffer.BlockCopy(buffer, bufferOffset, sendBytes, 5, bufferCount);
            }
            e.SetBuffer(sendBytes, 0, sendByteLength);
            // This is 0 in Full mode and 5 otherwise; ProcessSend subtracts it to report only the
            // payload length.
            eClient.SendHeadLength = sendByteLength - bufferCount;

            bool willRaiseEvent = false;
            try
            {
                // 开始异步发送数据
                willRaiseEvent = remote.SendAsync(e);
            }
            catch (Exception ex)
            {
                ReleaseSend(e);
                RaiseSocketFaild(e, SocketOperation.Send, ex);
                // 修正异常的发送个数。
                System.Threading.Interlocked.Decrement(ref SendCount);
                return;
            }

            // On synchronous completion Completed is not raised, so ProcessSend runs here on the
            // caller's thread.
            if (!willRaiseEvent)
            {
                this.ProcessSend(e);
            }
        }

        #endregion
    }
}
