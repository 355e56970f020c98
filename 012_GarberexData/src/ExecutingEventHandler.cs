namespace Garberex.Data
{
    /// <summary>
    /// 表示处理数据库操作在执行前执行的事件的方法。
    /// </summary>
    /// <param name="sender">该事件的源。</param>
    /// <param name="e">对于该事件有效的信息。</param>
    public delegate void ExecutingEventHandler(object sender, ExecutingEventArgs e);
}
