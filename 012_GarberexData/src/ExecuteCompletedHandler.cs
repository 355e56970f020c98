namespace Garberex.Data
{
    /// <summary>
    /// 表示执行记录集时处理数据业务逻辑的方法。
    /// </summary>
    /// <param name="commandIndex">一个以整数形成对的命令编号。在 <see cref="ExecuteNoQuery"/> 及带有 <see cref="ExecuteType"/> 参数方法中可用。
    /// 在执行记录集时可说明命令在数据库命令列表（<see cref="ExecuteCommandCollection"/>）中的位置。</param>
    /// <param name="command">传递的数据库命令。</param>
    /// <returns>如果返回值为 true 则表示已处理完成并停止后续操作，否则为 false。</returns>
    public delegate bool ExecuteCompletedHandler(int commandIndex, ExecuteCommand command);
}
