using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>提供表示执行 QueryEngineBase.ExecuteNonQuery() 方法返回的结果集。</summary>
    public class NonQueryResult : QueryResultBase<int>
    {
        /// <summary>初始化 NonQueryResult 类的新实例。</summary>
        internal NonQueryResult() { }
    }
}
