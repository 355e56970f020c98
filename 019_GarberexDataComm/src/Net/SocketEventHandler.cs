namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 委托 - 已完结事件。
    /// </summary>
    /// <param name="sender">已完结的来源对象。</param>
    /// <param name="e">套接字事件参数。</param>
    public delegate void SocketEventHandler(object sender, SocketEventArgs e);
}
