/*
 * Declares the handler delegate type used with InstanceCreatingEventArgs.
 */
namespace Garberex.DataComm.Remoting.Server.Settings
{
    public delegate void InstanceCreatingEventHandler(object sender, InstanceCreatingEventArgs e);
}
