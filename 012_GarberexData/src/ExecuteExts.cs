/*
 * Holds two unrelated helpers. One widens a list of typed commands to the base type as a new list.
 * The other renders a query result as a single log line, reading the command's parameters and
 * asking the result's engine to describe each one.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace Garberex.Data
{
    /// <summary>
    /// 执行命令与结果集的扩展方法。
    /// </summary>
    public static class ExecuteExts
    {
        /// <summary>
        /// 把命令列表转换为 <see cref="ExecuteCommandBase"/> 列表，null 仍为 null。
        /// </summary>
        public static List<ExecuteCommandBase> ToCommandList<TCommand>(this List<TCommand> commands) where TCommand : ExecuteCommandBase
        {
            return commands == null ? null : commands.ConvertAll<ExecuteCommandBase>(command => command);
        }

        /// <summary>
        /// 生成一行执行日志：执行类型、命令文本、参数（由引擎描述）及其值、执行结果。
        /// </summary>
        public static string BuilderResultLog(this IQueryResult result, ExecuteType type)
        {
            StringBuilder log = new StringBuilder("[").Append(type).Append("] ");
            if (result == null) return log.Append("(no result)").ToString();
            DbCommand command = result.Command;
            if (command != null)
            {
                try
                {
                    log.Append(command.CommandText);
                    foreach (DbParameter parameter in command.Parameters)
                    {
                        log.Append("; ").Append(result.QueryEngine == null ? parameter.ParameterName : result.QueryEngine.DescribeParameter(parameter));
                        // DBNull is shown as NULL, while a plain null value becomes an empty
                        // string through Convert.ToString. For a SQL Server engine a parameter
                        // part reads like "; @id Int = 5", and the line ends with " => OK" on
                        // success.
                        log.Append(" = ").Append(Convert.IsDBNull(parameter.Value) ? "NULL" : Convert.ToString(parameter.Value));
                    }
                }
                catch (ObjectDisposedException)
                {
                    // A command stopped by ExecuteCommand.AbortExecuting has been disposed.
                    log.Append("(disposed command)");
                }
            }
            // A failed result is appended through its own ToString.
            return log.Append(result.IsSucceed ? " => OK" : " => " + result).ToString();
        }
    }
}
