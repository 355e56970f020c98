namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// 远程通讯错误代码。
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// 发生内部异常。
        /// </summary>
        DefaultError = -1,
        /// <summary>
        /// 通讯成功。
        /// </summary>
        Success,
        /// <summary>
        /// 无效指定节点地址。
        /// </summary>
        InvalidAddress,
        /// <summary>
        /// 请求的契约不被当前节点支持。
        /// </summary>
        UnfoundContract,
        /// <summary>
        /// 无效来宾标识。
        /// </summary>
        InvalidCertificate,
        /// <summary>
        /// 契约中不包含要调用的方法。
        /// </summary>
        UnfoundMethod
    }
}
