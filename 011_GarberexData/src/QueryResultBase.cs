using System;
using System.Data.Common;
using System.Diagnostics;

namespace Garberex.Data
{
	/// <summary>
	/// 查询结果基类
	/// </summary>
	/// <typeparam name="TValue"></typeparam>
	public abstract class QueryResultBase<TValue> : Result<TValue>, IQueryResult<TValue>, IDisposable
	{
		#region Member

		/// <summary>
		/// 命令回话
		/// </summary>
		protected DbCommand _Command;
		/// <summary>
		/// 当前使用的引擎
		/// </summary>
		protected QueryEngineBase _QueryEngine;
		/// <summary>
		/// 是否释放结果
		/// </summary>
		private Boolean _IsDisposed;
		/// <summary>
		/// 是否继续析构
		/// </summary>
		protected Boolean _destructor = true;

		#endregion
		#region Construction

		/// <summary>
		/// 初始化 <see cref="Garberex.Data.QueryResultBase{TValue}" /> 类
		/// </summary>
		internal QueryResultBase() { }
		/// <summary>
		/// 释放 <see cref="Garberex.Data.QueryResultBase{TValue}"/> 实例占用的资源
		/// </summary>
		~QueryResultBase()
		{
			// The finalizer runs the full Dispose path, including disposing the command and any
			// disposable value; subclasses clear _destructor to skip it.
			if (_destructor) Dispose();
		}

		#endregion
		#region Property

		/// <summary>
		/// 命令回话
		/// </summary>
		public DbCommand Command
		{
			get { return _Command; }
		}
		/// <summary>
		/// 获取是否已经释放结果
		/// </summary>
		public Boolean IsDisposed
		{
			get { return _IsDisposed; }
		}
		/// <summary>
		/// 当前使用的引擎
		/// </summary>
		public QueryEngineBase QueryEngine
		{
			get { return _QueryEngine; }
		}
		/// <summary>
		/// 操作结果值
		/// </summary>
		Object IQueryResult.Value
		{
			get { return _Value; }
		}
		/// <summary>
		/// 获取指定名称的命令参数
		/// </summary>
		/// <param name="parameterName">参数名称</param>
		public Object this[String parameterName]
		{
			// Each lookup reads the live command; after Dispose the command is null and this
			// throws.
			get { return _Command.Parameters[parameterName]; }
		}
		/// <summary>
		/// 获取指定索引的命令参数
		/// </summary>
		/// <param name="parameterIndex">参数索引</param>
		public Object this[Int32 parameterIndex]
		{
			get { return _Command.Parameters[parameterIndex]; }
		}

		#endregion
		#region Method

		/// <summary>
		/// 释放占用资源
		/// </summary>
		public void Dispose()
		{
			// Repeated calls do nothing once the flag is set, so the owning result and the
			// finalizer can both reach here.
			if (!_IsDisposed)
			{
				// Subclass cleanup runs first, while the command and value are still in place.
				Disposing();
				// 只有可释放的引用类型才释放掉
				if (!ValueType.IsValueType && typeof(IDisposable).IsAssignableFrom(ValueType))
				{ (_Value as IDisposable).TryDispose(); }

				// Disposal resets the state to success, so a disposed result no longer reports its
				// error.
				ToSuccessed();
				if (_Command != null) { _Command.Dispose(); _Command = null; }
				_Value = default(TValue);
				_IsDisposed = true;
			}
		}
		/// <summary>
		/// 函数入口
		/// </summary>
		internal virtual void Initialization( QueryEngineBase queryEngine, DbCommand command, TValue value, Exception exception)
		{
			_QueryEngine = queryEngine;
			_Command = command;
			// On failure the value is never stored and stays at default; ToFailded still receives
			// the exception, even when it is null.
			if (exception == null) _Value = value;
			ToFailded(exception);
		}
		/// <summary>
		/// 重写以实现Dispose的具体功能
		/// </summary>
		protected virtual void Disposing()
		{
			Debug.WriteLine(GetType());
		}

		#endregion
	}
}
