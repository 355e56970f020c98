using System.Net.Sockets;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 接收事件委托。
    /// </summary>
    public delegate void ReceivedEventHandler(object sender, ReceivedEventArgs e);
    /// <summary>
    /// 正在接收事件委托。
    /// </summary>
    public delegate void ReceivingEventHandler(object sender, ReceivedEventArgs e);
    /// <summary>
    /// 发送事件委托。
    /// </summary>
    public delegate void SentEventHandler(object sender, SentEventArgs e);
    /// <summary>
    /// 触发连接事件委托。
    /// </summary>
    public delegate void SocketEventHandler(object sender, SocketEventArgs e);
    /// <summary>
    /// 网络异常事件委托。
    /// </summary>
    public delegate void SocketExceptionEventHandler(object sender, SocketExceptionEventArgs e);
}
