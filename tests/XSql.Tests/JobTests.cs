using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Garberex.Data;
using Garberex.Data.XSql;
using Xunit;

namespace XSql.Tests
{
    /// <summary>One test per XSql job, on SQLite.</summary>
    public class JobTests
    {
        internal static IXSqlDocument Users(QueryEngineBase engine)
        {
            XSqlManager.Remove<UserModel>();
            return engine.Register<UserModel>(Sqlite.Path_("Users.xsql"));
        }

        internal static XSqlParameterCollection P(string name, object value)
        {
            return new XSqlParameterCollection().Add(name, value);
        }

        internal static string Text(ExecuteCommand command)
        {
            return Regex.Replace(command.CommandText, @"\s+", " ").Trim();
        }

        [Fact]
        public void register_create_and_package_load_documents()
        {
            var engine = Sqlite.NewEngine();
            var doc = Users(engine);
            Assert.Same(doc, Db<UserModel>.Document);
            Assert.Equal(Sqlite.Path_("Users.xsql"), doc.Path);
            Assert.NotNull(doc["whereActive"]);   // from the top-level <include> of Common.xsql

            var created = XSqlManager.Create(engine, File.ReadAllText(Sqlite.Path_("Common.xsql")));
            Assert.Equal("WHERE Status = 1", created.CreateCommand("whereActive").CommandText);

            XSqlPackage.Load(Sqlite.Path_("Package.xml"));
            XSqlManager.Remove<PackageModel>();
            Assert.Equal(3L, Db<PackageModel>.ExecuteScalar("count").Value);
            Assert.Same(engine, Db<PackageModel>.Document.Engine);
        }

        [Fact]
        public void xsql_renders_sql_and_parameters_and_runs()
        {
            var engine = Sqlite.NewEngine();
            var command = Users(engine).CreateCommand("find", P("Name", "cid").Add("Status", "1"));
            Assert.Equal("SELECT UID, UserName, Status FROM Users WHERE UserName = @Name AND Status = @Status ORDER BY UID", Text(command));
            Assert.Equal(1, command.Parameters["@Status"].Value);
            Assert.Equal(DbType.Int32, command.Parameters["@Status"].Type);
            Assert.Equal(3L, engine.ExecuteModel<UserModel>(command).Value.UID);
        }

        [Fact]
        public void Db_and_DbContext_execute_named_xsql()
        {
            var engine = Sqlite.NewEngine();
            Users(engine);
            Assert.Equal(new long[] { 1, 3 }, Db<UserModel>.ExecuteModels("find", P("Status", 1)).Value.Select(m => m.UID));
            Assert.Equal("bob", Db<UserModel>.ExecuteModel("find", P("UID", 2)).Value.UserName);
            Assert.Equal(2L, Db<UserModel>.ExecuteScalar("active").Value);
            Assert.Equal(1, Db<UserModel>.ExecuteNonQuery("rename", P("UID", 2).Add("Name", "bea")).Value);
            Assert.Equal("bea", Db<UserModel>.ExecuteTable("find", P("UID", 2)).Value.Rows[0]["UserName"]);
            Assert.Equal(3, Db<UserModel>.ExecuteDataSet("find").Value.Tables[0].Rows.Count);

            var failed = Db<UserModel>.ExecuteTransaction(
                new TransactionArgument("insert", P("UID", 4).Add("Name", "dan").Add("Status", 1)),
                new TransactionArgument("insert", P("UID", 1).Add("Name", "dup").Add("Status", 1)));
            Assert.True(failed.IsFailed);
            Assert.Equal(1, failed.ErrorIndex);
            Assert.Equal(3L, engine.ExecuteScalar("SELECT COUNT(*) FROM Users").Value);

            using (var context = Db<UserModel>.Context)
            {
                Assert.True(context.ExecuteTransaction(new TransactionArgument("insert", P("UID", 4).Add("Name", "dan").Add("Status", 2))).IsSucceed);
                Assert.Equal("dan", context.ExecuteModel("find", P("UID", 4)).Value.UserName);
            }
        }

        [Fact]
        public void factory_document_saves_and_loads_again()
        {
            var engine = Sqlite.NewEngine();
            var f = new XSqlFactory(engine);
            var doc = f.Create(f.XSql("byStatus", XSqlCacheMode.Names, null,
                f.Text("SELECT COUNT(*) FROM Users WHERE "),
                f.If("Status == 1", f.Text("Status = #{Status,int}")),
                f.Else(f.Text("Status <> #{Status,int}"))));
            var file = Path.Combine(Path.GetTempPath(), "xsql-" + Guid.NewGuid().ToString("N") + ".xsql");
            doc.Save(file);
            Assert.Equal(doc.CreateXml(), XSqlManager.Create(engine, File.ReadAllText(file)).CreateXml());

            XSqlManager.Remove("XSql.Tests.Saved");
            var loaded = engine.Register("XSql.Tests.Saved", file);
            Assert.Equal(2L, engine.ExecuteScalar(loaded.CreateCommand("byStatus", P("Status", 1))).Value);
            Assert.Equal(XSqlCacheMode.Names, loaded["byStatus"].CacheMode);
        }

        [Fact]
        public void malformed_document_and_unknown_name_give_XSqlException()
        {
            var engine = Sqlite.NewEngine();
            var bad = Assert.Throws<XSqlException>(() => engine.Register("XSql.Tests.Bad", Sqlite.Path_("Bad.xsql")));
            Assert.Equal(XSqlError.UnfoundAttribute, bad.Error);
            Assert.Equal(4, bad.Node.LineNumber);
            Assert.Equal(4, bad.Node.LinePosition);
            Assert.Contains("行 4 行位置 4", bad.Message);

            var unknown = Assert.Throws<XSqlException>(() => Users(engine).CreateCommand("nothing"));
            Assert.Equal(XSqlError.NoExists, unknown.Error);
        }
    }
}
