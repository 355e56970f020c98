namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 数据通信协议类型
    /// </summary>
    public enum ProtocolMode
    {
        /// <summary>
        /// 传输控制协议
        /// </summary>
        Tcp = 0x06,

        /// <summary>
        /// 用户数据报协议
        /// </summary>
        Udp = 0x11
    }
}
