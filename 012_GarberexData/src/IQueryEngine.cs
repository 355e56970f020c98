namespace Garberex.Data
{
    /// <summary>
    /// 表示一个查询引擎。
    /// </summary>
    public interface IQueryEngine
    {
    }

    /// <summary>
    /// 表示值为 TValue 的查询结果集。
    /// </summary>
    /// <typeparam name="TValue">结果值的类型。</typeparam>
    public interface IQueryResult<TValue> : IQueryResult
    {
    }
}
