using System;

namespace Garberex.Data
{
    /// <summary>
    /// Provides a very simplistic implementation of pagination. It wraps a query based on the number of rows per page and page
    /// number.
    /// </summary>
    public class OraclePagination : PaginationBase
    {
        /// <summary>
        /// Placeholders: {0} inner query, {1} row number alias, {2} rows to skip, {3} last row
        /// kept. The upper bound must sit inside the rownum subquery, and the lower bound outside,
        /// because rownum only counts rows already returned.
        /// </summary>
        private const string PageFormat = "SELECT * FROM\r\n     (\r\n     SELECT  rownum {1},a.*\r\n     FROM\r\n          (\r\n         {0}\r\n          ) a\r\n     WHERE rownum <= {3}\r\n     ) b\r\nWHERE {1} > {2}";

        private ExecuteCommand _Command;
        /// <summary>
        /// Init an instance of the class
        /// </summary>
        public OraclePagination()
        {
        }

        /// <summary>
        /// Init an instance of the class
        /// </summary>
        /// <param name="page">Initial page</param>
        /// <param name="pageSize">Initial page size</param>
        public OraclePagination(int page, int pageSize)
            : base(page, pageSize)
        {
        }

        /// <summary>
        /// Init an instance of the class
        /// </summary>
        /// <param name="command">Command to execute using pagination</param>
        public OraclePagination(ExecuteCommand command)
        {
            Command = command;
        }

        /// <summary>
        /// Init an instance of the class
        /// </summary>
        /// <param name="command">Command to execute using pagination</param>
        /// <param name="page">Initial page</param>
        /// <param name="pageSize">Initial page size</param>
        public OraclePagination(ExecuteCommand command, int page, int pageSize)
            : base(page, pageSize)
        {
            Command = command;
        }

        /// <summary>
        /// Becomes the alias of the row number column in each result, so it must not clash with a
        /// column of the wrapped query.
        /// </summary>
        private string _RowNumberName = "RN";
        /// <summary>
        /// Used to identify the row number identifier, default RN
        /// </summary>
        public string RowNumberName
        {
            get
            {
                return _RowNumberName;
            }
            set
            {
                _RowNumberName = value;
            }
        }

        /// <summary>
        /// Gets or sets the command use to execute the query statement
        /// </summary>
        public ExecuteCommand Command
        {
            get
            {
                return _Command;
            }
            set
            {
                _Command = value;
            }
        }

        /// <summary>
        /// Executes a cloned version of the statement wrapped with oracle's pagination 
        /// </summary>
        /// <param name="engine">Query engine used to process the results</param>
        /// <returns></returns>
        public override TableResult Execute(QueryEngineBase engine)
        {
            if (engine == null) throw new ArgumentNullException("engine");
            // Paginating needs a command; without one nothing can be wrapped.
            if (_Command == null) throw new ArgumentNullException("_Command");
            // Works on a clone so the stored command text stays unwrapped and Execute can run
            // again for other pages without nesting wrappers.
            ExecuteCommand cmd = _Command.Clone() as ExecuteCommand;
            // Rows to skip, e.g. page 2 of size 10 gives 10, keeping rows 11 to 20.
            int start = (Page - 1) * PageSize;
            // Last row number kept; page 2 of size 10 gives 20. Large values can overflow int.
            int end = Page * PageSize;
            // The original text is placed unescaped inside the wrapper, so it must be one complete
            // SELECT without a trailing semicolon.
            cmd.CommandString = string.Format(PageFormat, cmd.CommandString, _RowNumberName, start, end);
            return engine.ExecuteTable(cmd);
        }
    }

}
