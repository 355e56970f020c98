/*
 * Pairs a receive-side and a send-side SocketAsyncEventArgs for one accepted connection. Both are
 * tied to the same server and RemoteClient and are exposed through IRemoteClientEventArgs.
 */
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    internal class SocketAsyncEventArgsServer : SocketAsyncEventArgsClient, IRemoteClientEventArgs
    {
        internal readonly AsyncSocketServer AsyncServerSocket;
        internal readonly RemoteClient ClientInfo;
        internal readonly SocketAsyncEventArgsServer SendAsyncEventArgs;

        public override bool IsConnected
        {
            get
            {
                // Both paired instances read the shared ClientInfo, so they report the same
                // connection state.
                return !ClientInfo.IsShutdown;
            }
        }

        public SocketAsyncEventArgsServer(AsyncSocketServer asyncServerSocket)
        {
            AsyncServerSocket = asyncServerSocket;
            ClientInfo = new RemoteClient(this, asyncServerSocket);

            // The private constructor builds the send-side partner without creating a partner of
            // its own, so construction stops after one level.
            SendAsyncEventArgs = new SocketAsyncEventArgsServer(AsyncServerSocket, ClientInfo);
        }

        private SocketAsyncEventArgsServer(AsyncSocketServer asyncServerSocket, RemoteClient clientInfo)
            : base(false, true)
        {
            AsyncServerSocket = asyncServerSocket;
            ClientInfo = clientInfo;
        }

        IRemote IRemoteClientEventArgs.ClientInfo
        {
            get { return ClientInfo; }
        }

        Socket IRemoteClientEventArgs.AcceptSocket
        {
            get { return AcceptSocket; }
        }

        object IRemoteClientEventArgs.UserToken
        {
            get { return UserToken; }
            set { UserToken = value; }
        }
    }
}
