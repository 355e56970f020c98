namespace Garberex.Data
{
    /// <summary>
    /// Provides a base class for implementing pagination. Pagination is simply the ablity to limit the size of a specific page. That 
    /// limit is usually (page - 1) * page size.
    /// </summary>
    public abstract class PaginationBase
    {
        /// <summary>
        /// Pages start at 1; no range check is made, so zero or negative pages produce negative row
        /// bounds when a subclass uses them.
        /// </summary>
        private int _Page;
        /// <summary>
        /// Gets or sets the default page number (starting at 1)
        /// </summary>
        public int Page { get { return _Page; } set { _Page = value; } }
        /// <summary>
        /// Zero gives an empty page; together with Page it sets the row window, e.g. page 3 of size
        /// 10 covers rows 21 to 30.
        /// </summary>
        private int _PageSize;
        /// <summary>
        /// Gets or sets the default page size (number of rows on a particular page)
        /// </summary>
        public int PageSize { get { return _PageSize; } set { _PageSize = value; } }

        /// <summary>
        /// Executes the paginated query
        /// </summary>
        /// <param name="engine">Query engine used to query results</param>
        /// <returns></returns>
        public abstract TableResult Execute(QueryEngineBase engine);

        /// <summary>
        /// Initializes an instance of the class
        /// </summary>
        public PaginationBase() : this(1,10) { }
        /// <summary>
        /// Initializes an instance of the class using the page and size
        /// </summary>
        /// <param name="page">The page to start on</param>
        /// <param name="pageSize">Default page size</param>
        public PaginationBase(int page, int pageSize)
        {
            // The parameterless constructor chains here with page 1 and size 10.
            _Page = page;
            _PageSize = pageSize;
        }
    }

}
