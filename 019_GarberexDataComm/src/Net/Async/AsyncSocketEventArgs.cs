using System;
using System.Text;
using System.Net.Sockets;
using Garberex;
using Garberex.Serialization;
using System.IO;


namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步 Sockets 通讯过程中的基础事件参数。
    /// </summary>
    /// <remarks>
    /// 此类型可以继承，用于在异步操作过程中传输自定义的数据。
    /// </remarks>
    public class AsyncSocketEventArgs : EventArgs
    {
        protected SocketAsyncEventArgs _AsyncEventArgs;
        public object Tag
        {
            get;
            set;
        }
        /// <summary>
        /// 用于发送/接收数据的异步套接字操作。
        /// </summary>
        public SocketAsyncEventArgs AsyncEventArgs
        {
            get
            {
                return _AsyncEventArgs;
            }
            internal set
            {
                _AsyncEventArgs = value;
            }
        }
        /// <summary>
        /// 用于发送/接收数据的异步套接字。
        /// </summary>
        public Socket Socket
        {
            get
            {
                if (_AsyncEventArgs == null)
                {
                    return null;
                }
                else
                {
                    return _AsyncEventArgs.AcceptSocket;
                }
            }
        }

        public AsyncSocketEventArgs(SocketAsyncEventArgs asyncEventArgs)
        {
            _AsyncEventArgs = asyncEventArgs;
        }
    }

    /// <summary>
    /// 异步 Sockets 通讯过程中引发异常事件参数。
    /// </summary>
    public class AsyncSocketExceptionEventArgs : AsyncSocketEventArgs
    {
        private SocketOperation _Operation;
        private Exception _Exception;
        /// <summary>
        /// 获取在完成 Sockets 操作过程中所发生的操作类型。
        /// </summary>
        public SocketOperation Operation
        {
            get
            {
                return _Operation;
            }
        }
        /// <summary>
        /// 获取错误的异常类型。
        /// </summary>
        public Exception Exception
        {
            get
            {
                return _Exception;
            }
        }
        /// <summary>
        /// 获取是否是由于连接关闭所引发的异常。
        /// </summary>
        public bool IsCloseException
        {
            get
            {
                // This is reference equality, so it is true only for the shared
                // RemoteSocketCloseException instance.
                return _Exception == AsyncSocketBase.RemoteSocketCloseException;
            }
        }

        public AsyncSocketExceptionEventArgs(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
            : base(asyncEventArgs)
        {
            _Operation = operation;
            _Exception = exception;
        }
    }

    /// <summary>
    /// 异步 Sockets 通讯过程中接收数据引发的事件参数。
    /// </summary>
    public class AsyncSocketReceiveEventArgs : AsyncSocketEventArgs
    {
        ReceiveMode _Mode;
        int _TotalLength;
        int _ReadLength;
        byte[] _Buffer;
        int _Offset;
        int _Count;
        IRemote _Remote;
        internal AsyncSocketBase _SocketBase;
        /// <summary>
        /// 获取指示发送/接收此数据的消息控制模式。
        /// </summary>
        /// <remarks>
        /// 该属性指示发送/接收此数据的控制模式。
        /// </remarks>
        public ReceiveMode Mode { get { return _Mode; } }
        /// <summary>
        /// 获取 Buffer 的实际总长度。根据 Mode 属性的值，该属性具有不同的涵义。
        /// 在 Mode 属性值为 ReceiveMode.Once 时，该属性的值指示后续接收的总数据长度。
        /// 在 Mode 属性值为 ReceiveMode.Full 时，该属性的值等于 Count 属性的值。
        /// </summary>
        public int TotalLength { get { return _TotalLength; } }
        /// <summary>
        /// 获取已读取的数据长度。
        /// 在 Mode 属性值为 ReceiveMode.Full 时，该属性的值等于 Count 属性的值。
        /// </summary>
        public int ReadLength { get { return _ReadLength; } }
        /// <summary>
        /// 获取存储的接收数据的缓冲区数组。
        /// </summary>
        public byte[] Buffer { get { return _Buffer; } }
        /// <summary>
        /// 获取存储的接收数据的缓冲区数组的当前偏移量。
        /// </summary>
        public int Offset { get { return _Offset; } }
        /// <summary>
        /// 获取本次接收数据的实际缓冲区长度。
        /// </summary>
        public int Count { get { return _Count; } }
        /// <summary>
        /// 获取一个值，该值指示本次接收是否为第一次接收数据。
        /// </summary>
        public bool IsFirstTime
        {
            get
            {
                // This is true when the bytes in this event equal the length read so far, as with
                // every Full or None event.
                return _ReadLength == _Count;
            }
        }
        /// <summary>
        /// 获取一个值，该值指示本次接收是否已接收到所有数据。
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return _TotalLength == _ReadLength;
            }
        }
        /// <summary>
        /// 获取接收方终结点在连接中的信息。
        /// </summary>
        public IRemote Remote
        {
            get
            {
                return _Remote;
            }
        }

        public AsyncSocketReceiveEventArgs(SocketAsyncEventArgs asyncEventArgs)
            : base(asyncEventArgs)
        {
        }

        /// <summary>
        /// For Full and None modes, the total length and the read length both equal count.
        /// </summary>
        internal void SetBuffer(ReceiveMode mode, byte[] buffer, int offset, int count, IRemote remote)
        {
            this.SetBuffer(mode, count, count, buffer, offset, count, remote);
        }

        internal void SetBuffer(ReceiveMode mode, int totalLength, int readLength, byte[] buffer, int offset, int count, IRemote remote)
        {
            _Mode = mode;
            _TotalLength = totalLength;
            _ReadLength = readLength;
            _Buffer = buffer;
            _Offset = offset;
            _Count = count;
            _Remote = remote;
        }

        /// <summary>
        /// 从缓冲区中获取值。
        /// </summary>
        /// <param name="intValue">返回用于存储 Int32 类型的变量。</param>
        /// <param name="stringValue">返回用于存储 String 类型的变量。</param>
        public void GetValue(out int intValue, out string stringValue)
        {
            if (_SocketBase == null)
            {
                // The owning socket base provides DefaultEncoding. After Clear or RaiseOnceReceive
                // it may be unset.
                throw new ArgumentNullException("AsyncSocketbase");
            }
            // 文本类型: int32 + string(xxx)
            if (_Mode != ReceiveMode.Full)
            {
                throw new NotSupportedException("当前方法仅支持 Garberex.DataComm.Net.Async.MessageReceiveMode.Full 模式。");
            }

            int index = _Offset;
            intValue = BufferConvert.ReadInt32(_Buffer, ref index);
            // The string occupies the Count bytes minus the 4-byte int prefix. Count must be at
            // least 4.
            stringValue = _SocketBase.DefaultEncoding.GetString(_Buffer, index, _Count - 4);
        }

        /// <summary>
        /// 以缓冲区的偏移量和大小获取字符串格式的数据。
        /// </summary>
        public string GetString()
        {
            return this.GetString(_Offset, _Count);
        }

        /// <summary>
        /// 根据 offset 和 count 参数，获取当前缓冲区的数据。
        /// </summary>
        /// <param name="offset">此数据可作为接收数据时的偏移量。</param>
        public string GetString(int offset, int count)
        {
            // The offset is an absolute index into Buffer. It is not relative to Offset.
            return _SocketBase.DefaultEncoding.GetString(_Buffer, offset, count);
        }

        /// <summary>
        /// 根据当前缓冲区以及当前的偏移量和保存的内容长度，获取指定的对象实例。
        /// </summary>
        /// <typeparam name="TEntity">指定要获取值的类型。</typeparam>
        public TEntity GetEntity<TEntity>()
        {
            // Deserialises only the Offset..Offset+Count slice. A failed read rethrows the
            // serializer's exception.
            var result = AsyncSocketBase.DefaultFormatter.Read<TEntity>(new MemoryStream(_Buffer, _Offset, _Count));
            if (result.IsFailed)
            {
                throw result.Exception;
            }
            return result.Value;
        }

        /// <summary>
        /// 清空数据。
        /// </summary>
        public void Clear()
        {
            // Drops references so that the reused args do not hold on to the buffer or the remote.
            _Remote = null;
            _SocketBase = null;
            _Buffer = null;
        }
    }

    /// <summary>
    /// 异步 Sockets 通讯过程中，当发送结束时引发的事件参数。
    /// </summary>
    public class AsyncSocketSendEventArgs : AsyncSocketEventArgs
    {
        private int _SendLength;
        /// <summary>
        /// 获取发送完成的字节总数。
        /// </summary>
        public int SendLength
        {
            get
            {
                return _SendLength;
            }
            internal set
            {
                _SendLength = value;
            }
        }
        /// <summary>
        /// 获取与异步套接字操作关联的用户自定义的对象。
        /// </summary>
        public object UserToken { get { return _AsyncEventArgs.UserToken; } }

        public AsyncSocketSendEventArgs(SocketAsyncEventArgs asyncEventArgs)
            : base(asyncEventArgs)
        {
        }
    }
}
