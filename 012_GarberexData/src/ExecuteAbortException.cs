/*
 * Provides one shared exception that signals a forced abort of a running database operation. The
 * private constructor makes Instance the only instance.
 */
using System;

namespace Garberex.Data
{
    /// <summary>
    /// 当数据库操作被中断时的异常信息。
    /// </summary>
    public class ExecuteAbortException : Exception
    {
        private ExecuteAbortException() : base("强制中断了正在执行的操作。") { }
        /// <summary>
        /// 表示创建该异常的实例。
        /// </summary>
        public static readonly ExecuteAbortException Instance = new ExecuteAbortException();
    }
}
