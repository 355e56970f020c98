/*
 * Result of a query that returns a DataTable. Disposing clears and releases the table, and
 * UpdateValue pushes the table's pending row changes through a data adapter.
 */
using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>提供表示执行查询后返回数据表的结果集。</summary>
    public class TableResult : CanUpdateQueryResultBase<DataTable>
    {
        /// <summary>初始化 TableResult 类的新实例。</summary>
        internal TableResult() { }

        /// <summary>释放当前结果所占用的所有资源。</summary>
        protected override void Disposing()
        {
            if (this._Value != null)
            {
                this._Value.Clear();
                this._Value.Dispose();
                this._Value = null;
            }
            base.Disposing();
        }

        /// <summary>更新更改到指定的数据库中。</summary>
        /// <param name="dataAdapter">将更改更新到的 DbDataAdapter。</param>
        /// <returns>更新完成的行数。</returns>
        protected override int UpdateValue(DbDataAdapter dataAdapter)
        {
            // A null from GetChanges means there are no added, modified or deleted rows, so the
            // adapter is not called and 0 is returned.
            var changes = this._Value.GetChanges();
            var result = 0;
            if (changes != null)
            {
                result = dataAdapter.Update(this._Value);
                // When any row has errors the changes stay pending, so those rows remain marked
                // for a later attempt.
                if (!this._Value.HasErrors) this._Value.AcceptChanges();
            }
            return result;
        }
    }
}
