/*
 * Defines the per-operation state passed through asynchronous socket calls. ReceiveStateObject
 * collects one received chunk per Add, holding a single chunk in a field and switching to a list
 * once a second chunk arrives. MergeBytes then concatenates the chunks into one message and resets
 * for the next. SendStateObject carries the unpadded payload and an optional per-send Sent handler
 * that can replace the owner's Sent event.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 包装字节数组
    /// </summary>
    public class BufferPackage
    {
        /// <summary>
        /// 偏移量
        /// </summary>
        public int Offset;
        /// <summary>
        /// 字节数组
        /// </summary>
        public byte[] Buffer;
        /// <summary>
        /// 长度
        /// </summary>
        public int Length;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <param name="count">长度</param>
        public BufferPackage(byte[] buffer, int count)
            : this(buffer, 0, count)
        {
        }

        /// <summary>
        /// Holds references, not copies; Offset is recorded, but MergeBytes copies from index 0.
        /// </summary>
        public BufferPackage(byte[] buffer, int offset, int count)
        {
            Buffer = buffer;
            Offset = offset;
            Length = count;
        }
    }

    /// <summary>
    /// Socket的异步状态
    /// </summary>
    public abstract class SocketStateObjectBase
    {
        /// <summary>
        /// 远程Socket
        /// </summary>
        public readonly Socket RemoteSocket;
        /// <summary>
        /// 缓存数据包
        /// </summary>
        public byte[] Buffer;
        /// <summary>
        /// User object passed into SentEventArgs by SendStateObject.RaiseSent and SocketBase.
        /// </summary>
        public object Tag;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="remoteSocket">作为自变量传递给 System.AsyncCallback 委托方法的 Socket对象</param>
        public SocketStateObjectBase(Socket remoteSocket)
        {
            if (remoteSocket == null) throw new System.ArgumentNullException("remoteSocket");
            RemoteSocket = remoteSocket;
        }
    }

    /// <summary>
    /// 与接收数据有关的Socket的异步状态
    /// </summary>
    public class ReceiveStateObject : SocketStateObjectBase
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="remoteSocket">作为自变量传递给System.AsyncCallback委托方法的Socket对象</param>
        public ReceiveStateObject(Socket remoteSocket)
            : base(remoteSocket)
        {

        }

        /// <summary>
        /// 缓存数据及其长度的集合
        /// </summary>
        private List<BufferPackage> _bufferPackageLists;
        /// <summary>
        /// Holds the only chunk while a message has exactly one; it becomes null once a second
        /// chunk moves it into the list.
        /// </summary>
        private BufferPackage _firstPackage;

        /// <summary>
        /// True once the list holds two or more chunks, so later Adds append directly; MergeBytes
        /// clears it.
        /// </summary>
        private bool isInited = false;
        /// <summary>
        /// 添加缓存数据长度
        /// </summary>
        /// <param name="length">长度</param>
        public void Add(int length)
        {
            // Records the current Buffer, so the caller must give Buffer a new array before the
            // next receive, as SocketBase.BeginReceive does.
            BufferPackage item = new BufferPackage(this.Buffer, length);
            if (isInited)
            {
                _bufferPackageLists.Add(item);
            }
            else
            {
                if (_firstPackage == null)
                {
                    _firstPackage = item;
                }
                else
                {
                    if (_bufferPackageLists == null)
                    {
                        // Chunks of 8192, 8192 and 100 bytes end with three packages here: the
                        // first call set _firstPackage, and the second moved it into the list.
                        _bufferPackageLists = new List<BufferPackage>(7);
                        _bufferPackageLists.Add(_firstPackage);
                        _firstPackage = null;
                    }
                    _bufferPackageLists.Add(item);
                    isInited = true;
                }
            }
        }

        /// <summary>
        /// 合并缓存数据
        /// </summary>
        public byte[] MergeBytes()
        {
            // At least one Add must precede each call, because the single-chunk path reads
            // _firstPackage.
            isInited = false;
            byte[] buffer;
            if (_bufferPackageLists == null)
            {
                // A lone chunk is copied as it is, without the padding check, so a one-byte zero
                // chunk is returned as that byte.
                buffer = new byte[_firstPackage.Length];
                System.Array.Copy(_firstPackage.Buffer, buffer, _firstPackage.Length);

                _firstPackage.Buffer = null;
                _firstPackage = null;

                return buffer;
            }

            int length = _bufferPackageLists.Count;
            int lastIndex = length - 1;
            BufferPackage package = _bufferPackageLists[lastIndex];

            long totalLength;
            // Buffer is still the array from the last Add, so Buffer[0] is the last chunk's first
            // byte. A one-byte zero chunk is the sender's padding and is left out: 8192, 8192 and
            // 1 give lastIndex 2 and totalLength 16384.
            if (package.Length == 1 && Buffer[0] == 0)
            {
                package.Buffer = null;
                length--;
                totalLength = lastIndex * SocketBase.DefaultBufferLength;
            }
            else
                totalLength = lastIndex * Garberex.DataComm.Net.SocketBase.DefaultBufferLength + package.Length;

            buffer = new byte[totalLength];

            long index = 0;
            // The result is sized on the assumption that every chunk but the last is exactly
            // DefaultBufferLength long; the copy uses each package's own Length.
            for (int i = 0; i < length; i++)
            {
                package = _bufferPackageLists[i];
                System.Array.Copy(package.Buffer, 0, buffer, index, package.Length);

                index += package.Length;
                package.Buffer = null;
            }

            // Dropping the list returns the object to its empty state for the next message.
            _bufferPackageLists.Clear();
            _bufferPackageLists = null;

            return buffer;
        }
    }

    /// <summary>
    /// 与发送数据有关的Socket的异步状态
    /// </summary>
    public class SendStateObject : SocketStateObjectBase
    {
        /// <summary>
        /// 发送数据后引发的事件
        /// </summary>
        public event SentEventHandler Sent;
        /// <summary>
        /// 引发本对象的发送事件后，是否还引发原始的发送事件
        /// </summary>
        public bool RaiseSourceSentEvent = false;

        /// <summary>
        /// 引发发送事件
        /// </summary>
        /// <param name="sentLength">发送数据的长度</param>
        /// <param name="exception">异常</param>
        /// <returns>是否引发原始的发送事件</returns>
        public bool RaiseSent(int sentLength, System.Exception exception)
        {
            if (Sent != null)
            {
                Sent(this, new SentEventArgs(this.RemoteSocket, sentLength, this.Tag, exception));
                // With a per-send handler attached, the owner's Sent event is raised only when
                // RaiseSourceSentEvent is true, which defaults to false.
                return RaiseSourceSentEvent;
            }
            return true;
        }


        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="remoteSocket">作为自变量传递给System.AsyncCallback委托方法的Socket对象</param>
        /// <param name="data">发送的数据</param>
        public SendStateObject(Socket remoteSocket, byte[] data)
            : this(remoteSocket, data, null)
        {
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="remoteSocket">作为自变量传递给System.AsyncCallback委托方法的Socket对象</param>
        /// <param name="data">发送的数据</param>
        /// <param name="tag">用户Tag</param>
        public SendStateObject(Socket remoteSocket, byte[] data, object tag)
            : base(remoteSocket)
        {
            // Buffer holds the payload as given; SocketBase pads a copy at send time.
            if (data == null) throw new System.ArgumentNullException("data");
            Buffer = data;
            Tag = tag;
        }
    }
}
