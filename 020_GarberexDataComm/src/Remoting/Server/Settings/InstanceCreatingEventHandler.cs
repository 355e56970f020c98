/*
 * Event handler signature taking the sender and an InstanceCreatingEventArgs instance.
 */
namespace Garberex.DataComm.Remoting.Server.Settings
{
    public delegate void InstanceCreatingEventHandler(object sender, InstanceCreatingEventArgs e);
}
