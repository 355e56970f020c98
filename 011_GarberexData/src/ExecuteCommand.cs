/*
 * Wraps a command text and its parameter collection for execution and lets a running command be
 * cancelled. The live DbCommand is not held directly. It is read back from the base class's weakly
 * referenced runtime object, so AbortExecuting can only cancel after that object has been set and
 * while it is still alive. Commands can be built from text and values, copied from another
 * command, cloned, or converted implicitly from a string.
 */
namespace Garberex.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    public class ExecuteCommand : ExecuteCommandBase, ICloneable
    {
        internal bool Aborted;
        private ExecuteParameterCollection _Parameters;

        public ExecuteCommand(string commandText, params object[] parameters) : this(commandText, new ExecuteParameterCollection(parameters))
        {
        }

        public ExecuteCommand(string commandText, params ExecuteParameter[] parameters) : this(commandText, new ExecuteParameterCollection(parameters))
        {
        }

        public ExecuteCommand(string commandText, ExecuteParameterCollection parameters) : base(commandText)
        {
            // A null collection becomes an empty one, so Parameters is not null after
            // construction.
            _Parameters = parameters ?? new ExecuteParameterCollection();
        }

        public ExecuteParameterCollection Parameters { get { return _Parameters; } }

        /// <summary>
        /// An ExecuteCommand source shares its parameter collection rather than copying it, so
        /// changes made through either command show in both. Any other ExecuteCommandBase source
        /// yields an empty collection.
        /// </summary>
        public ExecuteCommand(ExecuteCommandBase commandBase) : this(commandBase.CommandText, (commandBase as ExecuteCommand)?.Parameters)
        {
            this._TableName = commandBase.TableName;
            this._Timeout = commandBase.Timeout;
        }

        public override Result AbortExecuting()
        {
            DbCommand dbCommand = this.DbCommand;
            if ((dbCommand == null) || (dbCommand.Connection == null))
            {
                // No runtime command or no connection means nothing has started, and the message
                // is returned as the Result.
                return "这是一个尚未开始的命令。";
            }
            try
            {
                // The using block disposes the DbCommand whether or not Cancel runs, including
                // when the connection is already closed.
                using (dbCommand)
                {
                    if (dbCommand.Connection.State != ConnectionState.Closed)
                    {
                        // Because the flag is set first, it stays true even if Cancel throws and
                        // the exception is returned below.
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

        public override object Clone()
        {
            // Only the text and a cloned parameter collection are carried over. TableName and
            // Timeout start from the static defaults, and RuntimeObject starts as null.
            return new ExecuteCommand(this._CommandText, this._Parameters.Clone());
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
            // An empty object array selects the params object[] constructor, giving a command with
            // no parameters.
            return new ExecuteCommand(commandString, new object[0]);
        }
    }
}
