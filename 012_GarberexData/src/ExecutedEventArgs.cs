using System;
using System.Collections.Generic;

namespace Garberex.Data
{
    /// <summary>
    /// 指定数据行为执行完后用的事件参数。
    /// </summary>
    public class ExecutedEventArgs : ExecutingEventArgs
    {
        /// <summary>
        /// Set once by either constructor and never checked for null. The execute type and the
        /// command or command list are passed to ExecutingEventArgs, so one command and a list are
        /// reported the same way.
        /// </summary>
        private IResult _Result;

        /// <summary>
        /// 获取与事件相关联的执行结果。
        /// </summary>
        public IResult Result { get { return _Result; } }

        /// <summary>
        /// 以执行的命令列表和执行结果对象初始化 <see cref="ExecutedEventArgs"/> 类的新实例。
        /// </summary>
        /// <param name="type">执行的类型。</param>
        /// <param name="result">执行的结果。</param>
        /// <param name="commandList">当前执行的数据行命令列表。</param>
        public ExecutedEventArgs(ExecuteType type, IResult result, List<ExecuteCommandBase> commandList)
            : base(type, commandList)
        {
            _Result = result;
        }

        /// <summary>
        /// 以单个数据行命令和执行结果对象初始化 <see cref="ExecutedEventArgs"/> 类的新实例。
        /// </summary>
        /// <param name="type">执行的类型。</param>
        /// <param name="result">执行的结果。</param>
        /// <param name="command">要执行的单个数据行命令。</param>
        public ExecutedEventArgs(ExecuteType type, IResult result, ExecuteCommandBase command)
            : base(type, command)
        {
            _Result = result;
        }
    }
}
