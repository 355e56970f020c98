/*
 * Event handler signature taking the sender and a ClientFailedEventArgs instance.
 */
namespace Garberex.DataComm.Remoting.Server
{
    public delegate void ClientFailedEventHandler(object sender, ClientFailedEventArgs e);
}
