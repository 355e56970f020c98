using System;
using System.IO;
using System.Linq;
using Extensibility;
using XSqlModelGenerator.Views.Forms;
using Xunit;

namespace XSqlModelGenerator.Tests
{
    /// <summary>The rules and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>The add-in connected without UI setup (only the host references are kept).</summary>
        static Session Connected()
        {
            // The add-in is connected as if loaded after startup; OnConnection takes its custom
            // array by ref, so it needs a variable.
            var session = new Session();
            Array custom = new object[0];
            session.Connect.OnConnection(session.Dte.Application, ext_ConnectMode.ext_cm_AfterStartup, session.Dte.AddIn, ref custom);
            return session;
        }

        static EnvDTE.Project Project(Session session)
        {
            return session.Dte.Solution.Projects.Item(1);
        }

        [Fact]
        public void Validation_ChecksFolders_Suffix_Templates_ConnectionString_ThenConnects()
        {
            var session = Connected();
            // A settings file that does not exist still loads and gives defaults, so validation
            // starts from its first check.
            Assert.True(SolutionSetting.Load(Path.Combine(session.Folder, "missing.setting")).IsSucceed);
            var setting = SolutionSetting.Current;
            // Each step below fixes only the field whose check just failed. This makes the asserts
            // follow the order of Validation's checks, and reordering them breaks the test.
            Assert.StartsWith("无效的实体目录。", setting.Validation().Message);

            setting.ModelPath = PathItem.Create(Project(session));
            setting.XSqlPath = PathItem.Create(Project(session).ProjectItems.Item("XSql"));
            // A suffix holding a slash must fail even when both folders are valid.
            setting.ModelSuffix = "a/b";
            Assert.StartsWith("无效的实体后缀名。", setting.Validation().Message);
            setting.ModelSuffix = "Model";
            // An existing but empty templates directory must fail.
            setting.TemplatesDirectory = Directory.CreateDirectory(Path.Combine(session.Folder, "empty")).FullName;
            Assert.StartsWith("模板目录下不存在任何的模板项。", setting.Validation().Message);
            setting.TemplatesDirectory = null; // the add-in's Templates\Default
            Assert.StartsWith("无效的连接字符串。", setting.Validation().Message);

            setting.ConnectionProvider = Garberex.Data.QueryEngineProvider.SQLite;
            // This message comes from SQLite opening the file, so it is matched anywhere in the
            // text rather than as a prefix.
            setting.ConnectionString = "Data Source=" + Path.Combine(session.Folder, "no-such-folder", "x.db");
            Assert.Contains("unable to open database file", setting.Validation().Message);
            setting.ConnectionString = "Data Source=" + session.Database;
            Assert.True(setting.Validation().IsSucceed);
            // A successful validation also picks the generator for the provider and shares its
            // engine with System.My.Engine.
            Assert.IsType<SQLiteGenerator>(SolutionSetting.SqlGenerator);
            Assert.Same(SolutionSetting.SqlGenerator.Engine, System.My.Engine);
            Assert.True(Directory.Exists(Path.Combine(session.Folder, "App", "XSql"))); // a missing folder is made
        }

        [Fact]
        public void PathItem_OfAnotherSolution_IsInvalid()
        {
            var item = PathItem.Create(Project(Connected()));
            Connected(); // another solution is open now
            // A PathItem made in a solution that is no longer open fails validation.
            Assert.False(item.Validation());
        }

        [Fact]
        public void Load_OfAnUnreadableFile_GivesDefaultsAndTheError()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".setting");
            File.WriteAllText(path, "not a settings file");
            var result = SolutionSetting.Load(path);
            Assert.True(result.IsFailed);
            // A failed load still resets Current to defaults, with suffix "Model" and no model
            // path.
            Assert.Equal("Model", SolutionSetting.Current.ModelSuffix);
            Assert.Null(SolutionSetting.Current.ModelPath);
        }

        [Fact]
        public void AliasName_UpperCasesAfterUnderscores_AndDropsSingleOnes()
        {
            Assert.Equal("UserName", Global.GetAliasName("USER_NAME"));
            // A leading underscore is kept, and a double underscore leaves a single one.
            Assert.Equal("_Id", Global.GetAliasName("_id"));
            Assert.Equal("Order_Id", Global.GetAliasName("order__id"));
        }

        [Fact]
        public void Create_NullableValueTypesOnly_SkipsDisabledFields_FillsComments()
        {
            // Fresh defaults make the suffix "Model", so the class is named UserModel.
            SolutionSetting.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".setting"));
            var table = new TableSetting { TableName = "t_user", ModelName = "User", Namespace = "App" };
            // AlwaysNullable false keeps a value type plain; true adds "?" only to value types, so
            // String stays String.
            table.Fields.Add(new FieldSetting { FieldName = "ID", PropertyName = "Id", PropertyType = "Int32", AlwaysNullable = false });
            table.Fields.Add(new FieldSetting { FieldName = "AGE", PropertyName = "Age", PropertyType = "Int32", AlwaysNullable = true });
            table.Fields.Add(new FieldSetting { FieldName = "NAME", PropertyName = "Name", PropertyType = "String", AlwaysNullable = true });
            // A disabled field is left out of both the class and the INSERT.
            table.Fields.Add(new FieldSetting { FieldName = "SECRET", PropertyName = "Secret", PropertyType = "String", Enabled = false });

            string code = Generator.Create(table);
            Assert.Contains("public class UserModel", code);
            Assert.Contains("public Int32 Id { get; set; }", code);
            Assert.Contains("public Int32? Age { get; set; }", code);
            Assert.Contains("public String Name { get; set; }", code);
            Assert.DoesNotContain("Secret", code);
            Assert.Contains("表示数据库表 t_user 字段 AGE 的属性映射。", code);
            // Columns come from FieldName and parameters from PropertyName, in field order.
            Assert.Contains("INSERT INTO t_user (ID, AGE, NAME) VALUES (#{Id}, #{Age}, #{Name})", Generator.CreateXSql(table));
        }

        [Fact]
        public void TableSettings_UnknownTableIsAnError_RenewReadsTheDatabaseAgain()
        {
            var session = new Session();
            // This runs the add-in once through its UI with the sample database, so
            // SolutionSetting.SqlGenerator is set for the checks below.
            Ui.Run(() =>
            {
                Ui.Reset();
                session.AnswerSettings(session.Database);
                var main = session.Start();
                main.Tag = 1;
                main.Close();
            });
            var generator = SolutionSetting.SqlGenerator;
            // An unknown table gives a failed result with a message, not an exception.
            Assert.StartsWith("无法找到表或视图 nothing", TableSettingWarp.Find(generator, "nothing", false).Message);

            // This lookup happens before the column is added, so later lookups with false return
            // what was saved then.
            Assert.True(TableSettingWarp.Find(generator, "sys_role", false).IsSucceed);
            Assert.True(generator.Engine.ExecuteNonQuery("ALTER TABLE sys_role ADD COLUMN note TEXT").IsSucceed);
            Assert.Equal(2, TableSettingWarp.Find(generator, "sys_role", false).Value.Table.Fields.Count); // the saved settings
            // With true the columns are read again, and the added one comes last.
            Assert.Equal("note", TableSettingWarp.Find(generator, "sys_role", true).Value.Table.Fields.Last().FieldName);
        }
    }
}
