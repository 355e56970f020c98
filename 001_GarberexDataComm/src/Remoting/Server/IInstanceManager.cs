using Garberex.DataComm.Remoting.Server.Settings;

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 客户端连接失败事件。
    /// </summary>
    public delegate void ClientFailedEventHandler(object sender, ClientFailedEventArgs e);
    /// <summary>
    /// 客户端已调用事件。
    /// </summary>
    public delegate void ClientInvokedEventHandler(object sender, ClientInvokedEventArgs e);
}
