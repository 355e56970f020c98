namespace Garberex.Data
{
    /// <summary>
    /// 表示向数据库复制或插入数据行后计算行数的方法。
    /// </summary>
    /// <param name="rowsCopied">已经插入的行数。</param>
    /// <returns>计算返回一个值指定复制是否继续。</returns>
    public delegate bool RowsCopiedDelegate(long rowsCopied);
}
