/*
 * Event handler signature taking the sender and a ServerEventArgs instance.
 */
namespace Garberex.DataComm.Remoting.Server
{
    public delegate void ServerEventHandler(object sender, ServerEventArgs e);
}
