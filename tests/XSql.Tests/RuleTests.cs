using System;
using System.Data;
using System.Linq;
using Garberex.Data;
using Garberex.Data.XSql;
using Xunit;
using static XSql.Tests.JobTests;

namespace XSql.Tests
{
    /// <summary>The rules of the XSql elements and the error paths the jobs rest on.</summary>
    public class RuleTests
    {
        static long Count(QueryEngineBase engine, ExecuteCommand command)
        {
            var result = engine.ExecuteScalar(command);
            Assert.True(result.IsSucceed, result.ToString());
            return Convert.ToInt64(result.Value);
        }

        [Fact]
        public void If_else_and_switch_case_default_pick_one_branch()
        {
            var engine = Sqlite.NewEngine();
            var doc = Users(engine);
            Assert.Equal(2L, Count(engine, doc.CreateCommand("byStatus", P("Status", 1))));
            var other = doc.CreateCommand("byStatus", P("Status", 2));
            Assert.Equal("SELECT COUNT(*) FROM Users WHERE Status <> 1", Text(other));
            Assert.Equal(1L, Count(engine, other));

            Assert.Equal("SELECT COUNT(*) FROM Users WHERE Status = 2", Text(doc.CreateCommand("switch", P("Status", 2))));
            var fallback = doc.CreateCommand("switch", P("Status", 9).Add("UID", "1"));
            Assert.Equal("SELECT COUNT(*) FROM Users WHERE UID > @UID", Text(fallback));
            Assert.Equal(DbType.Int64, fallback.Parameters["@UID"].Type);
            Assert.Equal(2L, Count(engine, fallback));
        }

        [Fact]
        public void Bind_with_type_and_size_converts_sizes_and_runs()
        {
            var engine = Sqlite.NewEngine();
            var doc = XSqlManager.Create(engine, "<document><xsql name='t'>SELECT COUNT(*) FROM Users WHERE UID = #{UID,int,4}</xsql></document>");
            var command = doc.CreateCommand("t", P("UID", "3"));
            Assert.Equal(DbType.Int32, command.Parameters["@UID"].Type);
            Assert.Equal(4, command.Parameters["@UID"].Size);
            Assert.Equal(1L, Count(engine, command));
        }

        [Fact]
        public void Foreach_binds_each_item_of_the_list()
        {
            var engine = Sqlite.NewEngine();
            var command = Users(engine).CreateCommand("in", new XSqlParameterCollection().AddArray("ids", 1, 3));
            Assert.Equal("SELECT COUNT(*) FROM Users WHERE UID IN ( @ids_0,@ids_1 )", Text(command));
            Assert.Null(command.Parameters["@ids"]);
            Assert.Equal(2L, Count(engine, command));
        }

        [Fact]
        public void Trim_leaves_no_prefix_without_true_children_and_cuts_a_trailing_word()
        {
            var engine = Sqlite.NewEngine();
            var command = Users(engine).CreateCommand("find");
            Assert.Equal("SELECT UID, UserName, Status FROM Users ORDER BY UID", Text(command));
            Assert.Equal(3, engine.ExecuteModels<UserModel>(command).Value.Count);
            var trailing = XSqlManager.Create(engine, "<document><xsql name='t'>SELECT COUNT(*) FROM Users <trim prefix='WHERE' trim='AND|OR'><if test='Status != null'>Status = #{Status,int} AND</if> <if test='UID != null'>UID = #{UID,int} AND</if></trim></xsql></document>");
            var byStatus = trailing.CreateCommand("t", P("Status", 1));
            Assert.Equal("SELECT COUNT(*) FROM Users WHERE Status = @Status", Text(byStatus));
            Assert.Equal(2L, Count(engine, byStatus));
        }

        [Fact]
        public void Include_inserts_another_xsql_and_none_writes_the_value()
        {
            var engine = Sqlite.NewEngine();
            var doc = Users(engine);
            Assert.Equal("SELECT COUNT(*) FROM Users WHERE Status = 1", Text(doc.CreateCommand("active")));
            var ordered = doc.CreateCommand("ordered", P("col", "UID"));
            Assert.Equal("SELECT UserName FROM Users ORDER BY UID DESC", Text(ordered));
            Assert.Equal("cid", engine.ExecuteScalar(ordered).Value);
        }

