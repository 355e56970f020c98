namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步系统套接字发生错误时触发的事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void AsyncSocketExceptionEventHandler(object sender, AsyncSocketExceptionEventArgs e);
}
