using System;
using System.Data.Common;

namespace Garberex.Data
{
	/// <summary>
	/// 实体结果集基类
	/// </summary>
	/// <typeparam name="TValue"></typeparam>
	public abstract class EntityResultBase<TValue> : QueryResultBase<TValue>
	{
		#region Funtion

		/// <summary>
		/// 函数入口
		/// </summary>
		/// <param name="tableResult"></param>
		/// <param name="value"></param>
		internal EntityResultBase(TableResult tableResult, TValue value)
		{
			// An entity result shares its command with the table result, so the finalizer is
			// turned off here and cleanup goes through the table result on explicit Dispose only.
			_destructor = false;
			_TableResult = tableResult;
			// The table result's command, engine and exception are reused, so the entity result
			// reports the same failure as the query that produced it.
			Initialization(tableResult.QueryEngine, tableResult.Command, value, tableResult.Exception);
		}

		#endregion
		#region Member

		/// <summary>
		/// 原始表结果
		/// </summary>
		protected TableResult _TableResult;

		#endregion
		#region Property

		public TableResult TableResult
		{
			get { return _TableResult; }
		}
		#endregion
		#region Override

		/// <summary>
		/// 释放占用资源
		/// </summary>
		protected override void Disposing()
		{
			base.Disposing();
			// Disposing the table result also disposes the shared command; base Dispose then sees
			// the same command object and calls Dispose on it again.
			if (_TableResult != null)
			{
				_TableResult.Dispose();
				_TableResult = null;
			}
		}

		#endregion
	}

	/// <summary>
	/// 实体集
	/// </summary>
	/// <typeparam name="TEntity"></typeparam>
	public class EntityResult<TEntity> : EntityResultBase<TEntity> where TEntity : new()
	{
		/// <summary>
		/// 函数入口
		/// </summary>
		/// <param name="tableResult"></param>
		internal EntityResult(TableResult tableResult) : base(tableResult, tableResult.Value.CreateEntity<TEntity>()) { }
	}
}
