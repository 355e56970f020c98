/*
 * Base event data that wraps one SocketAsyncEventArgs, which only code inside the assembly can
 * replace, and adds a free Tag slot for caller data.
 */
using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async;

public class AsyncSocketEventArgs : EventArgs
{
    protected SocketAsyncEventArgs _AsyncEventArgs;
    public object Tag { get; set; }
    public SocketAsyncEventArgs AsyncEventArgs { get => _AsyncEventArgs; internal set => _AsyncEventArgs = value; }

    public AsyncSocketEventArgs(SocketAsyncEventArgs asyncEventArgs)
    {
        _AsyncEventArgs = asyncEventArgs;
    }
}
