namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 数据接收模式枚举。
    /// </summary>
    public enum ReceiveMode : int
    {
        /// <summary>
        ///  接收处理模式 - 保持接收状态，直到客户端退出或发生异常。
        /// </summary>
        None = 0,

        /// <summary>
        /// 接收处理模式 - 保持接收状态，直到客户端退出或发生异常后结束。
        /// </summary>
        Full = 1,

        /// <summary>
        /// 接收处理模式 - 只接收一次。
        /// </summary>
        Once = 2,
    }
}
