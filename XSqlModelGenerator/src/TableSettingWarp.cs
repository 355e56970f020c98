/*
 * Loads or builds the setting for one table or view and stores it as a file under the solution
 * setting folder. Find first tries the saved file; otherwise it asks the generator for columns,
 * builds a field for each row, saves the result and only then returns it. Save can be called again
 * after the setting is edited, and it writes to the same path.
 */
using System;
using System.IO;

namespace XSqlModelGenerator
{
    /// <summary>
    /// 表设置及其在解决方案设置目录下的保存位置（Tables\表名.setting）。
    /// </summary>
    public class TableSettingWarp
    {
        private readonly TableSetting _Table;
        private readonly string _Path;

        private TableSettingWarp(TableSetting table, string path)
        {
            _Table = table;
            _Path = path;
        }

        public TableSetting Table
        {
            get { return _Table; }
        }

        /// <summary>
        /// 先读取保存过的设置；没有保存过或 renew 时从数据库读取列，生成新的设置并保存。
        /// </summary>
        public static Result<TableSettingWarp> Find(SqlGeneratorBase generator, string name, bool renew)
        {
            // The table or view name is used directly as the file name, so the path is
            // SolutionSettingFolder\Tables\<name>.setting.
            string path = Path.Combine(Path.Combine(Global.SolutionSettingFolder, "Tables"), name + ".setting");
            if (!renew && File.Exists(path))
            {
                var read = Global.Serializer.Read<TableSetting>(path);
                // If the file cannot be read, or reads as null, control falls through and the
                // setting is rebuilt from the database, which overwrites the file.
                if (read.IsSucceed && read.Value != null)
                    return new TableSettingWarp(read.Value, path);
            }

            // Passing renew also bypasses the column cache, so a renew reads both the columns and
            // the setting afresh.
            var columns = generator.GetColumns(name, renew);
            if (columns.IsFailed)
                return columns.Exception;
            // A name that matches no table or view returns an empty result rather than a failure,
            // so zero rows are reported as an error here.
            if (columns.Value.Rows.Count == 0)
                return "无法找到表或视图 " + name + " 的列。";

            var setting = SolutionSetting.Current;
            var table = new TableSetting
            {
                TableName = name,
                ModelName = setting.AutoAliasName ? Global.GetAliasName(name) : name,
                Namespace = setting.ModelPath == null ? null : setting.ModelPath.NameSpace,
            };
            foreach (System.Data.DataRow row in columns.Value.Rows)
                table.Fields.Add(generator.CreateField(row));

            var warp = new TableSettingWarp(table, path);
            // The new setting is saved before it is returned; if the write fails, the caller gets
            // the exception and no wrapper.
            var saved = warp.Save();
            if (saved.IsFailed)
                return saved.Exception;
            return warp;
        }

        public Result Save()
        {
            // Creates the Tables folder if needed before writing; the call does nothing if the
            // folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(_Path));
            return Global.Serializer.Write(_Path, _Table);
        }
    }
}
