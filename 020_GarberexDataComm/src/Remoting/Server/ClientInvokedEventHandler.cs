/*
 * Event handler signature taking the sender and a ClientInvokedEventArgs instance.
 */
namespace Garberex.DataComm.Remoting.Server
{
    public delegate void ClientInvokedEventHandler(object sender, ClientInvokedEventArgs e);
}
