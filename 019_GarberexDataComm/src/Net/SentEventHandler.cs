namespace Garberex.DataComm.Net
{
    /// <summary>
    /// 委托 - 已发送事件。
    /// </summary>
    /// <param name="sender">已发送的来源对象。</param>
    /// <param name="e">套接字事件参数。</param>
    public delegate void SentEventHandler(object sender, SentEventArgs e);
}
