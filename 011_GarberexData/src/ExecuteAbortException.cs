using System;

namespace Garberex.Data
{
    /// <summary>表示一个异常，这个异常将在强制中断执行查询操作时引发。例如：强制取消异步的操作。</summary>
    public class ExecuteAbortException : Exception
    {
        /// <summary>初始化 ExecuteAbortException 类的新实例。</summary>        
        public ExecuteAbortException()
            : base("强制中断了正在执行的操作。")
        {
        }
    }
}
