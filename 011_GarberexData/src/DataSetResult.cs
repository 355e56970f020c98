using System;
using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>提供表示 CanUpdateQueryResultBase&lt;TDataSet&gt; 泛型类型中特殊化的具体结果集。</summary>
    public class DataSetResult<TDataSet> : CanUpdateQueryResultBase<TDataSet> where TDataSet : DataSet
    {
        /// <summary>初始化 DataSetResult&lt;TDataSet&gt; 类的新实例。</summary>
        internal DataSetResult() { }

        /// <summary>释放当前结果所占用的所有资源。</summary>
        protected override void Disposing()
        {
            // Clear empties every table before Dispose, and the field is reset so a repeated call
            // skips this block before the base releases its own resources.
            if (this._Value != null)
            {
                this._Value.Clear();
                this._Value.Dispose();
                this._Value = default(TDataSet);
            }
            base.Disposing();
        }

        /// <summary>更新更改到指定的数据库中。</summary>
        /// <param name="dataAdapter">将更改更新到的 DbDataAdapter。</param>
        /// <returns>更新完成的行数。</returns>
        protected override int UpdateValue(DbDataAdapter dataAdapter)
        {
            // GetChanges returns null when nothing changed, so the result stays 0. The adapter sends
            // only changed rows and keeps failed rows pending; AcceptChanges runs only when no row
            // has errors, so the sent rows are not sent again.
            var changes = this._Value.GetChanges();
            var result = 0;
            if (changes != null)
            {
                result = dataAdapter.Update(this._Value);
                if (!this._Value.HasErrors)
                    this._Value.AcceptChanges();
            }
            return result;
        }
    }

    /// <summary>提供表示 DataSetResult&lt;TDataSet&gt; 泛型类型中特殊化的具体结果集。</summary>
    public class DataSetResult : DataSetResult<DataSet>
    {
        /// <summary>初始化 DataSetResult 类的新实例。</summary>
        /// <param name="dataSetResult">表示 DataSetResult 结果集。</param>
        internal DataSetResult(DataSetResult<DataSet> dataSetResult)
        {
            // Takes over the engine, command, value and exception of the given generic result.
            this.Initialization(dataSetResult.QueryEngine, dataSetResult.Command, dataSetResult.Value, dataSetResult.Exception);
        }
    }
}
