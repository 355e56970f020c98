/*
 * Bundles a client socket, its remoting arguments and receive event args into one object; the
 * three readonly fields are set once by the constructor.
 */
using Garberex.DataComm.Net.Async;
using System.Net.Sockets;

namespace Garberex.DataComm.Remoting
{
    internal class ClientRemotingArguments
    {
        public readonly Socket Client;
        public readonly RemotingArguments Arguments;
        public readonly AsyncSocketReceiveEventArgs EventArgs;

        public ClientRemotingArguments(Socket client, RemotingArguments args, AsyncSocketReceiveEventArgs eventArgs)
        {
            Client = client;
            Arguments = args;
            EventArgs = eventArgs;
        }
    }
}
