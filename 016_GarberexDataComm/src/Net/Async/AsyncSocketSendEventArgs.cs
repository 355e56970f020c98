/*
 * Event data for a finished send: SendLength is set internally, and UserToken reads straight
 * through to the wrapped SocketAsyncEventArgs.
 */
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async;

public class AsyncSocketSendEventArgs : AsyncSocketEventArgs
{
    private int _SendLength;
    public int SendLength { get => _SendLength; internal set => _SendLength = value; }
    public object UserToken { get => _AsyncEventArgs.UserToken; }

    public AsyncSocketSendEventArgs(SocketAsyncEventArgs asyncEventArgs) : base(asyncEventArgs)
    {
    }
}
