/*
 * Handler signature taking the sender and an AsyncSocketServerEventArgs argument.
 */
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    public delegate void AsyncSocketServerEventHandler(object sender, AsyncSocketServerEventArgs e);
}
