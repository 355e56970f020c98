namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 系统套接字发生错误时触发的事件句柄
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void SocketExceptionEventHandler(object sender, SocketExceptionEventArgs e);
}
