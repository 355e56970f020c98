using System;

namespace Garberex.Data
{
    /// <summary>
    /// 表示提供执行更新类型的查询结果。
    /// </summary>
    public interface ICanUpdateQueryResult : IQueryResult, IDisposable
    {
        /// <summary>
        /// 关联更新的数据行。
        /// </summary>
        /// <param name="continueUpdateOnError">为 true 则在发生错误时继续；为 false 则在发生错误时引发异常。</param>
        /// <returns>受影响的行数。</returns>
        int Update(bool continueUpdateOnError);
    }
}
