/*
 * Event data for socket events: the base carries the Socket, ReceivedEventArgs adds the received
 * bytes, and ReceivingEventArgs adds a writable KeepBuffer flag that starts as true, so it stays
 * true unless a handler sets it.
 */
using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net;





public class SocketEventArgs : EventArgs
{ 
    private Socket _Socket;
    public Socket Socket { get => _Socket; }
    public SocketEventArgs(Socket socket)
    {
        this._Socket = socket;
    }
}

public class ReceivedEventArgs : SocketEventArgs
{
    private byte[] _Data;
    public byte[] Data { get => _Data; }
    public ReceivedEventArgs(Socket fromSocket, byte[] data) : base(fromSocket)
    {
        _Data = data;
    }
}

public class ReceivingEventArgs : ReceivedEventArgs
{
    private bool _KeepBuffer = true;
    public bool KeepBuffer { get => _KeepBuffer; set => _KeepBuffer = value; }
    public ReceivingEventArgs(Socket fromSocket, byte[] data) : base(fromSocket, data)
    {
    }
}