        [Fact]
        public void Parameters_set_expression_and_query_values_and_report_a_missing_required_one()
        {
            var engine = Sqlite.NewEngine();
            var doc = Users(engine);
            var command = doc.CreateCommand("params", P("Status", 2).Add("Name", "x"));
            Assert.Equal(4L, command.Parameters["@Twice"].Value);
            Assert.Equal(3L, command.Parameters["@Total"].Value);
            Assert.Equal("x", command.Parameters["@Who"].Value);
            Assert.Equal(7L, Count(engine, command));
            Assert.Equal(ParameterDirection.Output, doc.CreateCommand("output").Parameters["@Out"].Direction);

            var missing = Assert.Throws<XSqlException>(() => doc.CreateCommand("params", P("Status", 2)));
            Assert.Equal(XSqlError.NoExists, missing.Error);
            Assert.Equal("Name", missing.AttributeName);
        }

        [Fact]
        public void Tests_pass_only_on_true_and_read_unknown_or_null_values_as_null()
        {
            var engine = Sqlite.NewEngine();
            XSqlManager.Functions["len"] = args => Convert.ToString(args[0]).Length;
            try
            {
                var doc = XSqlManager.Create(engine, "<document><xsql name='t'>SELECT 0"
                    + "<if test='Missing == null and Name == null'>+1</if><if test='Status'>+10</if>"
                    + "<if test=\"Name != null and len(Name) > 2\">+100</if></xsql></document>");
                Assert.Equal("SELECT 0 +1", Text(doc.CreateCommand("t", P("Status", 1).Add("Name", null))));
                Assert.Equal("SELECT 0 +100", Text(doc.CreateCommand("t", P("Name", "abc"))));
            }
            finally
            {
                XSqlManager.Functions.Remove("len");
            }
        }

        [Fact]
        public void Cache_modes_reuse_the_text_they_should()
        {
            var engine = Sqlite.NewEngine();
            var doc = XSqlManager.Create(engine, "<document>"
                + "<xsql name='none' cache='none'>SELECT <if test='x == 1'>1</if><else>2</else>, #{x}</xsql>"
                + "<xsql name='values' cache='values'>SELECT <if test='x == 1'>1</if><else>2</else>, #{x}</xsql>"
                + "<xsql name='names' cache='names'>SELECT <if test='x == 1'>1</if><else>2</else>, #{x}</xsql>"
                + "<xsql name='forever' cache='forever'>SELECT <if test='x == 1'>1</if><else>2</else>, #{x}</xsql>"
                + "<xsql name='ignoring' ignores='y'>SELECT #{x}</xsql>"
                + "</document>");
            foreach (var name in new[] { "none", "values", "names", "forever" })
                Assert.Equal("SELECT 1 , @x", Text(doc.CreateCommand(name, P("x", 1))));

            Assert.Equal("SELECT 2 , @x", Text(doc.CreateCommand("none", P("x", 2))));
            Assert.Equal("SELECT 2 , @x", Text(doc.CreateCommand("values", P("x", 2))));
            var names = doc.CreateCommand("names", P("x", 2));
            Assert.Equal("SELECT 1 , @x", Text(names));
            Assert.Equal(2, names.Parameters["@x"].Value);
            Assert.Equal("SELECT 1 , @x", Text(doc.CreateCommand("forever", P("y", 2))));

            // A collection used for one command serves the next as it was given.
            var reused = P("x", 2).Add("y", 3);
            Assert.Null(doc.CreateCommand("ignoring", reused).Parameters["@y"]);
            Assert.Equal(2, doc.CreateCommand("forever", reused).Parameters["@x"].Value);
            Assert.Equal(3, reused["y"].Value);
        }

        [Fact]
        public void Errors_while_loading_or_compiling_name_the_node()
        {
            var engine = Sqlite.NewEngine();
            var noTest = Assert.Throws<XSqlException>(() => XSqlManager.Create(engine, "<document>\n<xsql name='a'>\n <if>x</if></xsql></document>"));
            Assert.Equal(XSqlError.UnfoundTest, noTest.Error);
            Assert.Equal(3, noTest.Node.LineNumber);

            var doc = XSqlManager.Create(engine, "<document><xsql name='a'><include path='nowhere'/></xsql>"
                + "<xsql name='b'><foreach var='v' in='list'>#{v}</foreach></xsql></document>");
            var unknown = Assert.Throws<XSqlException>(() => doc.CreateCommand("a"));
            Assert.Equal(XSqlError.NoExists, unknown.Error);
            Assert.Equal(1, unknown.Node.LineNumber);
            Assert.Equal(XSqlError.InvalidValue, Assert.Throws<XSqlException>(() => doc.CreateCommand("b")).Error);
        }
    }
}
