using System;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 用于 Oracle 数据库的分页包装类。
    /// </summary>
    public class OraclePagination : PaginationBase
    {
        /// <summary>
        /// {0} is the inner query, {1} the row number alias, {2} the exclusive lower bound and {3}
        /// the inclusive upper bound. The middle query fixes the row numbers and caps them at the
        /// upper bound. Only then does the outer query filter on the alias, because rownum itself
        /// is still being assigned inside the middle query.
        /// </summary>
        private const string PageFormat = "SELECT * FROM\r\n     (\r\n     SELECT  rownum {1},a.*\r\n     FROM\r\n          (\r\n         {0}\r\n          ) a\r\n     WHERE rownum <= {3}\r\n     ) b\r\nWHERE {1} > {2}";
        private ExecuteCommand _Command;
        private string _RowNumberName = "RN";
        /// <summary>
        /// 用于 Oracle 数据库的分页包装类。
        /// </summary>
        public OraclePagination() { }
        /// <summary>
        /// 初始化 OraclePagination 的新实例。
        /// </summary>
        /// <param name="page">页号。</param>
        /// <param name="pageSize">每页记录数。</param>
        public OraclePagination(int page, int pageSize) : base(page, pageSize) { }
        /// <summary>
        /// 初始化 OraclePagination 的新实例。
        /// </summary>
        /// <param name="command">数据库执行命令。</param>
        public OraclePagination(ExecuteCommand command) {
            Command = command;
        }
        /// <summary>
        /// 初始化 OraclePagination 的新实例。
        /// </summary>
        /// <param name="command">数据库执行命令。</param>
        /// <param name="page">页号。</param>
        /// <param name="pageSize">每页记录数。</param>
        public OraclePagination(ExecuteCommand command, int page, int pageSize) : base(page, pageSize)
        {
            Command = command;
        }
        /// <summary>
        /// 获取或设置行号的字段名，默认是 RN。
        /// </summary>
        public string RowNumberName {
            get { return _RowNumberName; }
            set { _RowNumberName = value; }
        }
        /// <summary>
        /// 获取或设置该分页的数据库执行命令。
        /// </summary>
        public ExecuteCommand Command
        {
            get { return _Command; }
            set { _Command = value; }
        }
        /// <summary>
        /// 获得包装了分页的数据库执行命令。
        /// </summary>
        public override TableResult Execute(QueryEngineBase engine)
        {
            if (engine == null) throw new ArgumentNullException("engine");
            if (_Command == null) throw new ArgumentNullException("_Command");
            // Works on a clone, so the stored command keeps its unpaged text and the same instance
            // can fetch other pages.
            ExecuteCommand cmd = _Command.Clone() as ExecuteCommand;
            // Page is 1-based: page 3 with PageSize 20 gives lower 40 and upper 60, which keeps
            // rows 41 to 60.
            int @lower = (Page - 1) * PageSize;
            int @upper = Page * PageSize;
            cmd.CommandText = string.Format(PageFormat, cmd.CommandText, _RowNumberName, @lower, @upper);
            return engine.ExecuteTable(cmd);
        }
    }
}
