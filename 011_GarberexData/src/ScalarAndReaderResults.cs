/*
 * Result types for scalar and reader runs. Their internal constructors mean only this assembly,
 * such as the query engine, creates them.
 */
using System.Data.Common;
using System;
using System.ComponentModel;

namespace Garberex.Data
{
    public class ScalarResult : QueryResultBase<object>
    {
        internal ScalarResult() { }
    }

    public class ReaderResult<TResultValue> : QueryResultBase<TResultValue>
    {
        internal ReaderResult() { }
    }

    public class ReaderResult : ReaderResult<bool>
    {
        internal ReaderResult() { }

        /// <summary>
        /// Obsolete with error set to true turns any use of this hiding Value setter into a compile
        /// error.
        /// </summary>
        [Obsolete("数据读取器的操作结果并没有返回值。", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new bool Value { set { } }
    }
}
