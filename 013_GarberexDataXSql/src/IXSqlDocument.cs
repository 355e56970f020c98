using System.Data.Common;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// 接口XSql定义文档。
    /// </summary>
    public interface IXSqlDocument
    {
        /// <summary>
        /// 获取名为<paramref name="name"/>的XSql节点。
        /// </summary>
        /// <param name="name">指定XSql名称。</param>
        /// <returns>返回名为<paramref name="name"/>的XSql节点。未找到返回空引用(Visual Basic中为Nothing)。</returns>
        IXSqlNode this[string name] { get; }

        /// <summary>
        /// 获取数据对象。
        /// </summary>
        QueryEngineBase Engine { get; }

        /// <summary>
        /// 获取Xsql节点集合。
        /// </summary>
        XSqlCollection XSqls { get; }

        /// <summary>
        /// 创建名为<paramref name="name"/>的XSql的命令对象。
        /// </summary>
        /// <param name="name">指定XSql名称。</param>
        /// <returns>如果成功返回ExecuteCommand类型。</returns>
        ExecuteCommand CreateCommand(string name);

        /// <summary>
        /// 使用<paramref name="parameters"/>指定参数，创建名为<paramref name="name"/>的XSql的命令对象。
        /// </summary>
        /// <param name="name">指定XSql名称。</param>
        /// <param name="parameters">包含XSql参数的 Garberex.Data.XSql.XSqlParameterCollection对象。</param>
        /// <returns>如果成功返回ExecuteCommand类型。</returns>
        ExecuteCommand CreateCommand(string name, XSqlParameterCollection parameters);

        /// <summary>
        /// 创建指定XSql的命令对象。
        /// </summary>
        /// <param name="xsql">需要创建命名对象的XSql。</param>
        /// <returns>如果成功返回ExecuteCommand类型。</returns>
        ExecuteCommand CreateCommand(IXSqlNode xsql);

        /// <summary>
        /// 使用<paramref name="parameters"/>指定参数，创建指定XSql的命令对象。
        /// </summary>
        /// <param name="xsql">需要创建命名对象的XSql。</param>
        /// <param name="parameters">包含XSql参数的 Garberex.Data.XSql.XSqlParameterCollection对象。</param>
        /// <returns>如果成功返回ExecuteCommand类型。</returns>
        ExecuteCommand CreateCommand(IXSqlNode xsql, XSqlParameterCollection parameters);
    }
}
