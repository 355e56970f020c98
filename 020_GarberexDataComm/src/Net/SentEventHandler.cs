namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 发送后触发事件句柄
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void SentEventHandler(object sender, SentEventArgs e);
}
