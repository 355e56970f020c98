namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 委托 - 已接收事件。
    /// </summary>
    /// <param name="sender">已接收的来源对象。</param>
    /// <param name="e">可序列化的类数组。</param>
    public delegate void ReceivedEventHandler(object sender, ReceivedEventArgs e);
}
