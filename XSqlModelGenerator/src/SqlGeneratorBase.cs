/*
 * Runs the catalog queries that each database subclass supplies through one query engine and turns
 * each column row into a FieldSetting. Subclasses only provide the three SQL texts and
 * GetFieldType. GetColumns caches results per name in Global.ColumnsCache, and CreateField relies
 * on every column query returning name, type and nullable in positions 0 to 2.
 */
using System;
using System.Data;
using Garberex.Data;

namespace XSqlModelGenerator
{
    /// <summary>
    /// 读取数据库的表、视图以及表（视图）的列。
    /// 列查询的结果依次为：列名、数据类型、是否可空（YES/NO），之后的列由各数据库自行使用。
    /// </summary>
    public abstract class SqlGeneratorBase
    {
        /// <summary>
        /// Every query goes through this engine; it is set once in the constructor.
        /// </summary>
        private readonly QueryEngineBase _Engine;

        protected SqlGeneratorBase(QueryEngineBase engine)
        {
            _Engine = engine;
        }

        public QueryEngineBase Engine
        {
            get { return _Engine; }
        }

        /// <summary>
        /// 查询所有表名（第一列）。
        /// </summary>
        protected abstract string TablesSql { get; }

        /// <summary>
        /// 查询所有视图名（第一列）。
        /// </summary>
        protected abstract string ViewsSql { get; }

        /// <summary>
        /// 查询一张表的列，{0} 处是表名参数。
        /// </summary>
        protected abstract string ColumnsSql { get; }

        /// <summary>
        /// 列对应的 .NET 类型。
        /// </summary>
        protected abstract Type GetFieldType(DataRow column);

        public Result<DataTable> GetTables()
        {
            return _Engine.ExecuteTable(TablesSql);
        }

        public Result<DataTable> GetViews()
        {
            return _Engine.ExecuteTable(ViewsSql);
        }

        /// <summary>
        /// 列信息缓存在 Global.ColumnsCache 中，renew 时重新读取数据库。
        /// </summary>
        public Result<DataTable> GetColumns(string name, bool renew)
        {
            DataTable table;
            // A cached table is returned without touching the database unless renew is true.
            if (!renew && Global.ColumnsCache.TryGetValue(name, out table))
                return table;

            // The {0} placeholder becomes the engine's parameter marker followed by "name". If the
            // prefix were "@", for example, the SQL would read "... = @name", and the anonymous
            // object supplies its value.
            var sql = string.Format(ColumnsSql, _Engine.ParameterPrefixWithText + "name");
            Result<DataTable> result = _Engine.ExecuteTable(sql, new { name = name });
            // Only successful results are cached, so a failed query is retried next time. A
            // renewed read replaces the older entry.
            if (result.IsSucceed)
                Global.ColumnsCache[name] = result.Value;
            return result;
        }

        /// <summary>
        /// 根据列信息创建字段设置。
        /// </summary>
        public FieldSetting CreateField(DataRow column)
        {
            var fieldName = Convert.ToString(column[0]);
            // A null from GetFieldType falls back to String. PropertyType takes the short type
            // name (for example "Int32") and PropertyFullType takes the full name
            // ("System.Int32").
            var type = GetFieldType(column) ?? System.Types.String;
            var field = new FieldSetting
            {
                FieldName = fieldName,
                PropertyName = SolutionSetting.Current.AutoAliasName ? Global.GetAliasName(fieldName) : fieldName,
                PropertyType = type.Name,
                PropertyFullType = type.FullName,
            };
            // Any other value in the nullable column, or a missing value, leaves AlwaysNullable at
            // its default.
            if (string.Equals(Convert.ToString(column[2]), "YES", StringComparison.OrdinalIgnoreCase))
                field.AlwaysNullable = true;
            return field;
        }

        /// <summary>
        /// Returns true if any part occurs anywhere in dbType, ignoring case; with no parts it
        /// returns false.
        /// </summary>
        protected static bool Has(string dbType, params string[] parts)
        {
            foreach (var part in parts)
                if (dbType.IndexOf(part, StringComparison.OrdinalIgnoreCase) > -1) return true;
            return false;
        }
    }
}
