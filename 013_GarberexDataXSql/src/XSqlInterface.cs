namespace Garberex.Data.XSql
{
    /// <summary>
    /// 表示一个 xsql 编译节点
    /// </summary>
    public interface IXSqlCompile
    {
        /// <summary>
        /// 编译并输出 sql 语句
        /// </summary>
        /// <param name="parameters">传入的参数，如果未传入则为 null。</param>
        /// <returns>输出的 sql 语句</returns>
        string Compile(XSqlParameterCollection parameters);
    }
	/// <summary>
	/// 表示一个 foreach 节点
	/// </summary>
	public interface IXSqlForeachNode : IXSqlTrim, IXSql, IXSqlCompile
	{
		/// <summary>
		/// 获取 foreach 节点设置的元素名称
		/// </summary>
		string Var { get; }
		/// <summary>
		/// 获取 foreach 节点设置的集合
		/// </summary>
		string In { get; }
		/// <summary>
		/// 获取 foreach 节点设置的子节点编号参数名称
		/// </summary>
		string Index { get; }
	}
	/// <summary>
	/// 表示一个 include 节点
	/// </summary>
	public interface IXSqlIncludeNode : IXSql, IXSqlCompile
    {
        /// <summary>
        /// 获取 include 节点设置的加载路径
        /// </summary>
        string Path { get; }
    }
    /// <summary>
    /// 表示一个 test 节点
    /// </summary>
    public interface IXSqlTest : IXSql, IXSqlCompile
    {
        /// <summary>
        /// 获取 test 节点设置的测试的参数名或表达式
        /// </summary>
        string Test { get; }
        /// <summary>
        /// 获取 test 节点测试的参数的前缀
        /// </summary>
        string TestPrefix { get; }
    }

    /// <summary>
    /// 表示一个 text 节点
    /// </summary>
    public interface IXSqlTextNode : IXSql, IXSqlCompile
    {
        /// <summary>
        /// 获取 text 节点设置的文本
        /// </summary>
        string Text { get; }
    }
	/// <summary>
	/// 表示一个公用 trim 节点
	/// </summary>
	public interface IXSqlTrim : IXSql, IXSqlCompile
	{
		/// <summary>
		/// 获取 test 节点设置的可简写的 trim
		/// </summary>
		string Trim { get; }
	}
}
