using System;
using System.Text;
using System.Net.Sockets;
using System.IO;
using Garberex;
using Garberex.Serialization;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步 Socket 事件参数。
    /// </summary>
    public class AsyncSocketEventArgs : EventArgs
    {
        private object _Tag;
        /// <summary>
        /// 获取或设置一个用户自定义的状态对象。
        /// </summary>
        public object Tag { get => _Tag; set => _Tag = value; }

        /// <summary>
        /// 表示异步套接字操作的类。
        /// </summary>
        protected SocketAsyncEventArgs _AsyncEventArgs;

        /// <summary>
        /// 获取操作的异步套接字状态。
        /// </summary>
        public SocketAsyncEventArgs AsyncEventArgs { get { return _AsyncEventArgs; } internal set { _AsyncEventArgs = value; } }

        /// <summary>
        /// 获取操作的异步 Socket。
        /// </summary>
        public Socket Socket { get { return _AsyncEventArgs == null ? null : _AsyncEventArgs.AcceptSocket; } }

        /// <summary>
        /// 初始化 AsyncSocketEventArgs 类的新实例。
        /// </summary>
        /// <param name="asyncEventArgs"> Socket 异步状态实体。</param>
        public AsyncSocketEventArgs(SocketAsyncEventArgs asyncEventArgs)
        {
            this._AsyncEventArgs = asyncEventArgs;
        }

    }

    /// <summary>
    /// AsyncSocketBase 类的异步接收数据的事件参数。
    /// </summary>
    public class AsyncSocketReceiveEventArgs : AsyncSocketEventArgs
    {

        /// <summary>
        /// 获取当前数据包类型。
        /// </summary>
        public ReceiveMode Mode { get { return _Mode; } }

        /// <summary>
        /// 获取当前数据包的总长度。
        /// </summary>
        public int TotalLength { get { return _TotalLength; } }
        /// <summary>
        /// 获取当前数据包已接收的长度。
        /// </summary>
        public int ReadLength { get { return _ReadLength; } }

        /// <summary>
        /// 获取接收到数据的缓冲区。
        /// </summary>
        public byte[] Buffer { get { return _Buffer; } }
        /// <summary>
        /// 获取接收到数据的缓冲区中的偏移量。
        /// </summary>
        public int Offset { get { return _Offset; } }
        /// <summary>
        /// 获取接收到的字节数。
        /// </summary>
        public int Count { get { return _Count; } }

        /// <summary>
        /// 获取是否是首次接收到数据。
        /// </summary>
        public bool IsFirstTime { get { return _ReadLength == _Count; } }
        /// <summary>
        /// 获取要发送的数据是否全部接收。
        /// </summary>
        public bool IsCompleted { get { return _TotalLength == _ReadLength; } }

        /// <summary>
        /// 获取数据来源终结点。
        /// </summary>
        public IRemote Remote { get { return _Remote; } }

        private ReceiveMode _Mode;
        private int _TotalLength;
        private int _ReadLength;
        private byte[] _Buffer;
        private int _Offset;
        private int _Count;
        private IRemote _Remote;
        /// <summary>
        /// This is set on every raise. GetValue and GetString need it for DefaultEncoding, and
        /// Clear resets it.
        /// </summary>
        internal AsyncSocketBase _SocketBase;

        /// <summary>
        /// 初始化 AsyncSocketReceiveEventArgs 类的新实例。
        /// </summary>
        /// <param name="asyncEventArgs">表示异步套接字操作的类。</param>
        public AsyncSocketReceiveEventArgs(SocketAsyncEventArgs asyncEventArgs)
            : base(asyncEventArgs) { }

        /// <summary>
        /// 授命接收器数据缓冲区。
        /// </summary>
        /// <param name="mode">数据接收模式。</param>
        /// <param name="buffer">存储数据的缓冲区。</param>
        /// <param name="offset">相对于缓冲区开始的偏移量。</param>
        /// <param name="count">要接收的最大数据量。</param>
        internal void SetBuffer(ReceiveMode mode, byte[] buffer, int offset, int count, IRemote remote)
        {
            // Total and read length both equal count, so IsFirstTime and IsCompleted are true for
            // whole messages.
            SetBuffer(mode, count, count, buffer, offset, count, remote);
        }

        /// <summary>
        /// 授命接收器数据缓冲区。
        /// </summary>
        /// <param name="mode">数据接收模式。</param>
        /// <param name="totalLength">总共要接收的数据量。</param>
        /// <param name="readLength">已接收的数据量。</param>
        /// <param name="buffer">存储数据的缓冲区。</param>
        /// <param name="offset">相对于缓冲区开始的偏移量。</param>
        /// <param name="count">要接收的最大数据量。</param>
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
        /// 读取数据模式为 MessageReceiveMode.Full 的数据。
        /// </summary>
        /// <param name="intValue">包含需要的整形值。</param>
        /// <param name="stringValue">包含需要的字符串。</param>
        /// <exception cref="System.ArgumentNullException">AsyncSocketbase</exception>
        /// <exception cref="System.NotSupportedException">当前方法仅支持 Garberex.DataComm.Net.Async.MessageReceiveMode.Full 模式。</exception>
        public void GetValue(out int intValue, out string stringValue)
        {
            // After Clear this throws, because the encoding comes from the socket object.
            if (_SocketBase == null) throw new ArgumentNullException("AsyncSocketbase");
            if (_Mode != ReceiveMode.Full) throw new NotSupportedException("当前方法仅支持 Garberex.DataComm.Net.Async.MessageReceiveMode.Full 模式。");

            int offset = _Offset;
            // ReadInt32 advances offset by 4, and the remaining Count - 4 bytes are the text. With
            // Count 10, that is an int plus 6 bytes of text. A Count below 4 makes GetString
            // throw.
            intValue = BufferConvert.ReadInt32(_Buffer, ref offset);
            stringValue = _SocketBase.DefaultEncoding.GetString(_Buffer, offset, _Count - 4);
        }
        /// <summary>
        /// 将数据包内容解码成一个字符串。
        /// </summary>
        public string GetString()
        {
            return GetString(_Offset, _Count);
        }
        /// <summary>
        /// 将数据包内容解码成一个字符串。
        /// </summary>
        /// <param name="offset">开始的偏移量。</param>
        /// <param name="count">要解码的字节数。</param>
        public string GetString(int offset, int count)
        {
            // offset is absolute within Buffer, not relative to Offset.
            return _SocketBase.DefaultEncoding.GetString(_Buffer, offset, count);
        }

        /// <summary>
        /// 将数据包内容解码成一个指定的对象。
        /// </summary>
        /// <typeparam name="TEntity">要反序列化的类型。</typeparam>
        public TEntity GetEntity<TEntity>()
        {
            // The stream wraps the existing array without copying. A failed read rethrows the
            // serializer's exception.
            var ret = AsyncSocketBase.DefaultFormatter.Read<TEntity>(new MemoryStream(_Buffer, _Offset, _Count));
            if (ret.IsFailed) throw ret.Exception;
            return ret.Value;
        }

        /// <summary>
        /// 清理接收器数据缓冲区。
        /// </summary>
        public void Clear()
        {
            // Only references are dropped; Mode and the lengths keep their values.
            this._Remote = null;
            this._SocketBase = null;
            this._Buffer = null;
        }
    }
}
