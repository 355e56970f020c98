/*
 * Kinds of remoting message; members take values 0 through 5 in declaration order.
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
        SyncContract
    }
}
