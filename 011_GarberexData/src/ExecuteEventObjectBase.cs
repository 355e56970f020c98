using System;
using System.Collections.Generic;

namespace Garberex.Data
{
	/// <summary>
	/// 执行事件相关类基类
	/// </summary>
	/// <typeparam name="TCommand"></typeparam>
	public abstract class ExecuteEventObjectBase<TCommand> where TCommand : ExecuteCommandBase
	{
		#region Event

		/// <summary>
		/// 执行完成事件
		/// </summary>
		public event ExecutedEventHandler Executed;

		/// <summary>
		/// 开始执行事件
		/// </summary>
		public event ExecutingEventHandler Executing;
		#endregion
		#region Virtual Method

		/// <summary>
		/// 执行事件
		/// </summary>
		/// <param name="type">命令类型</param>
		/// <param name="result">执行结果</param>
		/// <param name="command">命令实体</param>
		protected internal void OnExecuted( ExecuteType type, IResult result, TCommand command, object key = null)
		{
			//触发虚方法
			VirtualExecuted(type, result, command, null);

			//触发事件
			if (Executed != null)
			{ Executed.Invoke(this, new ExecutedEventArgs(type, result, command)); }

			//打印日志
			System.Diagnostics.Debug.WriteLine(((result as IQueryResult).BuilderResultLog(type)));
		}
		/// <summary>
		/// 执行事件
		/// </summary>
		/// <param name="type">命令类型</param>
		/// <param name="result">执行结果</param>
		/// <param name="commands">命令实体集合</param>
		protected internal void OnExecuted( ExecuteType type, IResult result, List<TCommand> commands, object key = null)
		{
			//触发虚方法
			VirtualExecuted(type, result, null, commands);

			//触发事件
			if (Executed != null)
			{ Executed.Invoke(this, new ExecutedEventArgs(type, result, commands.ToCommandList()));}

			//打印日志
			System.Diagnostics.Debug.WriteLine(((result as IQueryResult).BuilderResultLog(type)));
		}
		/// <summary>
		/// 执行前事件
		/// </summary>
		/// <param name="type">命令类型</param>
		/// <param name="command">命令实体</param>
		protected internal object OnExecuting( ExecuteType type, TCommand command)
		{
			//触发虚方法
			VirtualExecuting(type, command, null);

			//触发事件
			if ( Executing != null )
			{ Executing.Invoke(this, new ExecutingEventArgs(type, command)); }
			return null;
		}
		/// <summary>
		/// 执行前事件
		/// </summary>
		/// <param name="type">命令类型</param>
		/// <param name="commands">命令实体集合</param>
		protected internal object OnExecuting( ExecuteType type, List<TCommand> commands)
		{
			//触发虚方法
			VirtualExecuting(type, null, commands);

			//触发事件
			if (Executing != null)
			{ Executing.Invoke(this, new ExecutingEventArgs(type, commands.ToCommandList())); }
			return null;
		}
		/// <summary>
		/// 虚方法。执行事件
		/// </summary>
		/// <param name="type">命令类型</param>
		/// <param name="result">执行结果</param>
		/// <param name="command">命令实体</param>
		/// <param name="commands">命令实体集合</param>
		protected virtual void VirtualExecuted( ExecuteType type, IResult result, TCommand command, List<TCommand> commands) { }
		/// <summary>
		/// 虚方法。执行前事件
		/// </summary>
		/// <param name="type">命令类型</param>
		/// <param name="command">命令实体</param>
		/// <param name="commands">命令实体集合</param>
		protected virtual void VirtualExecuting( ExecuteType type, TCommand command, List<TCommand> commands) { }
		#endregion
	}

	/// <summary>
	/// 引擎相关執行事件对象
	/// </summary>
	/// <typeparam name="TManager"></typeparam>
	/// <typeparam name="TCommand"></typeparam>
	public abstract class ExecuteEventObjectEngineBase<TManager, TCommand> : ExecuteEventObjectBase<TCommand>
		where TManager : ExecuteEventObjectBase<TCommand>
		where TCommand : ExecuteCommandBase
	{
		#region Member

		/// <summary>
		/// 管理器
		/// </summary>
		protected internal TManager _Manager;
		/// <summary>
		/// 名称
		/// </summary>
		protected internal String _Name = null;

		#endregion

		/// <summary>
		/// 管理器
		/// </summary>
		public TManager Manager { get { return _Manager; } }

		/// <summary>
		/// 名称
		/// </summary>
		public String Name { get { return _Name; } }
		/// <summary>
		/// 虚方法。执行事件
		/// </summary>
		/// <param name="type">命令类型</param>
		/// <param name="result">执行结果</param>
		/// <param name="command">命令实体</param>
		/// <param name="commands">命令实体集合</param>
		protected override void VirtualExecuted( ExecuteType type, IResult result, TCommand command, List<TCommand> commands)
		{
			// The hook runs before the public Executed event, so the manager hears of a command
			// before this object's own subscribers do.
			base.VirtualExecuted(type, result, command, commands);
			// Without a manager the call ends here and nothing is forwarded.
			if (_Manager == null) return;
			// A single command takes precedence; the list is forwarded only when no single command
			// was given, matching how OnExecuted passes one or the other and null for the rest.
			if (command != null) _Manager.OnExecuted(type, result, command);
			else if (commands != null) _Manager.OnExecuted(type, result, commands);
		}
		/// <summary>
		/// 虚方法。执行前事件
		/// </summary>
		/// <param name="type">命令类型</param>
		/// <param name="command">命令实体</param>
		/// <param name="commands">命令实体集合</param>
		protected override void VirtualExecuting( ExecuteType type, TCommand command, List<TCommand> commands)
		{
			// Forwarding mirrors VirtualExecuted: the manager's Executing handlers fire before
			// this object's own Executing event.
			base.VirtualExecuting(type, command, commands);
			if (_Manager == null) return;
			// The manager receives the same type and commands and then runs its own virtual hook,
			// so a chain of managers is walked up until one has no manager.
			if (command != null) _Manager.OnExecuting(type, command);
			else if (commands != null) _Manager.OnExecuting(type, commands);
		}
	}
}
