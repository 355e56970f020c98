namespace Garberex.Data
{
    /// <summary>
    /// 表示处理数据实体更改事件的方法。
    /// </summary>
    /// <param name="sender">该事件的源。</param>
    /// <param name="e">包含事件数据的 <see cref="EntityChangedEventArgs"/>。</param>
    public delegate void EntityChangedEventHandler(object sender, EntityChangedEventArgs e);
}
