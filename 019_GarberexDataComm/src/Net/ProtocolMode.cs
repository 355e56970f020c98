namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 通信协议枚举
    /// </summary>
    public enum ProtocolMode : int
    {
        /// <summary>
        /// TCP 协议
        /// </summary>
        Tcp = 6,

        /// <summary>
        /// UDP 协议
        /// </summary>
        Udp = 17,
    }
}
