/*
 * Splits a stream of socket reads back into framed messages, where each frame is one mode byte, a
 * four-byte length and then that many payload bytes, and a read may cut frames anywhere or join
 * several. ProcessReceiveBuffer is the entry point: it joins stashed short reads, checks the
 * header, records the mode and hands off to OnFullReceive or OnOnceReceive. Both handlers call
 * back into ProcessReceiveBuffer for any bytes left after a frame ends. Full mode gathers the
 * payload into Buffer and raises one event per message, while Once mode raises each chunk as it
 * comes, and bad headers go to RaiseNoneReceive. The fields carry a part-read frame from one call
 * to the next, so calls must come in stream order.
 */
using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async;

/// <summary>
/// <para>处理数据传输粘包情况下的二次解析工具（解析在前面追加了 4 个字节头描述的数据）。内部使用</para> 
/// </summary>
internal class ReceiveTranslater
{
    public readonly AsyncSocketBase OwnerAsyncSocket;
    /// <summary>
    /// Holds the Full-mode payload gathered so far, or the start of a frame shorter than six bytes
    /// while LastMessageLength is 0; it is null between frames.
    /// </summary>
    byte[] Buffer;
    /// <summary>
    /// Payload length from the current frame's header; 0 means no frame is in progress, which makes
    /// ProcessReceiveBuffer read a new header.
    /// </summary>
    int LastMessageLength;
    /// <summary>
    /// Payload bytes already taken for the current frame (copied in Full mode, raised in Once
    /// mode), or the number of stashed header bytes.
    /// </summary>
    int LastReadLength;
    /// <summary>
    /// Mode from the header of the frame in progress, kept so that follow-on reads, which carry no
    /// header, go to the right handler.
    /// </summary>
    ReceiveMode LastMessageReceiveMode;
    public ReceiveTranslater(AsyncSocketBase ownerAsyncSocket)
    {
        OwnerAsyncSocket = ownerAsyncSocket;
    }

