namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// 错误码
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// DefaultError is the only negative value, so failures other than Success can be told from
        /// the specific codes below, which are all positive.
        /// </summary>
        DefaultError = -1,
        Success = 0,
        /// <summary>
        /// 无效的服务地址
        /// </summary>
        InvalidAddress = 1,
        /// <summary>
        /// 未注册服务契约
        /// </summary>
        UnfoundContract = 2,
        /// <summary>
        /// 无效的安全证书
        /// </summary>
        InvalidCertificate = 3,
        /// <summary>
        /// 未注册服务函数
        /// </summary>
        UnfoundMethod = 4,
    }
}
