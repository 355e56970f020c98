namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 委托 - 套接字异常事件。
    /// </summary>
    /// <param name="sender">套接字异常事件的来源对象。</param>
    /// <param name="e">套接字异常事件参数。</param>
    public delegate void SocketExceptionEventHandler(object sender, SocketExceptionEventArgs e);
}
