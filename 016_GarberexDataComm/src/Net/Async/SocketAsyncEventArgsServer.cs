/*
 * Per-client asynchronous socket state for the server. Each instance built through the public
 * constructor creates a twin instance that is used for sending. Both the instance and its twin
 * share the owning server and one RemoteClient record. The connection status is read from that
 * shared record's shutdown flag, so marking the client as shut down makes both objects report that
 * they are disconnected.
 */
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步Socket套接字服务器客户端
    /// </summary>
    internal class SocketAsyncEventArgsServer : SocketAsyncEventArgsClient, IRemoteClientEventArgs
    {
        /// <summary>
        /// 所属服务器
        /// </summary>
        internal readonly AsyncSocketServer AsyncServerSocket;

        /// <summary>
        /// 当前客户端信息
        /// </summary>
        internal readonly RemoteClient ClientInfo;

        /// <summary>
        /// 要使用的异步套接字孪生对象
        /// </summary>
        internal readonly SocketAsyncEventArgsServer SendAsyncEventArgs;

        /// <inheritdoc />
        public override bool IsConnected { get { return !ClientInfo.IsShutdown; } }

        IRemoteClient IRemoteClientEventArgs.ClientInfo
        {
            get { return ClientInfo; }
        }

        Socket IRemoteClientEventArgs.AcceptSocket
        {
            get { return this.AcceptSocket; }
        }

        object IRemoteClientEventArgs.UserToken
        {
            get { return this.UserToken; }
            set { this.UserToken = value; }
        }
        /// <summary>
        /// 初始化异步Socket套接字服务器客户端
        /// </summary>
        /// <param name="asyncServerSocket">所属服务器</param>
        public SocketAsyncEventArgsServer(AsyncSocketServer asyncServerSocket)
        {
            AsyncServerSocket = asyncServerSocket;
            ClientInfo = new RemoteClient(this, asyncServerSocket);
            // The twin is built through the private constructor. That constructor assigns no twin,
            // so the chain stops here and the twin's own SendAsyncEventArgs stays null.
            SendAsyncEventArgs = new SocketAsyncEventArgsServer(this.AsyncServerSocket, this.ClientInfo);
        }
        private SocketAsyncEventArgsServer(AsyncSocketServer asyncServerSocket, RemoteClient clientInfo)
            : base(false, true)
        {
            AsyncServerSocket = asyncServerSocket;
            ClientInfo = clientInfo;
        }
    }
}
