/*
 * Holds the name of a procedure or data view together with the parameters to run it with, as one
 * argument of a transaction. The parameter collection is created on first read, so callers can add
 * parameters without a null check.
 */
namespace Garberex.Data
{
    public class TransactionArgument
    {
        string _Name;
        XSqlParameterCollection _Parameters;

        /// <summary>
        /// 执行过程或数据视图名称
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// 执行参数
        /// </summary>
        public XSqlParameterCollection Parameters
        {
            get
            {
                // The two-argument constructor may store null here; this getter then puts an empty
                // collection in its place.
                if (_Parameters == null)
                {
                    _Parameters = new XSqlParameterCollection();
                }
                return _Parameters;
            }
        }

        /// <summary>
        /// 初始化事务参数实例
        /// </summary>
        public TransactionArgument()
        {

        }

        public TransactionArgument(string name, XSqlParameterCollection parameters)
        {
            _Name = name;
            _Parameters = parameters;
        }
    }
}
