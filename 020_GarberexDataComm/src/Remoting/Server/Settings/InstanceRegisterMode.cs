/*
 * Instance register modes; Default is value 0, so an unset field holds it.
 */
namespace Garberex.DataComm.Remoting.Server.Settings
{
    public enum InstanceRegisterMode
    {
        Default,
        Call,
        Global,
        Custom
    }
}
