/*
 * Runs asynchronous receive and send loops over sockets and frames messages by chunk size. Each
 * receive uses a fresh DefaultBufferLength array, and chunks accumulate in a ReceiveStateObject
 * until a read shorter than that length arrives; that read ends the message and raises Received.
 * PackageBytes appends a zero byte to any payload whose length is a multiple of the chunk size, so
 * its final chunk is short, and MergeBytes strips that byte again. Failures on either path raise
 * SocketFaild, which subclasses may extend.
 */
using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net
{
    public abstract class SocketBase: CommunicationBase
    {
        #region Field

        /// <summary>
        /// 数据包缓冲区大小
        /// </summary>
        public static int DefaultBufferLength = 8192;
        
        /// <summary>
        /// Copied from DefaultBufferLength once, when the type initialises; later changes to
        /// DefaultBufferLength do not reach it. The sender's padding test and the receiver's chunk
        /// size therefore stay equal only if both fields are set together.
        /// </summary>
        public static long DefaultBufferLengthL = DefaultBufferLength;
        
        /// <summary>
        /// 连接中止异常
        /// </summary>
        public static readonly SocketException ConnectionAbortedException = new SocketException(10053);
        /// <summary>
        /// 数据接收回调方法
        /// </summary>
        protected readonly AsyncCallback BeginReceiveCallback;
        /// <summary>
        /// 数据发送回调方法
        /// </summary>
        protected readonly AsyncCallback BeginSendCallback;
        #endregion
        #region Events
        /// <summary>
        /// 收到数据时引发的事件
        /// </summary>
        public event ReceivedEventHandler Received;
        /// <summary>
        /// 收到的数据，可以被取消或修改
        /// </summary>
        public event ReceivingEventHandler Receiving;
        /// <summary>
        /// 连接失效时引发的事件
        /// </summary>
        public event SocketExceptionEventHandler SocketFaild;
        /// <summary>
        /// 数据发送后引发的事件
        /// </summary>
        public event SentEventHandler Sent;
        #endregion

        #region Method

        /// <summary>
        /// 引发连接失效事件
        /// </summary>
        /// <param name="fromSocket">从哪个Socket收到的数据</param>
        /// <param name="exception">异常</param>
        protected virtual void OnSocketFaild(System.Net.Sockets.Socket fromSocket, System.Exception exception)
        {
            if (SocketFaild != null) SocketFaild(this, new SocketExceptionEventArgs(fromSocket, exception));
        }

        /// <summary>
        /// 检测到数据后的处理方法
        /// </summary>
        /// <param name="ar">IAsyncResult对象</param>
        private void OnBeginReceive(IAsyncResult ar)
        {
            // Once the owner stops running, the completed read is dropped and no further receive
            // is issued.
            if (!IsRunning) return;

            ReceiveStateObject state = ar.AsyncState as ReceiveStateObject;
            Socket remoteSocket = state.RemoteSocket;

            int length;
            try
            {
                length = state.RemoteSocket.EndReceive(ar);
            }
            catch (System.Exception e)
            {
                OnSocketFaild(remoteSocket, e);
                return;
            }

            // A zero-byte read means the peer closed the connection. It is reported as a
            // connection abort and the receive loop ends here.
            if (length == 0)
            {
                OnSocketFaild(remoteSocket, ConnectionAbortedException);
                return;
            }

            //数据可以被修改则继续接收数据
            if (RaiseReceiving(state.RemoteSocket, state.Buffer))
            {
                //EndReceive前的数据包都是缓存，EndReceive后的数据长度没必要处理
                state.Add(length);
                // A full DefaultBufferLength chunk means more of the message follows, so only a
                // shorter chunk merges the buffered chunks and raises Received. For a 20000-byte
                // payload with 8192-byte chunks, reads of 8192, 8192 and 3616 bytes yield one
                // 20000-byte message.
                if (length != DefaultBufferLength)
                {
                    RaiseReceived(state.RemoteSocket, state.MergeBytes());
                }
            }
            // The loop re-arms even when Receiving discarded the chunk, so only a failure or a
            // zero-byte read stops receiving.
            BeginReceive(state);
        }

        /// <summary>
        /// 异步从Socket收数据
        /// </summary>
        public virtual void BeginReceive(ReceiveStateObject state)
        {
            if (!IsRunning) return;
            Socket remoteSocket = state.RemoteSocket;

            try
            {
                // A new array is needed each time because ReceiveStateObject keeps references to
                // earlier chunk arrays until MergeBytes copies them. Reusing one array would
                // overwrite buffered data.
                state.Buffer = new byte[DefaultBufferLength];
                remoteSocket.BeginReceive(state.Buffer, 0, DefaultBufferLength, SocketFlags.None, BeginReceiveCallback, state);
            }
            catch (System.Exception e)
            {
                OnSocketFaild(remoteSocket, e);
            }
        }

        public void BeginReceive(Socket fromSocket)
        {
            BeginReceive(new ReceiveStateObject(fromSocket));
        }
        /// <summary>
        /// 引发接收事件
        /// </summary>
        /// <param name="fromSocket">从哪个Socket收到的数据</param>
        /// <param name="data">收到的数据</param>
        protected virtual void RaiseReceived(System.Net.Sockets.Socket fromSocket, byte[] data)
        {
            if (Received != null) Received(this, new ReceivedEventArgs(fromSocket, data));
        }

        /// <summary>
        /// 引发数据接收事件
        /// </summary>
        /// <param name="fromSocket">从哪个Socket收到的数据</param>
        /// <param name="data">收到的数据</param>
        /// <returns>是否要处理数据（true：处理，false：抛弃）</returns>
        protected virtual bool RaiseReceiving(System.Net.Sockets.Socket fromSocket, byte[] data)
        {
            if (Receiving != null)
            {
                ReceivingEventArgs args = new ReceivingEventArgs(fromSocket, data);
                Receiving(this, args);
                // The args object is shared by all handlers, so the KeepBuffer value left after
                // the last handler runs decides.
                return args.KeepBuffer;
            }
            return true;
        }

        /// <summary>
        /// 打包发送的数据
        /// </summary>
        /// <param name="buffer">须要打包的数据</param>
        /// <returns>打包后的数据</returns>
        public virtual byte[] PackageBytes(byte[] buffer)
        {
            var length = buffer.LongLength;
            // With the default 8192, a 16384-byte payload becomes 16385 bytes ending in 0x00. It
            // is received as 8192, 8192 and 1 bytes, and MergeBytes drops the final byte. An empty
            // array becomes the single byte 0x00.
            if (length % DefaultBufferLengthL == 0)
            {
                byte[] newBuffer = new byte[length + 1];
                buffer.CopyTo(newBuffer, 0);
                newBuffer[length] = 0x00;
                buffer = newBuffer;
            }
            return buffer;
        }

        /// <summary>
        /// 向Socket发送数据后的处理方法
        /// </summary>
        /// <param name="ar">IAsyncResult对象</param>
        private void OnBeginSend(IAsyncResult ar)
        {
            if (!IsRunning) return;
            SendStateObject state = ar.AsyncState as SendStateObject;
            Socket remoteSocket = state.RemoteSocket;

            //发送的长度
            int sentLength = -1;
            // sentLength stays -1 when the end call throws, and that exception is passed on to
            // RaiseSent.
            System.Exception exception = null;
            try
            {
                sentLength = remoteSocket.EndSendTo(ar);
            }
            catch (System.Exception e)
            {
                exception = e;
            }

            RaiseSent(state, sentLength, exception);
        }
        /// <summary>
        /// The state's own Sent handler runs first and decides whether this object's Sent is also
        /// raised. Any exception is then reported through OnSocketFaild, whichever handler ran.
        /// </summary>
        protected virtual void RaiseSent(SendStateObject state, int sentLength, System.Exception exception)
        {
            //引发发送事件
            if (state.RaiseSent(sentLength, exception))
                if (Sent != null) Sent(this, new SentEventArgs(state.RemoteSocket, sentLength, state.Tag, exception));
            if (exception != null) OnSocketFaild(state.RemoteSocket, exception);
        }
        /// <summary>
        /// 发送到指定Socket
        /// </summary>
        /// <param name="buffer">发送的数据</param>
        /// <param name="remoteSocket">接收的Socket</param>
        public void BeginSendTo(byte[] buffer, System.Net.Sockets.Socket remoteSocket)
        {
            BeginSendTo(new SendStateObject(remoteSocket, buffer, null));
        }
        /// <summary>
        /// 发送到指定Socket
        /// </summary>
        /// <param name="buffer">发送的数据</param>
        /// <param name="remoteSocket">接收的Socket</param>
        /// <param name="tag">用户Tag</param>
        public void BeginSendTo(byte[] buffer, System.Net.Sockets.Socket remoteSocket, object tag)
        {
            if (!IsRunning) return;
            BeginSendTo(new SendStateObject(remoteSocket, buffer, tag));
        }

        /// <summary>
        /// 发送数据到指定Socket
        /// </summary>
        /// <param name="state">Socket的异步状态</param>
        public void BeginSendTo(SendStateObject state)
        {
            if (state == null) throw new System.ArgumentNullException("state");
            Socket remoteSocket = state.RemoteSocket;

            // No data is sent to a socket that is not connected; the send completes at once with
            // length -1 and ConnectionAbortedException.
            if (remoteSocket.Connected)
            {
                // Padding is applied here, so the bytes handed to BeginSend include any added zero
                // byte, while state.Buffer keeps the unpadded data.
                byte[] buffer = this.PackageBytes(state.Buffer);
                try
                {
                    remoteSocket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, BeginSendCallback, state);
                }
                catch (System.Exception e)
                {
                    // A synchronous failure from BeginSend goes through the same completion path
                    // as an asynchronous one.
                    RaiseSent(state, -1, e);
                }
            }
            else
            {
                RaiseSent(state, -1, ConnectionAbortedException);
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="socketInfo">Socket连接信息</param>
        public SocketBase(SocketInfo socketInfo)
        {
            if (socketInfo == null) throw new ArgumentNullException("socketInfo");
            _SocketInfo = socketInfo;

            // The callbacks are created once here and reused by every BeginReceive and BeginSend
            // call.
            BeginReceiveCallback = new AsyncCallback(OnBeginReceive);
            BeginSendCallback = new AsyncCallback(OnBeginSend);
        }

        /// <summary>
        /// Socket连接信息
        /// </summary>
        protected SocketInfo _SocketInfo;
        /// <summary>
        /// Socket连接信息
        /// </summary>
        public SocketInfo SocketInfo
        {
            get
            {
                return _SocketInfo;
            }
        }

        #endregion
    }
}
