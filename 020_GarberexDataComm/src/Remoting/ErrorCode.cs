namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// 远程调用服务端返回错误代码
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// 未知错误,可能为主机关闭或网络错误。
        /// </summary>
        DefaultError = -1,

        /// <summary>
        /// 远程调用成功
        /// </summary>
        Success,

        /// <summary>
        /// 服务终结点地址无效,可能为主机上不存在此服务。
        /// </summary>
        InvalidAddress,

        /// <summary>
        /// 服务终结点地址所标识的服务不支持请求的契约。服务终结点地址可能无效。
        /// </summary>
        UnfoundContract,

        /// <summary>
        /// 服务终结点地址所标识的服务尚未通过安全身份验证
        /// </summary>
        InvalidCertificate,

        /// <summary>
        /// 没有任何参与方法调用的服务契约成员匹配给定的名称或参数，可能为调用的方法在契约中不存在。
        /// </summary>
        UnfoundMethod
    }
}
