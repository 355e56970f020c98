namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 套接字异步操作类型枚举。
    /// </summary>
    public enum SocketOperation : int
    {
        /// <summary>
        /// 套接字操作错误。
        /// </summary>
        Error = 0,

        /// <summary>
        /// 套接字接收连接操作。
        /// </summary>
        Accept = 1,

        /// <summary>
        /// 套接字连接到远程主机操作。
        /// </summary>
        Connect = 2,

        /// <summary>
        /// 套接字读取数据操作。
        /// </summary>
        Receive = 3,
        
        /// <summary>
        /// 套接字发送数据操作。
        /// </summary>
        Send = 4,
    }
}
