/*
 * Remoting message kinds, implicitly numbered from zero in declaration order.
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
