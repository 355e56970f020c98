using System.Net.Sockets;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 用指定方式传送消息的公共语言协议。
    /// </summary>
    public enum ProtocolMode
    {
        /// <summary>
        /// 传输控制协议。
        /// </summary>
        Tcp = ProtocolType.Tcp,
        /// <summary>
        /// 用户数据报协议。
        /// </summary>
        Udp = ProtocolType.Udp
    }
}
