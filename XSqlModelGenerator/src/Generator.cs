/*
 * Generates a model class and an XSql document for one table from the two template files. Write
 * calls Create and CreateXSql, and both go through Fill, which replaces the #{...} placeholders
 * with table data and the enabled fields' columns, values and properties. WriteFile first moves
 * any existing file of the same name into a timestamped old directory. All paths come from
 * SolutionSetting.Current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace XSqlModelGenerator
{
    /// <summary>
    /// 用模板目录下的 ClassTemplate.txt 与 XSql.txt 生成实体类与 XSql 文件。
    /// 模板中的 #{Namespace}、#{ClassName}、#{ModelName}、#{TableName}、#{ClassComments}、#{Properties}、
    /// #{Columns}、#{Values} 被替换，其余文本原样保留。
    /// </summary>
    public static class Generator
    {
        /// <summary>
        /// 实体目录、XSql 目录与模板目录都有效时返回 true。
        /// </summary>
        public static bool CheckDirectory()
        {
            var setting = SolutionSetting.Current;
            // Both paths must be non-null before Validation is called on them.
            return setting.ModelPath != null && setting.ModelPath.Validation()
                && setting.XSqlPath != null && setting.XSqlPath.Validation()
                && Directory.Exists(setting.TemplatesDirectory);
        }

        /// <summary>
        /// 一次生成所用的旧文件目录（解决方案设置目录下 Old\时间），在第一次移入旧文件时创建。
        /// </summary>
        public static string NewOldDirectory()
        {
            // The name has millisecond precision, giving 17 digits. The directory is only created
            // by WriteFile, and only when there is an existing file to move.
            return Path.Combine(Path.Combine(Global.SolutionSettingFolder, "Old"), DateTime.Now.ToString("yyyyMMddHHmmssfff"));
        }

        /// <summary>
        /// 写入实体类与 XSql 文件并加入项目；已有的同名文件先移入 oldDirectory。
        /// </summary>
        public static void Write(TableSetting table, bool openFile, string oldDirectory)
        {
            var setting = SolutionSetting.Current;
            // Only the class file can be opened, and only the XSql file is passed copyAlways true.
            WriteFile(setting.ModelPath, table.ClassName + table.Language, Create(table), false, openFile, oldDirectory);
            WriteFile(setting.XSqlPath, table.ClassName + SolutionSetting.XSqlFileExtension, CreateXSql(table), true, false, oldDirectory);
        }

        private static void WriteFile(PathItem directory, string fileName, string content, bool copyAlways, bool openFile, string oldDirectory)
        {
            string path = Path.Combine(directory.FullName, fileName);
            if (File.Exists(path))
            {
                Directory.CreateDirectory(oldDirectory);
                string old = Path.Combine(oldDirectory, fileName);
                // Copy with overwrite followed by delete acts as a move that replaces any earlier
                // file of that name in the same old directory.
                File.Copy(path, old, true);
                File.Delete(path);
                Connect.WriteLine("旧文件已移至 " + old);
            }
            directory.Write(path, content, copyAlways, openFile);
        }

        /// <summary>
        /// 生成实体类代码。
        /// </summary>
        public static string Create(TableSetting table)
        {
            var properties = new StringBuilder();
            foreach (var field in table.Fields)
            {
                // Create and Fill skip the same disabled fields, so properties, columns and values
                // stay aligned.
                if (!field.Enabled) continue;
                // An empty per-field comment falls back to the solution-wide text.
                string comments = string.IsNullOrEmpty(field.PropertyComments) ? SolutionSetting.Current.PropertyComments : field.PropertyComments;
                string type = field.PropertyType;
                // Only type names such as "Int32" resolve here; "int" becomes "System.int", which
                // gives null and so never gets "?". "Int32" with AlwaysNullable becomes "Int32?",
                // while the reference type "String" stays as it is.
                Type clrType = Type.GetType("System." + type);
                if (field.AlwaysNullable && clrType != null && clrType.IsValueType) type += "?";
                // A blank line separates properties, with none before the first.
                if (properties.Length > 0) properties.AppendLine();
                properties.AppendLine("        /// <summary>");
                properties.AppendLine("        /// " + Replace(comments, table, field));
                properties.AppendLine("        /// </summary>");
                // The last property ends without a newline, so the template decides what follows
                // it.
                properties.Append("        public " + type + " " + field.PropertyName + " { get; set; }");
            }
            return Fill(SolutionSetting.ClassTemplateFileName, table, properties.ToString());
        }

        /// <summary>
        /// 生成 XSql 文档。
        /// </summary>
        public static string CreateXSql(TableSetting table)
        {
            // A null replacement makes String.Replace remove #{Properties} from the XSql text.
            return Fill(SolutionSetting.XSqlTemplateFileName, table, null);
        }

        private static string Fill(string templateName, TableSetting table, string properties)
        {
            var columns = new List<string>();
            var values = new List<string>();
            foreach (var field in table.Fields)
            {
                if (!field.Enabled) continue;
                columns.Add(field.FieldName);
                // Fields UID and UserName give Columns "UID, UserName" and Values "#{UID},
                // #{UserName}".
                values.Add("#{" + field.PropertyName + "}");
            }
            string text = File.ReadAllText(Path.Combine(SolutionSetting.Current.TemplatesDirectory, templateName));
            // #{TableName} is replaced last, so any copy of it inside text inserted earlier, such
            // as the namespace, is filled too.
            return text.Replace("#{Namespace}", table.Namespace)
                .Replace("#{ClassName}", table.ClassName)
                .Replace("#{ModelName}", table.ModelName)
                .Replace("#{ClassComments}", Replace(table.ClassComments, table, null))
                .Replace("#{Properties}", properties)
                .Replace("#{Columns}", string.Join(", ", columns))
                .Replace("#{Values}", string.Join(", ", values))
                .Replace("#{TableName}", table.TableName);
        }

        private static string Replace(string comments, TableSetting table, FieldSetting field)
        {
            comments = comments.Replace("#{TableName}", table.TableName);
            // Without a field, only #{TableName} is replaced, which is the class comment case.
            return field == null ? comments : comments.Replace("#{FieldName}", field.FieldName);
        }
    }
}
