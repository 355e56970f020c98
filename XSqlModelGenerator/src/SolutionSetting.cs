/*
 * Holds the generator's solution-wide settings as one shared instance, which Load reads from a
 * serialized file and Save writes back to the same path. Load must run before Current, Save or any
 * instance member is used, because Load records SettingPath and leaves Current non-null. The
 * instance stores the output paths, model suffix, template folder, connection details and comment
 * templates. CreateEngine turns the provider and connection string into a query engine. Validation
 * checks the settings in order, tests the connection, and then publishes the engine and a matching
 * SQL generator through static state.
 */
using System;
using System.IO;
using Garberex.Serialization;
using Garberex.Data;

namespace XSqlModelGenerator
{
    /// <summary>
    /// 项目路径。
    /// </summary>
    public class ProjectPathItem
    {
        /// <summary>
        /// 初始化 <see cref=" ProjectPathItem"/> 类的新实例。
        /// </summary>
        public ProjectPathItem()
        {
        }
    }

    public class SolutionSetting
    {
        /// <summary>
        /// XSql文件后缀名。
        /// </summary>
        public const string XSqlFileExtension = ".xsql";

        /// <summary>
        /// 实体模板名称。
        /// </summary>
        public const string ClassTemplateFileName = "ClassTemplate.txt";

        /// <summary>
        /// XSql模板名称。
        /// </summary>
        public const string XSqlTemplateFileName = "XSql.txt";

        /// <summary>
        /// Default comment templates with #{TableName} and #{FieldName} placeholders; the
        /// ClassComments and PropertyComments getters return these whenever the stored value is
        /// null or empty.
        /// </summary>
        private const string DefaultClassComments = "表示数据库表 #{TableName} 的模型映射。";
        private const string DefaultPropertyComments = "表示数据库表 #{TableName} 字段 #{FieldName} 的属性映射。";

        /// <summary>
        /// Assigned only by Load and stays null until Load is first called.
        /// </summary>
        private static SolutionSetting _Current;

        public static SolutionSetting Current { get { return _Current; } }

        public static string SettingPath;

        /// <summary>
        /// Current is non-null on return. A missing file gives default settings and success. A
        /// failed read gives default settings and that read's failed result. A successful read that
        /// produced null also falls back to defaults and returns that read's result.
        /// </summary>
        public static Result Load(string path)
        {
            _Current = null;
            // Recorded even when the file does not exist, so a later Save writes to this path.
            SettingPath = path;
            var result = Result.Successfully;
            if (File.Exists(path))
            {
                var xr = Global.Serializer.Read<SolutionSetting>(path);
                if (xr.IsSucceed)
                {
                    _Current = xr.Value;
                    if (_Current != null)
                        return result;
                }

                result = xr;
            }

            _Current = new SolutionSetting();

            return result;
        }

        /// <summary>
        /// Writes to the path from the most recent Load; before any Load, both SettingPath and
        /// Current are null.
        /// </summary>
        public static Result Save()
        {
            return Global.Serializer.Write(SettingPath, _Current);
        }

        private PathItem _ModelPath;
        private PathItem _XSqlPath;
        private string _ModelSuffix = "Model";
        string _TemplatesDirectory;
        QueryEngineProvider _ConnectionProvider;
        string _ConnectionString;
        string _ClassComments = DefaultClassComments;
        string _PropertyComments = DefaultPropertyComments;
        bool _AutoAliasName = false;
        bool _AlwaysNullable = true;

        public PathItem ModelPath
        {
            get { return _ModelPath; }
            set { _ModelPath = value; }
        }

        public PathItem XSqlPath
        {
            get { return _XSqlPath; }
            set { _XSqlPath = value; }
        }

        public string ModelSuffix
        {
            get { return _ModelSuffix; }
            set { _ModelSuffix = value; }
        }

        /// <summary>
        /// Static and assigned only by a Validation that passes every check, so it follows the last
        /// validated settings rather than any particular instance.
        /// </summary>
        public static SqlGeneratorBase SqlGenerator;

        /// <summary>
        /// A null field means the Templates\Default folder under the application directory; any
        /// assigned value, even an empty string, is returned as is.
        /// </summary>
        public string TemplatesDirectory
        {
            get
            {
                if (_TemplatesDirectory == null)
                    return GA.AppDirectory + "Templates\\Default";

                return _TemplatesDirectory;
            }
            set
            {
                _TemplatesDirectory = value;
            }
        }

        public QueryEngineProvider ConnectionProvider
        {
            get { return _ConnectionProvider; }
            set { _ConnectionProvider = value; }
        }

