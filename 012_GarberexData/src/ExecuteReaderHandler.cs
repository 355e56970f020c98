using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 表示处理数据读取器的方法。
    /// </summary>
    /// <param name="reader">执行命令得到的数据读取器。</param>
    public delegate void ExecuteReaderHandler(DbDataReader reader);

    /// <summary>
    /// 表示处理数据读取器并返回结果值的方法。
    /// </summary>
    /// <typeparam name="TResultValue">返回的结果值类型。</typeparam>
    /// <param name="reader">执行命令得到的数据读取器。</param>
    /// <returns>处理得到的结果值。</returns>
    public delegate TResultValue ExecuteReaderHandler<TResultValue>(DbDataReader reader);
}
