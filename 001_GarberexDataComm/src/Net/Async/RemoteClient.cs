using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 远程通讯对象，表示连接到服务器的远程客户端
    /// </summary>
    internal class RemoteClient : IRemoteClient
    {
        /// <summary>
        /// The same instance and args are reused across AcceptClient and RejectClient cycles, so
        /// per-connection state is reset in those methods.
        /// </summary>
        private readonly SocketAsyncEventArgsServer ReceiveAsyncArgs;
        private readonly AsyncSocketServer OwnerAsyncSocket;

        /// <summary>
        /// A new Guid is made on each accept and reset to Guid.Empty on reject.
        /// </summary>
        private Guid _Guid;
        private DateTime _AcceptTime;
        private object _Tag;

        ///<summary>
        ///唯一标识
        ///</summary>
        public Guid Guid { get { return _Guid; } }
        ///<summary>
        ///建立连接时间
        ///</summary>
        public DateTime AcceptTime { get { return _AcceptTime; } }
        ///<summary>
        ///自定义附加参数(用于记录该客户端登陆时的用户登陆等信息)
        ///</summary>
        public object Tag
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

        /// <summary>
        /// This is internal so server code can read it. Shutdown only sets this flag, and nothing
        /// in this class closes the socket.
        /// </summary>
        internal bool IsShutdown = false;
        /// <summary>
        /// False until AcceptClient runs. While it is false, Send and Shutdown throw
        /// InvalidOperationException.
        /// </summary>
        private bool IsAccepted = false;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="receiveAsyncArgs">接受数据参数</param>
        /// <param name="ownerAsyncSocket">微型SOCKET</param>
        public RemoteClient(SocketAsyncEventArgsServer receiveAsyncArgs, AsyncSocketServer ownerAsyncSocket)
        {
            ReceiveAsyncArgs = receiveAsyncArgs;
            OwnerAsyncSocket = ownerAsyncSocket;
        }

        /// <summary>
        /// A new identity and accept time are set for each connection. Tag is not touched here;
        /// RejectClient clears it.
        /// </summary>
        internal void AcceptClient()
        {
            _Guid = Guid.NewGuid();
            _AcceptTime = DateTime.Now;
            IsShutdown = false;
            IsAccepted = true;
            // Send mode is reset for each accepted connection so the shared send args start fresh.
            ReceiveAsyncArgs.SendAsyncEventArgs.InitSendMode();
        }

        internal void RejectClient()
        {
            // This clears identity and Tag and marks the client as both not accepted and shut
            // down.
            _Guid = System.Guid.Empty;
            _AcceptTime = DateTime.MinValue;
            _Tag = null;
            IsAccepted = false;
            IsShutdown = true;
            // The send args are signalled when the client is rejected.
            ReceiveAsyncArgs.SendAsyncEventArgs.Set();
        }

        #region Send

        /// <summary>
        /// 同步向发送数据（先发送4个字节的整数，然后再发送字符串内容)建议：发送用utf-8编码，接收端用unicode编码
        /// </summary>
        /// <param name="intValue">整数</param>
        /// <param name="stringValue">字符串</param>
        public void Send(int intValue, string stringValue)
        {
            Send(intValue, stringValue, null);
        }

        /// <summary>
        /// 同步向发送数据（先发送4个字节的整数，然后再发送字符串内容)建议：发送用utf-8编码，接收端用unicode编码
        /// </summary>
        /// <param name="intValue">整数</param>
        /// <param name="stringValue">字符串</param>
        public void Send(int intValue, string stringValue, object userToken)
        {
            // This uses the owning server's DefaultEncoding and the same frame as the client: 4
            // bytes from WriteInt32, then the string bytes. A null string throws before sending.
            byte[] srcBuffer = OwnerAsyncSocket.DefaultEncoding.GetBytes(stringValue);
            int srcCount = srcBuffer.Length;
            byte[] buffer = new byte[srcCount + 4];
            int offset = 0;
            BufferConvert.WriteInt32(intValue, buffer, ref offset);
            Buffer.BlockCopy(srcBuffer, 0, buffer, offset, srcCount);
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 异步向发送字符串内容
        /// </summary>
        /// <param name="value">字符串内容</param>
        ///<remarks>
        ///获取返回的信息以AsyncSocketEventArgs参数为准:
        ///AsyncSocketEventArgs.UserToken.Send 原样返回请求的字符串值
        ///AsyncSocketEventArgs.UserToken.Receive 返回的字符串值
        ///如果AsyncSocketEventArgs.GetResponsed()返回值为true才表示收到返回的消息
        ///基于效率优化考虑，该函数接收字符串以utf-8编码来处理
        ///</remarks>
        public void Send(string value)
        {
            Send(value, null);
        }

        /// <summary>
        /// 异步向发送字符串内容
        /// </summary>
        /// <param name="value">字符串内容</param>
        ///<remarks>
        ///获取返回的信息以AsyncSocketEventArgs参数为准:
        ///AsyncSocketEventArgs.UserToken.Send 原样返回请求的字符串值
        ///AsyncSocketEventArgs.UserToken.Receive 返回的字符串值
        ///如果AsyncSocketEventArgs.GetResponsed()返回值为true才表示收到返回的消息
        ///基于效率优化考虑，该函数接收字符串以utf-8编码来处理
        ///</remarks>
        public void Send(string value, object userToken)
        {
            byte[] buffer = OwnerAsyncSocket.DefaultEncoding.GetBytes(value);
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 异步向发送字节
        /// </summary>
        /// <param name="buffer">字节</param>
        ///<remarks>
        ///获取返回的信息以AsyncSocketEventArgs参数为准:
        ///基于效率优化考虑，该函数只接收字节数据
        ///</remarks>
        public void Send(byte[] buffer)
        {
            // A null buffer fails at buffer.Length before any send is attempted.
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 异步向发送字节
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="offset">要发送的字节偏移位置</param>
        /// <param name="count">要发送的字节长度</param>
        ///<remarks>
        ///获取返回的信息以AsyncSocketEventArgs参数为准:
        ///AsyncSocketEventArgs.Buffer 原样返回请求的只接本身
        ///AsyncSocketEventArgs.ReceiveCount 返回请求字节本身的长度
        ///AsyncSocketEventArgs.ReceiveBuffer 收到返回的内容
        ///如果AsyncSocketEventArgs.GetResponsed()返回值为true才表示收到返回的消息
        ///基于效率优化考虑，该函数只接收字节数据
        ///</remarks>
        public void Send(byte[] buffer, int offset, int count)
        {
            Send(ReceiveMode.Full, buffer, offset, count, null);
        }

        /// <summary>
        /// 异步向发送字节
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="userToken">用户附加变量</param>
        ///<remarks>
        ///获取返回的信息以AsyncSocketEventArgs参数为准:
        ///基于效率优化考虑，该函数只接收字节数据
        ///</remarks>
        public void Send(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 异步向发送字节
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="offset">要发送的字节偏移位置</param>
        /// <param name="count">要发送的字节长度</param>
        /// <param name="userToken">用户附加变量</param>
        ///<remarks>
        ///获取返回的信息以AsyncSocketEventArgs参数为准:
        ///AsyncSocketEventArgs.Buffer 原样返回请求的只接本身
        ///AsyncSocketEventArgs.ReceiveCount 返回请求字节本身的长度
        ///AsyncSocketEventArgs.ReceiveBuffer 收到返回的内容
        ///如果AsyncSocketEventArgs.GetResponsed()返回值为true才表示收到返回的消息
        ///基于效率优化考虑，该函数只接收字节数据
        ///</remarks>
        public void Send(byte[] buffer, int offset, int count, object userToken)
        {
            Send(ReceiveMode.Full, buffer, offset, count, userToken);
        }

        /// <summary>
        /// 异步向发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        public void OnceSend(byte[] buffer)
        {
            // This is the same path as Send, but with ReceiveMode.Once.
            Send(ReceiveMode.Once, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 异步向发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="userToken">用户附加变量</param>
        public void OnceSend(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.Once, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 异步向发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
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
        /// 异步向发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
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
        /// 异步向发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        public void NoneSend(byte[] buffer)
        {
            // This is the same path as Send, but with ReceiveMode.None.
            Send(ReceiveMode.None, buffer, 0, buffer.Length, null);
        }

        /// <summary>
        /// 异步向发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
        /// 比较适合双方互相发送无规律字符
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <param name="userToken">用户附加变量</param>
        public void NoneSend(byte[] buffer, object userToken)
        {
            Send(ReceiveMode.None, buffer, 0, buffer.Length, userToken);
        }

        /// <summary>
        /// 异步向发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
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
        /// 异步向发送字节，不使用安全校验信息(HashCode),不管客户端还是服务端强行收到数据直接返回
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
        /// 异步向发送字节
        /// </summary>
        /// <param name="mode">收到的字节解析模式</param>
        /// <param name="buffer">字节</param>
        /// <param name="offset">要发送的字节偏移位置</param>
        /// <param name="count">要发送的字节长度</param>
        /// <param name="userToken">用户附加变量</param>
        ///<remarks>
        ///获取返回的信息以AsyncSocketEventArgs参数为准:
        ///AsyncSocketEventArgs.Buffer 原样返回请求的只接本身
        ///AsyncSocketEventArgs.ReceiveCount 返回请求字节本身的长度
        ///AsyncSocketEventArgs.ReceiveBuffer 收到返回的内容
        ///如果AsyncSocketEventArgs.GetResponsed()返回值为true才表示收到返回的消息
        ///基于效率优化考虑，该函数只接收字节数据
        ///</remarks>
        protected void Send(ReceiveMode mode, byte[] buffer, int offset, int count, object userToken)
        {
            // The order of checks matters: after RejectClient both flags are set, and the caller
            // gets InvalidOperationException, not ObjectDisposedException.
            if (!IsAccepted) throw new InvalidOperationException();
            if (IsShutdown) throw new ObjectDisposedException(typeof(Socket).FullName);
            // The send goes through the server socket held by the receive args, using the send
            // args paired with this client.
            ReceiveAsyncArgs.AsyncServerSocket.SendTo(ReceiveAsyncArgs.SendAsyncEventArgs, mode, buffer, offset, count, userToken);
        }
        #endregion

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Shutdown()
        {
            if (!IsAccepted) throw new InvalidOperationException();
            // Only the flag changes. Later sends throw ObjectDisposedException.
            IsShutdown = true;
        }
    }
}
