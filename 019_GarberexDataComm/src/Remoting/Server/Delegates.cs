/*
 * Declares four event handler delegate types for the server namespace, each pairing a sender with
 * its own event-args type.
 */
namespace Garberex.DataComm.Remoting.Server
{
    public delegate void ClientInvokedEventHandler(object sender, ClientInvokedEventArgs e);
    public delegate void ClientFailedEventHandler(object sender, ClientFailedEventArgs e);
    public delegate void ServerEventHandler(object sender, ServerEventArgs e);
    public delegate void RemotingContextEventHandler(object sender, RemotingContextEventArgs e);
}
