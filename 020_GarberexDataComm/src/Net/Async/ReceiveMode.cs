namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 接受方式
    /// </summary>
    public enum ReceiveMode
    {
        /// <summary>
        /// 不接受
        /// </summary>
        None,

        /// <summary>
        /// 持续接受
        /// </summary>
        Full,

        /// <summary>
        /// 只接受一次
        /// </summary>
        Once
    }
}
