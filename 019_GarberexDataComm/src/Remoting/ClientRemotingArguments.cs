/*
 * Bundles a decoded request with the socket it arrived on and the receive event data, so the three
 * can be passed along as one object.
 */
using System;
using System.Net.Sockets;
using Garberex.DataComm.Net.Async;

namespace Garberex.DataComm.Remoting
{
    internal class ClientRemotingArguments
    {
        public readonly RemotingArguments Arguments;
        public readonly Socket Client;
        public readonly AsyncSocketReceiveEventArgs EventArgs;

        public ClientRemotingArguments(Socket client, RemotingArguments args, AsyncSocketReceiveEventArgs eventArgs)
        {
            Client = client;
            Arguments = args;
            EventArgs = eventArgs;
        }
    }
}
