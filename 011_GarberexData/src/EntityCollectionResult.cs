/*
 * Wraps the rows of a TableResult as a typed entity collection built by CreateEntities, and saves
 * entity changes back through that same table result.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>提供表示 TableResult 类中特殊化的具体结果集。</summary>
    public class EntityCollectionResult<TEntity> : EntityResultBase<DynamicEntityCollection<TEntity>> where TEntity : new()
    {
        /// <summary>初始化 EntityCollectionResult&lt;TEntity&gt; 类的新实例。</summary>
        /// <param name="tableResult">将 TableResult 参数作为一个源用于 EntityCollectionResult&lt;TEntity&gt; 类的初始化操作。</param>
        internal EntityCollectionResult(TableResult tableResult) : base(tableResult, tableResult.Value.CreateEntities<TEntity>()) { }

        /// <summary>保存实体集对实体的所做的更改数据。</summary>
        /// <returns>保存完成的记录数。</returns>
        public int Save()
        {
            // Defaults to refresh true and continueUpdateOnError false.
            return this.Save(true, false);
        }

        /// <summary>保存实体集对实体的所做的更改数据。</summary>
        /// <param name="refresh">指定实体集是否使用数据库绑定的形式刷新符合 EntityState.Added 状态的实体，若为 true 则 EntityState.Added 状态的实体在 Save() 操作过程中从数据库刷新绑定到的值，若为 false 则 EntityState.Added 状态的实体将仍保留在添加时设置的值。</param>
        /// <returns>保存完成的记录数。</returns>
        public int Save(Boolean refresh)
        {
            return this.Save(refresh, false);
        }
        /// <summary>
        /// Returns -1 when either the entity collection or the source table result is missing.
        /// Otherwise it resets the state with ToSuccessed, returns the table result's Update count
        /// and carries over that result's Exception through ToFailded.
        /// </summary>
        public int Save(Boolean refresh, bool continueUpdateOnError)
        {
            if (this._Value != null && this._TableResult != null)
            {
                this.ToSuccessed();
                if (refresh) this._Value.Update();
                var result = this._TableResult.Update(continueUpdateOnError);
                this.ToFailded(this._TableResult.Exception);
                return result;
            }
            return -1;
        }

        /// <summary>释放当前结果所占用的所有资源。</summary>
        protected override void Disposing()
        {
            // The base is disposed before the entity collection.
            base.Disposing();
            if (this._Value != null)
            {
                this._Value.Dispose();
            }
        }
    }
}
