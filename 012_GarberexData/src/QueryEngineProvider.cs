namespace Garberex.Data
{
    /// <summary>
    /// 指定要创建的 <see cref="QueryEngineBase"/> 引擎类型。
    /// </summary>
    [System.Serializable]
    public enum QueryEngineProvider
    {
        /// <summary>
        /// 指定要创建 <see cref="Microsoft_SQL_Server"/> 引擎（对应 SqlClient）。
        /// </summary>
        Microsoft_SQL_Server = 0,

        /// <summary>
        /// 指定要创建 <see cref="Microsoft_OleDb_Before_2003"/> 引擎（对应 Jet.OleDb）。
        /// </summary>
        Microsoft_OleDb_Before_2003 = 1,

        /// <summary>
        /// 指定要创建 <see cref="Microsoft_OleDb_After_2007"/> 引擎（对应 Access.OleDb）。
        /// </summary>
        Microsoft_OleDb_After_2007 = 2,

        /// <summary>
        /// 指定要创建 <see cref="SQLite"/> 引擎（对应 System.Data.SQLite.SQLiteConnection）。
        /// </summary>
        SQLite = 3,

        /// <summary>
        /// 指定要创建 <see cref="Oracle"/> 引擎（对应 DDTek.Oracle）。
        /// </summary>
        Oracle = 4,
        /// <summary>
        /// Every member has an explicit number. A new engine needs a new number, because
        /// renumbering would change what any stored or compared integer value means.
        /// </summary>
        MySql = 5
    }
}
