using System;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 表示执行查询的结果集。
    /// </summary>
    public interface IQueryResult : IResult, IDisposable
    {
        /// <summary>
        /// 执行查询得到结果的 <see cref="DbCommand"/> 对象。
        /// </summary>
        DbCommand Command { get; }

        /// <summary>
        /// 获取一个值指定该对象是否已经解构（已解构的对象将不再可用）。
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// 获取已经创建结果的 <see cref="QueryEngineBase"/> 对象。
        /// </summary>
        QueryEngineBase QueryEngine { get; }

        /// <summary>
        /// 以指定的输出参数名称获取其通过输出参数获得的输出结果。
        /// </summary>
        /// <param name="parameterName">参数的名称。</param>
        /// <returns>输出结果。</returns>
        object this[string parameterName] { get; }

        /// <summary>
        /// 以指定的输出参数索引位置获取其通过输出参数获得的输出结果。
        /// </summary>
        /// <param name="parameterIndex">参数的索引位置。</param>
        /// <returns>输出结果。</returns>
        object this[int parameterIndex] { get; }

        /// <summary>
        /// 获取执行的结果值。如果 IQueryResult 对象不是 <see cref="IDataRecordResult"/> 并且含有多个输出参数，则返回的是第一个输出参数的值。
        /// </summary>
        object Value { get; }
    }
}
