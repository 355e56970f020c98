/*
 * Named parameter element exposing an ADO.NET direction, a required flag and To.
 */
using System.Data;

namespace Garberex.Data.XSql {
    public interface IXSqlParameterNode : INameNode{
        ParameterDirection Direction { get; }
        bool Required { get; }
        string To { get; }
    }
}
