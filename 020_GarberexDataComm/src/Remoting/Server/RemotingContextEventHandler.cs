/*
 * Event handler signature taking the sender and a RemotingContextEventArgs instance.
 */
namespace Garberex.DataComm.Remoting.Server
{
    public delegate void RemotingContextEventHandler(object sender, RemotingContextEventArgs e);
}
