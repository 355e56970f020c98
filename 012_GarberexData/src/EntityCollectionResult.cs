using System;
using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 表示一个实体集合的结果集对象。
    /// </summary>
    /// <typeparam name="TEntity">实体的类型。</typeparam>
    public class EntityCollectionResult<TEntity> : EntityResultBase<DynamicEntityCollection<TEntity>> where TEntity : new()
    {
        /// <summary>
        /// 初始化 EntityCollectionResult 的新实例。
        /// </summary>
        /// <param name="tableResult">内部结果集。</param>
        internal EntityCollectionResult(TableResult tableResult)
            : base(tableResult, tableResult.Value.CreateEntities<TEntity>())
        {
        }
        /// <summary>
        /// 如果仅修改了实体对象的属性，则调用该方法即可将其变更的属性推送到 DataTable 中；
        /// 否则请调用 DynamicEntityService.Update() 方法进行更新。
        /// </summary>
        /// <param name="refresh">一个值，用来表示是否先将实体集合的变更推送到数据表中。</param>
        /// <param name="continueUpdateOnError">
        /// 准备在遇到错误行时，确定如何继续操作。 值为 false 将导致实例化 InvalidOperationException 类型的异常，而放弃该表和数据库中任何正在进行的更新。 
        /// 值为 true 会导致继续更新操作，并导致在返回时实例化错误中明确标识导致更新失败的行。
        /// </param>
        public override int Save(bool refresh, bool continueUpdateOnError)
        {
            // Returns -1 when there is no collection or the table result was already disposed.
            if (_Value != null && _TableResult != null)
            {
                ToSuccessed();
                // Pushes collection changes into the table first; with refresh false, only edits
                // already in the table are saved.
                if (refresh)_Value.Update();
                int value = _TableResult.Update(continueUpdateOnError);
                ToFailded(_TableResult.Exception);
                return value;
            }
            return -1;
        }

        protected override void Disposing()
        {
            // The base disposes the table result first, then the collection is disposed.
            base.Disposing();
            if (_Value != null)
            {
                _Value.Dispose();
            }
        }
        
    }
}
