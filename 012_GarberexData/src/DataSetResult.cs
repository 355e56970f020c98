using System;
using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 表示一个数据集的结果集对象。
    /// </summary>
    public class DataSetResult<TDataSet> : CanUpdateQueryResultBase<TDataSet> where TDataSet : DataSet
    {
        /// <summary>
        /// 初始化 DataSetResult 的新实例。
        /// </summary>
        internal DataSetResult() { }

        /// <summary>
        /// 获取一个值，用来表示当前对象的值发生变化。
        /// </summary>
        public override bool IsChanged
        {
            // GetChanges returns null when nothing is pending; after disposal _Value is null and
            // this is false.
            get { return _Value != null && _Value.GetChanges() != null; }
        }
        /// <summary>
        /// 执行与释放或重置非托管资源相关的应用程序定义的任务。
        /// </summary>
        protected override void Disposing()
        {
            if (_Value != null)
            {
                // This result owns the DataSet, so it is emptied and disposed here.
                _Value.Clear();
                _Value.Dispose();
                _Value = null;
            }
            base.Disposing();
        }
        /// <summary>
        /// 当子类重写时，指示子类如何更新当前结果集绑定的数据库。
        /// </summary>
        protected override int UpdateValue(DbDataAdapter dataAdapter)
        {
            DataSet value = _Value.GetChanges();
            int @result = 0;
            if (value != null)
            {
                @result = dataAdapter.Update(_Value);
                // Runs only if Update did not throw and no row failed, so the changes stay pending
                // for another attempt.
                if (!_Value.HasErrors) _Value.AcceptChanges();
            }
            return result;
        }
    }
    /// <summary>
    /// 表示一个数据集的结果集对象。
    /// </summary>
    public class DataSetResult : DataSetResult<DataSet>
    {
        /// <summary>
        /// 初始化 DataSetResult 的新实例。
        /// </summary>
        internal DataSetResult(DataSetResult<DataSet> dataSetResult)
        {
            // Shares the same DataSet as the source result, so disposing either one clears it for
            // both.
            this.Initialization(dataSetResult.QueryEngine, dataSetResult.Command, dataSetResult.Value, dataSetResult.Exception);
        }
    }
}
