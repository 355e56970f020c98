using System;
using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 表示一个实体的结果集对象。
    /// </summary>
    /// <typeparam name="TValue">结果集对象的类型。</typeparam>
    public abstract class EntityResultBase<TValue> : QueryResultBase<TValue>
    {
        /// <summary>
        /// 如果仅修改了实体对象的属性，则调用该方法即可将其变更的属性推送到 DataTable 中；
        /// 否则请调用 DynamicEntityService.Update() 方法进行更新。
        /// </summary>
        /// <param name="refresh">
        /// 一个值，用来表示将实体对应的数据进行刷新后，在进行该操作；
        /// 如果实体对象中已经有主键信息，将这个参数传递为 false，则可以提高性能。
        /// </param>
        /// <param name="continueUpdateOnError">
        /// 准备在遇到错误行时，确定如何继续操作。 值为 false 将导致实例化 InvalidOperationException 类型的异常，而放弃该表和数据库中任何正在进行的更新。 
        /// 值为 true 会导致继续更新操作，并导致在返回时实例化错误中明确标识导致更新失败的行。
        /// </param>
        public abstract int Save(bool refresh, bool continueUpdateOnError);
        /// <summary>
        /// 初始化 EntityResult 的新实例。
        /// </summary>
        /// <param name="tableResult">通过此内部结果集构造对象。</param>
        /// <param name="value">实体对象。</param>
        internal EntityResultBase(TableResult tableResult, TValue value)
        {
            this._destructor = false;
            this._TableResult = tableResult;
            // Engine, command and exception come from the table result, so this result reports the
            // same outcome as the query that built it.
            Initialization(tableResult.QueryEngine, tableResult.Command, value, tableResult.Exception);
        }
        protected TableResult _TableResult;
        /// <summary>
        /// 获取通过此内部结果集构造对象。
        /// </summary>
        public TableResult TableResult { get { return _TableResult; } }
        /// <summary>
        /// 如果仅修改了实体对象的属性，则调用该方法即可将其变更的属性推送到 DataTable 中；
        /// 否则请调用 DynamicEntityService.Update() 方法进行更新。
        /// </summary>
        public int Save()
        {
            // By default it refreshes the row from the entity first and stops at the first failing
            // row.
            return Save(true, false);
        }
        /// <summary>
        /// 如果仅修改了实体对象的属性，则调用该方法即可将其变更的属性推送到 DataTable 中；
        /// 否则请调用 DynamicEntityService.Update() 方法进行更新。
        /// </summary>
        /// <param name="refresh">
        /// 一个值，用来表示将实体对应的数据进行刷新后，在进行该操作；
        /// 如果实体对象中已经有主键信息，将这个参数传递为 false，则可以提高性能。
        /// </param>
        public int Save(bool refresh)
        {
            return Save(refresh, false);
        }
        /// <summary>
        /// 执行与释放或重置非托管资源相关的应用程序定义的任务。
        /// </summary>
        protected override void Disposing()
        {
 	        // This result owns the table result; disposing it also disposes the DataTable the
 	        // entity was read from.
 	        base.Disposing();
            if (_TableResult != null) {
                _TableResult.Dispose();
                _TableResult = null;
            }
        }
    }
    /// <summary>
    /// 表示一个实体的结果集对象。
    /// </summary>
    /// <typeparam name="TEntity">实体的类型。</typeparam>
    public class EntityResult<TEntity> : EntityResultBase<TEntity> where TEntity : new()
    {
        /// <summary>
        /// 初始化 EntityResult 的新实例。
        /// </summary>
        /// <param name="tableResult">通过此内部结果集构造对象。</param>
        internal EntityResult(TableResult tableResult) : base(tableResult, tableResult.Value.CreateEntity<TEntity>()) { }
        /// <summary>
        /// 如果仅修改了实体对象的属性，则调用该方法即可将其变更的属性推送到 DataTable 中；
        /// 否则请调用 DynamicEntityService.Update() 方法进行更新。
        /// </summary>
        /// <param name="refresh">
        /// 一个值，用来表示将实体对应的数据进行刷新后，在进行该操作；
        /// 如果实体对象中已经有主键信息，将这个参数传递为 false，则可以提高性能。
        /// </param>
        /// <param name="continueUpdateOnError">
        /// 准备在遇到错误行时，确定如何继续操作。 值为 false 将导致实例化 InvalidOperationException 类型的异常，而放弃该表和数据库中任何正在进行的更新。 
        /// 值为 true 会导致继续更新操作，并导致在返回时实例化错误中明确标识导致更新失败的行。
        /// </param>
        public override int Save(bool refresh, bool continueUpdateOnError)
        {
            // Returns -1 when there is no entity or the table result was already disposed, which
            // keeps it apart from 0 rows updated.
            if(_Value!=null && _TableResult!=null){
                ToSuccessed();
                // Writes the entity into the first row. An empty table throws
                // IndexOutOfRangeException here.
                if (refresh) RowMapper.Create(typeof(TEntity)).FillRow(_Value, _TableResult.Value.Rows[0]);
                // With refresh false, only changes already present in the table are sent.
                int value=_TableResult.Update(continueUpdateOnError);
                // The table result's exception is passed on, so a failed save shows on this object
                // too.
                ToFailded(_TableResult.Exception);
                return value;
            }
            return -1;
        }
    }
}
