using System;
using System.ComponentModel;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 执行数据库操作后返回的数据读取器对象。
    /// </summary>
    public class ReaderResult<TResultValue> : QueryResultBase<TResultValue>
    {
        /// <summary>
        /// 初始化 ReaderResult 的新实例。
        /// </summary>
        internal ReaderResult() { }
    }
    /// <summary>
    /// 执行数据库操作后返回的数据读取器对象。
    /// </summary>
    public class ReaderResult : ReaderResult<bool>
    {
        /// <summary>
        /// 初始化 ReaderResult 的新实例。
        /// </summary>
        internal ReaderResult() { }
        /// <summary>
        /// 数据库读取器的操作结果并没有返回值。
        /// </summary>
        [Obsolete("数据读取器的操作结果并没有返回值。", true), EditorBrowsable(EditorBrowsableState.Never)]
        public new bool Value { set { } }
    }
}
