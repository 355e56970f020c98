using System.Data.Common;
using Garberex.Data;

namespace System
{
    /// <summary>
    /// 快速访问对象。
    /// </summary>
    public static class My
    {
        /// <summary>
        /// 当前数据库操作的环境。
        /// </summary>
        public static QueryEngineBase Engine;
        /// <summary>
        /// 当前数据库查询的上下文。
        /// </summary>
        public static QueryContext Context { get { return Engine == null ? null : Engine.Context; } }
        /// <summary>
        /// 设置当前数据库操作的环境。
        /// </summary>
        public static void SetEngine(QueryEngineBase engine) { Engine = engine; }
    }
}
