/*
 * Public error codes with implicit values 0 through 14 in declaration order, so inserting or
 * reordering members shifts every later numeric value.
 */
namespace Garberex.DataComm.Remoting.Server
{
    public enum ServerErrorCode
    {
        UnfoundApplication,
        SettingInitialized,
        EmptyAttribute,

        InvalidPort,
        InvalidAddress,
        SessionExpiration,
        VersionExpiration,

        MaxConnectionCount,
        MaxReceiveBufferSize,
        ListenBacklog,

        InvalidType,
        InvalidContract,
        InvalidConstructorWithCallMode,
        UnregisteredInstanceCreating,
        NullInstanceCreating,
    }
}
