/*
 * Event data raised after an execution, adding the final IResult to the execute type and commands
 * carried by ExecutingEventArgs.
 */
using System.Collections.Generic;

namespace Garberex.Data
{
    /// <summary>提供在执行自定义数据库操作完成后，提供访问执行最终结果的方法。</summary>
    public class ExecutedEventArgs : ExecutingEventArgs
    {
        /// <summary>表示执行最终结果。</summary>
        private IResult _Result;
        /// <summary>
        /// The list form serves multi-command runs and the next constructor serves a single
        /// command. The result is stored unchecked, so it may be null.
        /// </summary>
        public ExecutedEventArgs(ExecuteType type, IResult result, List<ExecuteCommandBase> commandList) : base(type, commandList) { this._Result = result; }
        public ExecutedEventArgs(ExecuteType type, IResult result, ExecuteCommandBase command) : base(type, command) { this._Result = result; }

        /// <summary>表示执行最终结果。</summary>
        public IResult Result
        {
            get { return this._Result; }
        }
    }
}
