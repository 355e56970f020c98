/*
 * Event data that pairs a socket with an exception; SentEventArgs adds the sent byte count, a
 * caller Tag and a success flag.
 */
using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net;

public class SocketExceptionEventArgs : SocketEventArgs
{
    private Exception _Exception;

    public virtual Exception Exception { get => _Exception; }

    public SocketExceptionEventArgs(Socket socket, Exception exception) : base(socket)
    {
        _Exception = exception;
    }
}

public class SentEventArgs : SocketExceptionEventArgs
{
    private int _SentLength;
    private bool _IsSucceed;
    private object _Tag;

    public int SentLength => _SentLength;
    public bool IsSucceed => _IsSucceed;
    public object Tag { get => _Tag; set => _Tag = value; }

    public SentEventArgs(Socket toSocket, int sentLength, object tag, Exception exception) : base(toSocket, exception)
    {
        _SentLength = sentLength;
        // Success depends only on the exception: any non-null exception marks the send as failed,
        // whatever SentLength holds.
        _IsSucceed = exception == null;
        _Tag = tag;
    }
}
