namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 套接字最近一次操作
    /// </summary>
    public enum SocketOperation
    {
        /// <summary>
        /// 发生错误
        /// </summary>
        Error,

        /// <summary>
        /// 接受连接
        /// </summary>
        Accept,

        /// <summary>
        /// 连接
        /// </summary>
        Connect,

        /// <summary>
        /// 接收
        /// </summary>
        Receive,

        /// <summary>
        /// 发送
        /// </summary>
        Send
    }
}
