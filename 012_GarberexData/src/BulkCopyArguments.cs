using System.Data;

namespace Garberex.Data
{
    /// <summary>
    /// 表示 <see cref="QueryContext.BulkCopy"/> 批量复制的参数。
    /// </summary>
    public class BulkCopyArguments
    {
        /// <summary>
        /// 以要复制的数据表和目标表名初始化 BulkCopyArguments 的新实例。
        /// </summary>
        public BulkCopyArguments(DataTable table, string destinationTableName)
        {
            Table = table;
            DestinationTableName = destinationTableName;
        }

        /// <summary>获取或设置要复制的数据表。</summary>
        public DataTable Table { get; set; }

        /// <summary>获取或设置目标表名。</summary>
        public string DestinationTableName { get; set; }

        /// <summary>获取或设置要复制的行的状态，默认为除已删除外的所有行。</summary>
        public DataRowState RowState { get; set; } = DataRowState.Added | DataRowState.Modified | DataRowState.Unchanged;

        /// <summary>获取或设置每批的行数，0 表示一批。</summary>
        public int BatchSize { get; set; }

        /// <summary>获取或设置超时秒数，0 表示不限。</summary>
        public int BulkCopyTimeout { get; set; }

        /// <summary>获取或设置每复制多少行通知一次 <see cref="RowsCopied"/>，0 表示不通知。</summary>
        public int NotifyAfter { get; set; }

        /// <summary>获取或设置复制进度的回调，返回 true 时中止复制。</summary>
        public RowsCopiedDelegate RowsCopied { get; set; }
    }
}
