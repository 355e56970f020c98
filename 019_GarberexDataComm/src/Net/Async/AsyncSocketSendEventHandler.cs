namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 委托 - 异步套接字发送事件。
    /// </summary>
    /// <param name="sender">异步套接字发送事件的来源对象。</param>
    /// <param name="e">异步套接字发送事件参数。</param>
    public delegate void AsyncSocketSendEventHandler(object sender, AsyncSocketSendEventArgs e);
}
