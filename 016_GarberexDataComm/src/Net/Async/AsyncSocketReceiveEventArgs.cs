/*
 * Event data for one received message or one chunk of a message. Internal code fills it through
 * SetBuffer and _SocketBase, and handlers read the bytes back as a string, as an int plus a
 * string, or as a deserialized entity. Offset and Count mark a slice of a buffer that may be
 * larger than the message.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Garberex.DataComm.Net.Async;


public class AsyncSocketReceiveEventArgs : AsyncSocketEventArgs
{
    private ReceiveMode _Mode;
    private int _TotalLength;
    private int _ReadLength;
    private byte[] _Buffer;
    private int _Offset;
    private int _Count;
    internal AsyncSocketBase _SocketBase;
    public ReceiveMode Mode => _Mode;
    public int TotalLength => _TotalLength;
    public int ReadLength => _ReadLength;
    public byte[] Buffer => _Buffer;
    public int Offset => _Offset;
    public int Count => _Count;

    /// <summary>
    /// True when this slice holds the whole message, as the four-argument SetBuffer sets total,
    /// read and count to the same value.
    /// </summary>
    public bool IsFirstTime => _TotalLength == _Count;
    /// <summary>
    /// True when ReadLength has reached TotalLength, for example total 10 with read 10, but not
    /// with read 7.
    /// </summary>
    public bool IsCompleted => _TotalLength == _ReadLength;

    public AsyncSocketReceiveEventArgs(SocketAsyncEventArgs asyncEventArgs) : base(asyncEventArgs)
    {
    }

    internal void SetBuffer(ReceiveMode mode, byte[] buffer, int offset, int count)
    {
        SetBuffer(mode, count, count, buffer, offset, count);
    }
    internal void SetBuffer(ReceiveMode mode, int totalLength, int readLength, byte[] buffer, int offset, int count)
    {
        _Mode = mode;
        _TotalLength = totalLength;
        _ReadLength = readLength;
        _Buffer = buffer;
        _Offset = offset;
        _Count = count;
    }

    /// <summary>
    /// Works only in Full mode and throws if _SocketBase is null; it reads a leading four-byte
    /// integer, then decodes the other _Count - 4 bytes with the socket's DefaultEncoding.
    /// </summary>
    public void GetValue(out int intValue, out string stringValue)
    {
        if (_SocketBase == null) throw new ArgumentNullException("AsyncSocketbase");
        if (_Mode != ReceiveMode.Full) throw new NotSupportedException("当前方法仅支持 Garberex.DataComm.Net.Async.MessageReceiveMode.Full 模式。");

        int offset = _Offset;
        intValue = BufferConvert.ReadInt32(_Buffer, ref offset);
        stringValue = _SocketBase.DefaultEncoding.GetString(_Buffer, offset, _Count - 4);
    }
    public string GetString()
    {
        return _SocketBase.DefaultEncoding.GetString(_Buffer, _Offset, _Count);
    }
    public TEntity GetEntity<TEntity>()
    {
        // The MemoryStream wraps the slice without copying it, and a failed read rethrows the
        // formatter's exception.
        var result = AsyncSocketBase.DefaultFormatter.Read<TEntity>(new MemoryStream(_Buffer, _Offset, _Count));
        if (result.IsFailed) throw result.Exception;
        return result.Value;
    }
    /// <summary>
    /// Drops the socket and buffer references; after this, GetValue throws until the fields are set
    /// again.
    /// </summary>
    public void Clear()
    {
        _SocketBase = null;
        _Buffer = null;
    }
}