        public string ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }

        /// <summary>
        /// An empty value reads back as the default, so the class comment template cannot be
        /// cleared to nothing.
        /// </summary>
        public string ClassComments
        {
            get
            {
                if (string.IsNullOrEmpty(_ClassComments))
                    return DefaultClassComments;

                return _ClassComments;
            }
            set
            {
                _ClassComments = value;
            }
        }

        /// <summary>
        /// Follows the same fallback rule as ClassComments, using the property template.
        /// </summary>
        public string PropertyComments
        {
            get
            {
                if (string.IsNullOrEmpty(_PropertyComments))
                    return DefaultPropertyComments;

                return _PropertyComments;
            }
            set
            {
                _PropertyComments = value;
            }
        }

        public bool AutoAliasName
        {
            get { return _AutoAliasName; }
            set { _AutoAliasName = value; }
        }

        public bool AlwaysNullable
        {
            get { return _AlwaysNullable; }
            set { _AlwaysNullable = value; }
        }

        /// <summary>
        /// Both OleDb provider values map to the same engine type; a provider value outside the
        /// listed cases throws NotSupportedException carrying the enum name.
        /// </summary>
        public QueryEngineBase CreateEngine()
        {
            switch (_ConnectionProvider)
            {
                case QueryEngineProvider.Microsoft_SQL_Server:
                    return new MsSqlQuery(_ConnectionString);
                case QueryEngineProvider.Microsoft_OleDb_Before_2003:
                case QueryEngineProvider.Microsoft_OleDb_After_2007:
                    return new OleDbQuery(_ConnectionString);
                case QueryEngineProvider.SQLite:
                    return new SQLiteQuery(_ConnectionString);
                case QueryEngineProvider.Oracle:
                    return new OracleQuery(_ConnectionString);
                case QueryEngineProvider.MySql:
                    return new MySqlQuery(_ConnectionString);
                default:
                    throw new NotSupportedException(_ConnectionProvider.ToString());
            }
        }

        /// <summary>
        /// 验证设置有效性。
        /// 同时会将 My 赋予该连接。
        /// </summary>
        public Result Validation()
        {
            // Checks run in this order and stop at the first failure, returning its message string
            // as the Result; the connection is tested only after every path and name check has
            // passed.
            if (_ModelPath == null || !_ModelPath.Validation())
                return "无效的实体目录。\r\n" + _ModelPath;
            if (_XSqlPath == null || !_XSqlPath.Validation())
                return "无效的 XSql 目录。\r\n" + _XSqlPath;
            // IndexOfAny yields -1 when the suffix has no character that is invalid in a file
            // name, so any other value rejects it.
            if (string.IsNullOrEmpty(_ModelSuffix) || _ModelSuffix.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
                return "无效的实体后缀名。\r\n" + _ModelSuffix;
            // Reads the property rather than the field, so an unset directory is checked as the
            // default template folder.
            if (string.IsNullOrEmpty(TemplatesDirectory) || !Directory.Exists(TemplatesDirectory))
                return "无效的模板目录。\r\n" + TemplatesDirectory;
            if (Directory.GetFiles(TemplatesDirectory).Length == 0)
                return "模板目录下不存在任何的模板项。\r\n" + TemplatesDirectory;
            if (string.IsNullOrEmpty(_ConnectionString))
                return "无效的连接字符串。\r\n" + _ConnectionString;

            // A failed connection test is reported through the exception carried by the test
            // result.
            var engine = CreateEngine();
            var result = engine.TestConnection();
            if (result.IsFailed)
                return result.Exception;

            // Generators exist only for Oracle, SQLite and SQL Server. OleDb and MySql engines can
            // pass the connection test and still end validation with a message, leaving
            // SqlGenerator and My as they were.
            switch (_ConnectionProvider)
            {
                case QueryEngineProvider.Oracle:
                    SqlGenerator = new OracleGenerator(engine);
                    break;
                case QueryEngineProvider.SQLite:
                    SqlGenerator = new SQLiteGenerator(engine);
                    break;
                case QueryEngineProvider.Microsoft_SQL_Server:
                    SqlGenerator = new MsSqlGenerator(engine);
                    break;
                case QueryEngineProvider.Microsoft_OleDb_Before_2003:
                case QueryEngineProvider.Microsoft_OleDb_After_2007:
                case QueryEngineProvider.MySql:
                default:
                    return "骚蕊，暂时不支持此类型的数据库。";
            }

            // Reached only after a generator was chosen, so My and SqlGenerator are both set from
            // the same engine.
            My.SetEngine(engine);

            return result;
        }
    }
}
