namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 接收后触发事件句柄
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ReceivedEventHandler(object sender, ReceivedEventArgs e);
}
