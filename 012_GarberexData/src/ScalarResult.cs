using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 执行数据库操作后返回的结果对象。
    /// </summary>
    public class ScalarResult : QueryResultBase<object>
    {
        /// <summary>
        /// 初始化 ScalarResult 的新实例。
        /// </summary>
        internal ScalarResult() { }
    }
}
