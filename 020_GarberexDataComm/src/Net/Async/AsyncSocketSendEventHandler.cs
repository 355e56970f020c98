/*
 * Handler signature taking the sender and an AsyncSocketSendEventArgs argument.
 */
namespace Garberex.DataComm.Net.Async
{
    public delegate void AsyncSocketSendEventHandler(object sender, AsyncSocketSendEventArgs e);
}
