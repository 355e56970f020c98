using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 套接字异常事件委托。
    /// </summary>
    public delegate void AsyncSocketExceptionEventHandler(object sender, AsyncSocketExceptionEventArgs e);
    /// <summary>
    /// 套接字接收数据事件委托。
    /// </summary>
    public delegate void AsyncSocketReceiveEventHandler(object sender, AsyncSocketReceiveEventArgs e);
    /// <summary>
    /// 套接字发送数据事件委托。
    /// </summary>
    public delegate void AsyncSocketSendEventHandler(object sender, AsyncSocketSendEventArgs e);
    /// <summary>
    /// 指示监听套接字的事件委托。
    /// </summary>
    public delegate void AsyncSocketServerEventHandler(object sender, AsyncSocketServerEventArgs e);
}
