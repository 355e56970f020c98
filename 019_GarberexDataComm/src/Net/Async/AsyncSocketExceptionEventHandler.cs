namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 委托 - 异步套接字异常事件。
    /// </summary>
    /// <param name="sender">异步套接字异常事件的来源对象。</param>
    /// <param name="e">异步套接字异常事件参数。</param>
    public delegate void AsyncSocketExceptionEventHandler(object sender, AsyncSocketExceptionEventArgs e);
}
