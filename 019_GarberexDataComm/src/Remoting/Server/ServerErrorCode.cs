/*
 * Lists server failure reasons covering settings, addresses, limits, contracts, types and service
 * instance creation.
 */
namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 服务错误状态码
    /// </summary>
    public enum ServerErrorCode
    {
        /// <summary>
        /// Values are implicit from zero, so reordering members changes numeric codes.
        /// </summary>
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
