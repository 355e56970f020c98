namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 委托 - 异步套接字接收事件。
    /// </summary>
    /// <param name="sender">异步套接字接收事件的来源对象。</param>
    /// <param name="e">异步套接字接收事件参数。</param>
    public delegate void AsyncSocketReceiveEventHandler(object sender, AsyncSocketReceiveEventArgs e);
}
