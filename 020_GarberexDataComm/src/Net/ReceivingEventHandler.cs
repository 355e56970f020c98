namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 接收的时候触发事件句柄
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ReceivingEventHandler(object sender, ReceivedEventArgs e);
}
