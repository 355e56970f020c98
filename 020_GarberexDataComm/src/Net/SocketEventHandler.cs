namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 套接字事件句柄
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void SocketEventHandler(object sender, SocketEventArgs e);
}