    /// <summary>
    /// Full-mode step: with no frame started, it reads the length and either keeps the partial
    /// payload or raises the whole message; otherwise it appends to Buffer. For example, a 10-byte
    /// message whose first read brings 7 payload bytes keeps those 7; a next read of 5 bytes copies
    /// 3, raises all 10 and sends the last 2 back to ProcessReceiveBuffer, which stashes them.
    /// </summary>
    private bool OnFullReceive(SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
    {
        if (LastReadLength == 0)
        {
            int messageLength = BufferConvert.ReadInt32(buffer, ref offset);
            count -= 4;
            if (messageLength > count)
            {
                Buffer = new byte[count];
                Array.Copy(buffer, offset, Buffer, 0, count);
                LastMessageLength = messageLength;
                LastReadLength = count;
                return true;
            }
            Buffer = new byte[messageLength];
            Array.Copy(buffer, offset, Buffer, 0, messageLength);
            FullReceiveCompleted(from, 0, Buffer.Length);

            // Bytes past the end of this message start another frame, so they go back through
            // header parsing.
            if (messageLength < count)
            {
                count -= messageLength;
                return ProcessReceiveBuffer(from, buffer, offset + messageLength, count);
            }
        }
        else
        {
            int lastLength = LastMessageLength - LastReadLength;
            if (lastLength > count)
            {
                EnsureBufferCapacity(LastReadLength + count);
                Array.Copy(buffer, offset, Buffer, LastReadLength, count);
                LastReadLength += count;
                return true;
            }
            EnsureBufferCapacity(LastMessageLength);
            Array.Copy(buffer, offset, Buffer, LastReadLength, lastLength);
            FullReceiveCompleted(from, 0, Buffer.Length);

            if (lastLength != count)
            {
                count -= lastLength;
                return ProcessReceiveBuffer(from, buffer, offset + lastLength, count);
            }
        }
        return true;
    }
    /// <summary>
    /// Grows Buffer by doubling but not past the message length, unless required is larger; the
    /// long cast keeps the doubling from overflowing int. For example, length 100, buffer 10 and
    /// required 15 give max(15, min(100, 20)) = 20.
    /// </summary>
    private void EnsureBufferCapacity(int required)
    {
        if (Buffer.Length >= required) return;
        int capacity = (int)Math.Max(required, Math.Min(LastMessageLength, (long)Buffer.Length * 2));
        Array.Resize(ref Buffer, capacity);
    }
    /// <summary>
    /// Works like OnFullReceive, except that a message that fits whole in this read is raised
    /// straight from the caller's buffer at offset, with no copy.
    /// </summary>
    private bool OnFullReceive2(SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
    {
        if (LastReadLength == 0)
        {
            int messageLength = BufferConvert.ReadInt32(buffer, ref offset);
            count -= 4;
            if (messageLength > count)
            {
                Buffer = new byte[count];
                Array.Copy(buffer, offset, Buffer, 0, count);
                LastMessageLength = messageLength;
                LastReadLength = count;
                return true;
            }
            Buffer = buffer;
            FullReceiveCompleted(from, offset, count);

            if (messageLength < count)
            {
                count -= messageLength;
                return ProcessReceiveBuffer(from, buffer, offset + messageLength, count);
            }
        }
        else
        {
            int lastLength = LastMessageLength - LastReadLength;
            if (lastLength > count)
            {
                EnsureBufferCapacity(LastReadLength + count);
                Array.Copy(buffer, offset, Buffer, LastReadLength, count);
                LastReadLength += count;
                return true;
            }
            EnsureBufferCapacity(LastMessageLength);
            Array.Copy(buffer, offset, Buffer, LastReadLength, lastLength);
            FullReceiveCompleted(from, 0, Buffer.Length);

            if (lastLength != count)
            {
                count -= lastLength;
                return ProcessReceiveBuffer(from, buffer, offset + lastLength, count);
            }
        }
        return true;
    }
    /// <summary>
    /// Raises the finished message before resetting, since the event reads Buffer; zeroing both
    /// lengths afterwards makes the next bytes parse as a new header.
    /// </summary>
    private void FullReceiveCompleted(SocketAsyncEventArgs from, int offset, int count)
    {
        OwnerAsyncSocket.RaiseFullReceive(from, Buffer, offset, count);
        Buffer = null;
        LastMessageLength = 0;
        LastReadLength = 0;
    }

    /// <summary>
    /// Once-mode step: nothing is buffered, and each chunk is raised at once with the message's
    /// total length and the running count read so far. For example, length 10 with 7 payload bytes
    /// raises (10, 7) with 7 bytes; a next read of 5 raises (10, 10) with 3 bytes, resets and
    /// passes the last 2 bytes on.
    /// </summary>
    private bool OnOnceReceive(SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
    {
        int length;
        if (LastReadLength == 0)
        {
            int messageLength = BufferConvert.ReadInt32(buffer, ref offset);
            count -= 4;
            if (messageLength <= count)
            {
                length = messageLength;
            }
            else
            {
                LastMessageLength = messageLength;
                LastReadLength = length = count;
            }
            OwnerAsyncSocket.RaiseOnceReceive(from, messageLength, length, buffer, offset, length);
            if (messageLength == count)
            {
                LastReadLength = 0;
                LastMessageLength = 0;
                return true;
            }

            // Only a frame that ended inside this read leaves bytes to parse; a longer message
            // keeps its state for the next read.
            if (messageLength < count) ProcessReceiveBuffer(from, buffer, offset + length, count - length);
            return true;
        }
        else
        {
            length = LastMessageLength - LastReadLength;
            if (length > count)
            {
                LastReadLength += count;
                OwnerAsyncSocket.RaiseOnceReceive(from, LastMessageLength, LastReadLength, buffer, offset, count);
                return true;
            }
            OwnerAsyncSocket.RaiseOnceReceive(from, LastMessageLength, LastReadLength + length, buffer, offset, length);
            if (length == count)
            {
                LastReadLength = 0;
                LastMessageLength = 0;
                return true;
            }

            // State is cleared before recursing so that the remaining bytes are read as a fresh
            // header.
            LastReadLength = 0;
            LastMessageLength = 0;
            return ProcessReceiveBuffer(from, buffer, offset + length, count - length);
        }
    }
    
    /// <summary>
    /// With no frame in progress, it needs at least six bytes in hand before reading a header, and
    /// it only peeks the length through a copy of the offset, so the handlers read it again. A mode
    /// byte outside Full..Once, or a negative length, raises RaiseNoneReceive with the bytes after
    /// the mode byte and drops stashed state. With a frame in progress, it skips the header and
    /// carries on in the stored mode.
    /// </summary>
    public bool ProcessReceiveBuffer(SocketAsyncEventArgs from, byte[] buffer, int offset, int count)
    {
        const int maxHeadLength = 6;
        byte[] newBuffer;
        
        if (LastMessageLength == 0)
        {
            // An empty read with nothing pending does nothing.
            if (count == 0) return true;
            // Bytes kept from earlier short reads are joined first, so a header split over
            // several reads is kept whole.
            if (LastReadLength > 0)
            {
                newBuffer = new byte[LastReadLength + count];
                Array.Copy(Buffer, 0, newBuffer, 0, LastReadLength);
                Array.Copy(buffer, offset, newBuffer, LastReadLength, count);
                buffer = newBuffer;
                offset = 0;
                count = newBuffer.Length;
                Buffer = null;
                LastReadLength = 0;
            }
            if (count < maxHeadLength)//接收到的长度还不够一个头
            {
                Buffer = new byte[count];
                Array.Copy(buffer, offset, Buffer, 0, count);
                LastReadLength = count;
                return true;
            }
            var mode = buffer[offset++];
            count--;
            if (mode < (byte)ReceiveMode.Full || mode > (byte)ReceiveMode.Once)
            {
                OwnerAsyncSocket.RaiseNoneReceive(from, buffer, offset, count);
                Buffer = null;
                LastReadLength = 0;
                return true;
            }
            int headOffset = offset;
            if (BufferConvert.ReadInt32(buffer, ref headOffset) < 0)
            {
                OwnerAsyncSocket.RaiseNoneReceive(from, buffer, offset, count);
                Buffer = null;
                LastReadLength = 0;
                return true;
            }

            LastMessageReceiveMode = (ReceiveMode)mode;
        }

        // Any stored mode other than Once is handled as Full.
        switch (LastMessageReceiveMode)
        {
            case ReceiveMode.Once:
                return OnOnceReceive(from, buffer, offset, count);
            default:
                return OnFullReceive(from, buffer, offset, count);
        }
    }
}
