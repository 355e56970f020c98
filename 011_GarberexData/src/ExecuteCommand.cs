namespace Garberex.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    public class ExecuteCommand : ExecuteCommandBase, ICloneable
    {
        internal bool Aborted;

        public ExecuteCommand(string commandString, params object[] parameters) : this(commandString, new ParameterCollection(parameters))
        {
        }

        public ExecuteCommand(string commandString, ParameterCollection parameters) : base(commandString, parameters)
        {
        }

        /// <summary>
        /// This shares the source's ParameterCollection instance, so disposing either command
        /// clears the parameters of both.
        /// </summary>
        public ExecuteCommand(ExecuteCommandBase commandBase) : this(commandBase.CommandString, commandBase.Parameters)
        {
            this._TableName = commandBase.TableName;
            this._Timeout = commandBase.Timeout;
        }

        /// <summary>
        /// Without a DbCommand and a connection nothing is cancelled. Otherwise the command is
        /// disposed afterwards, even if its connection is closed.
        /// </summary>
        public override Result AbortExecuting()
        {
            DbCommand dbCommand = this.DbCommand;
            if ((dbCommand == null) || (dbCommand.Connection == null))
            {
                return "这是一个尚未开始的命令。";
            }
            try
            {
                using (dbCommand)
                {
                    if (dbCommand.Connection.State != ConnectionState.Closed)
                    {
                        // Set before Cancel, so it is already true if Cancel throws.
                        this.Aborted = true;
                        dbCommand.Cancel();
                    }
                }
            }
            catch (Exception exception)
            {
                return exception;
            }
            return Result.Successfully;
        }

        /// <summary>
        /// Only text and parameters are carried over; TableName and Timeout take the current
        /// defaults.
        /// </summary>
        public override object Clone()
        {
            return new ExecuteCommand(this._CommandString, new ParameterCollection((IDictionary<string, object>)this._Parameters));
        }

        public DbCommand DbCommand
        {
            get
            {
                return (base.RuntimeObject as DbCommand);
            }
        }

        public static implicit operator ExecuteCommand(string commandString)
        {
            return new ExecuteCommand(commandString, new object[0]);
        }
    }
}
