/*
 * Internal set of message kinds used within this remoting assembly.
 */
namespace Garberex.DataComm.Remoting
{
    internal enum MessageType
    {
        TerminateConnection,
        MethodInvocation,
        ReturnValues,
        UnknownMethod,
        ThrowException,
        SyncContract,
    }
}
