using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 指定 SQL 语句的执行类型。
    /// </summary>
    public enum ExecuteType
    {
        /// <summary>
        /// 表示执行类型 <see cref="ExecuteNoQuery()"/>。
        /// </summary>
        NoQuery = 1,
        /// <summary>
        /// 表示执行类型 <see cref="ExecuteScalar()"/>。
        /// </summary>
        Scalar = 2,
        /// <summary>
        /// 表示执行类型 <see cref="ExecuteReader()"/> 。
        /// </summary>
        Reader = 4,
        /// <summary>
        /// 表示执行类型 <see cref="ExecuteDataSet()"/>。
        /// </summary>
        DataSet = 8,
        /// <summary>
        /// 表示执行类型 <see cref="ExecuteTable()"/>。
        /// </summary>
        Table = 16,
        /// <summary>
        /// 表示执行类型 <see cref="ExecuteMultiNoQuery()"/>。
        /// </summary>
        MultiNoQuery = 32,
        /// <summary>
        /// 表示执行类型 <see cref="ExecuteTransaction()"/>。
        /// </summary>
        Transaction = 64,
        /// <summary>
        /// 表示执行类型 <see cref="ExecuteValues()"/>。
        /// </summary>
        Values = 128,
        /// <summary>
        /// 表示执行类型未知。
        /// </summary>
        Unknow = 0
    }
}
