/*
 * Pairs the event args that receive on each accepted connection with a second instance used for
 * sending. Both share one RemoteClient and one server reference. The public constructor builds the
 * client record and the send partner. The private constructor only copies those in, so the partner
 * has no partner of its own. Connection state is read from the shared client record.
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
            get { return !ClientInfo.IsShutdown; }
        }

        public SocketAsyncEventArgsServer(AsyncSocketServer asyncServerSocket)
        {
            AsyncServerSocket = asyncServerSocket;
            ClientInfo = new RemoteClient(this, asyncServerSocket);
            // Passes the same ClientInfo to the partner, so a shutdown recorded there makes
            // IsConnected false on both instances.
            SendAsyncEventArgs = new SocketAsyncEventArgsServer(AsyncServerSocket, ClientInfo);
        }

        private SocketAsyncEventArgsServer(AsyncSocketServer asyncServerSocket, RemoteClient clientInfo) : base(false,true)
        {
            AsyncServerSocket = asyncServerSocket;
            ClientInfo = clientInfo;
        }

        #region IRemoteClientEventArgs 接口实现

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

        #endregion
    }
}
