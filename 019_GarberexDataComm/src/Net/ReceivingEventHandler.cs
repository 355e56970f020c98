namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 委托 - 接收中事件。
    /// </summary>
    /// <param name="sender">接收中的来源对象。</param>
    /// <param name="e">可序列化的类数组。</param>
    public delegate void ReceivingEventHandler(object sender, ReceivedEventArgs e);
}
