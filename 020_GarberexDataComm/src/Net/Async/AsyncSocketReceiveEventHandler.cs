/*
 * Handler signature taking the sender and an AsyncSocketReceiveEventArgs argument.
 */
namespace Garberex.DataComm.Net.Async
{
    public delegate void AsyncSocketReceiveEventHandler(object sender, AsyncSocketReceiveEventArgs e);
}
