/*
 * Event argument types that describe an execution: the base holds the execute type, and
 * ExecutingEventArgs adds the command or command list about to run. Both constructors fill Command
 * and Commands, so handlers can read either one for single and batch runs.
 */
using System;
using System.Collections.Generic;

namespace Garberex.Data
{
    public abstract class ExecuteEventArgsBase : EventArgs
    {
        private ExecuteType _ExecuteType;

        public ExecuteEventArgsBase(ExecuteType type)
        {
            _ExecuteType = type;
        }

        public ExecuteType ExecuteType
        {
            get { return _ExecuteType; }
        }
    }


    public class ExecutingEventArgs : ExecuteEventArgsBase
    {
        private ExecuteCommandBase _Command;
        private List<ExecuteCommandBase> _Commands;

        public ExecutingEventArgs(ExecuteType type, List<ExecuteCommandBase> commandList)
            :base(type)
        {
            _Commands = commandList;
            // Command is the list's first element, and it stays null for a null or empty list.
            if (commandList != null && commandList.Count > 0)
            {
                _Command = commandList[0];
            }
        }

        public ExecutingEventArgs(ExecuteType type, ExecuteCommandBase command)
            : base(type)
        {
            _Command = command;
            // A single command is wrapped in a one-element list, so Commands is never null on this
            // path.
            _Commands = new List<ExecuteCommandBase>(1) { command };
        }

        public ExecuteCommandBase Command
        {
            get { return _Command; }
        }

        public List<ExecuteCommandBase> Commands
        {
            get { return _Commands; }
        }
    }
}
