using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 表示一个表的结果集对象。
    /// </summary>
    public class TableResult : CanUpdateQueryResultBase<DataTable>
    {
        /// <summary>
        /// 初始化 TableResult 的新实例。
        /// </summary>
        internal TableResult() { }

        /// <summary>
        /// 执行与释放或重置非托管资源相关的应用程序定义的任务。
        /// </summary>
        protected override void Disposing()
        {
            if (_Value != null)
            {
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
            // GetChanges is null when nothing is pending; then nothing is sent and 0 is returned.
            DataTable value = _Value.GetChanges();
            int @result = 0;
            if (value != null)
            {
                @result = dataAdapter.Update(_Value);
                // Marks rows unchanged so the next update does not resend them; skipped if Update
                // throws or a row failed, so the changes stay pending.
                if (!_Value.HasErrors) _Value.AcceptChanges();
            }
            return result;
        }
        /// <summary>
        /// 获取一个值，用来表示当前对象的值发生变化。
        /// </summary>
        public override bool IsChanged
        {
            // False after disposal, because _Value is null then.
            get { return _Value != null && _Value.GetChanges() != null; }
        }
    }
}
