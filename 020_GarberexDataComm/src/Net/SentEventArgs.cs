using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 表示数据已发送的EventArgs
    /// </summary>
    public class SentEventArgs : SocketExceptionEventArgs
    {
        /// <summary>
        /// 已发送的数据长度
        /// </summary>
        private int _SentLength;
        /// <summary>
        /// 是否发送成功
        /// </summary>
        private bool _IsSucceed;
        /// <summary>
        /// 用户Tag
        /// </summary>
        private object _Tag;

        /// <summary>
        /// 已发送的数据长度
        /// </summary>
        public int SentLength
        {
            get
            {
                return _SentLength;
            }
        }
        /// <summary>
        /// 发送是否成功
        /// </summary>
        public bool IsSucceed
        {
            get
            {
                return _IsSucceed;
            }
        }
        /// <summary>
        /// 用户Tag
        /// </summary>
        public object Tag
        {
            get
            {
                return _Tag;
            }
            set
            {
                _Tag = value;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="toSocket">Socket</param>
        /// <param name="sentLength">已发送的数据长度</param>
        /// <param name="tag">用户Tag</param>
        /// <param name="exception">异常</param>
        public SentEventArgs(Socket toSocket, int sentLength, object tag, Exception exception)
            : base(toSocket, exception)
        {
            // sentLength is -1 when the send never started or when EndSendTo threw.
            _SentLength = sentLength;
            // Success is inferred only from the absence of an exception.
            _IsSucceed = (exception == null);
            _Tag = tag;
        }
    }
}
