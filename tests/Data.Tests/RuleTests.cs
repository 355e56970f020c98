/*
 * Checks the SQLite engine's rules on a file database seeded with the single row (1, 'ann'). It
 * covers parameter naming and cloning, failures returned as result objects instead of thrown, a
 * conflicting update, batch callbacks with transaction rollback, and misuse of contexts and the
 * engine manager. xUnit builds a new instance for each test, so each test gets its own file, which
 * Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using Garberex.Data;
using Xunit;

namespace Garberex.Data.Tests
{
    /// <summary>Rules and error paths the jobs rest on (on SQLite, one temporary file per test).</summary>
    public class RuleTests : IDisposable
    {
        private readonly string _File = Path.Combine(Path.GetTempPath(), "gx-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly SQLiteQuery Engine;

        public RuleTests()
        {
            Engine = new SQLiteQuery(_File, null);
            // If creating or seeding the table fails, the constructor fails the test before it
            // runs.
            Assert.True(Engine.ExecuteNonQuery("CREATE TABLE t (id INTEGER PRIMARY KEY, name TEXT); INSERT INTO t VALUES (1, 'ann');").IsSucceed);
        }

        public void Dispose()
        {
            // Collecting and waiting for finalizers lets unreferenced objects be finalized before
            // the delete is tried; a delete that still fails is ignored.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { File.Delete(_File); } catch { }
        }

        /// <summary>
        /// SQLite returns COUNT(*) as a long, so the unboxing cast needs long, and callers compare
        /// with 2L.
        /// </summary>
        private long Count() { return (long)Engine.ExecuteScalar("SELECT COUNT(*) FROM t").Value; }

        [Fact]
        public void ParameterFormsNamesAndClones()
        {
            // Names and values come in pairs, so an odd-length list, here a name with no value,
            // throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new ExecuteCommand("x", "@a", 1, "@b"));
            // Each member of the anonymous object becomes a parameter named "@" plus the member
            // name, and AnonymousParameter.Output marks one as output with size 8. Lookup ignores
            // case, so "@TOTAL" finds "@total".
            ExecuteParameterCollection anonymous = new ExecuteParameterCollection(new { id = 1, total = AnonymousParameter.Output(8, 0) });
            Assert.Equal(ParameterDirection.Input, anonymous["@id"].Direction);
            Assert.Equal(ParameterDirection.Output, anonymous["@TOTAL"].Direction);
            Assert.Equal(8, anonymous["@total"].Size);

            // Renaming a parameter re-keys it in its collection: the old name then finds nothing,
            // and renaming onto a name already taken throws.
            anonymous["@id"].Name = "@key";
            Assert.Null(anonymous["@id"]);
            Assert.Equal(1, anonymous["@key"].Value);
            Assert.Throws<ArgumentException>(() => anonymous["@key"].Name = "@total");

            ExecuteCommand command = new ExecuteCommand("SELECT name FROM t WHERE id = @id", "@id", 1) { TableName = "people" };
            // The clone has parameter objects of its own, so setting the copy's value to 2 leaves
            // the original at 1. Its TableName is back at DefaultTableName instead of "people".
            ExecuteCommand copy = (ExecuteCommand)command.Clone();
            copy.Parameters["@id"].Value = 2;
            Assert.Equal(1, command.Parameters["@id"].Value);
            Assert.Equal(ExecuteCommandBase.DefaultTableName, copy.TableName);
            Assert.Equal("ann", Engine.ExecuteScalar(command).Value);
        }

        [Fact]
        public void FailuresAndEmptyResultsComeBackAsResults()
        {
            // An empty command text throws at once, while a failing query comes back as a result.
            Assert.Throws<ArgumentNullException>(() => Engine.ExecuteScalar(""));
            Assert.Null(Engine.ExecuteScalar("SELECT NULL").Value);

            // A failed entity query keeps the database message, which names the table. Its Value
            // is null, and Save returns -1.
            EntityCollectionResult<Person> failed = Engine.ExecuteEntities<Person>("SELECT * FROM missing");
            Assert.Contains("missing", failed.Message);
            Assert.Null(failed.Value);
            Assert.Equal(-1, failed.Save());
            Assert.Contains("missing", Engine.ExecuteModels<Person>("SELECT * FROM missing").Message);

            // No matching row is a success with a null Value, not a failure.
            Result<Person> none = Engine.ExecuteModel<Person>("SELECT * FROM t WHERE id = 0");
            Assert.True(none.IsSucceed);
            Assert.Null(none.Value);
            Assert.Equal(-1, Engine.ExecuteEntity<Person>("SELECT * FROM t WHERE id = 0").Save());
            Assert.True(Engine.GetNoDataTable("SELECT * FROM missing").IsFailed);
        }

        [Fact]
        public void UpdateOfARowChangedMeanwhileFailsAndKeepsTheEdit()
        {
            // The row is deleted after the table was read, so the update finds nothing to match.
            // It returns -1, sets the conflict message, and leaves the row marked changed so the
            // edit is not lost.
            TableResult table = Engine.ExecuteTable("SELECT * FROM t");
            Assert.True(Engine.ExecuteNonQuery("DELETE FROM t").IsSucceed);
            table.Value.Rows[0]["name"] = "changed";
            Assert.Equal(-1, table.Update());
            Assert.Equal("更新失败，当前数据已被其他用户修改！", table.Message);
            Assert.True(table.IsChanged);
        }

        [Fact]
        public void CallbacksStopBatchesAndTransactionsRollBack()
        {
            List<ExecuteCommand> commands = new List<ExecuteCommand> { "INSERT INTO t VALUES (2, 'b')", "INSERT INTO t VALUES (3, 'c')" };
            // The callback runs after the command at its index. Returning false at index 0 stops
            // the batch after row 2 is inserted, and nothing is undone, so the count becomes 2.
            MultiNonQueryResult stopped = Engine.ExecuteNonQuery(commands, (index, command) => false);
            Assert.Equal(0, stopped.ErrorIndex);
            Assert.Same(ExecuteAbortException.Instance, stopped.Exception);
            Assert.Equal(2L, Count());

            commands = new List<ExecuteCommand> { "INSERT INTO t VALUES (4, 'd')", "INSERT INTO t VALUES (5, 'e')" };
            // Here index 0 returns true and index 1 returns false, so ErrorIndex is 1. The
            // transaction rolls back both inserts, and the count stays at 2.
            MultiNonQueryResult rolledBack = Engine.ExecuteTransaction(commands, (index, command) => index == 0);
            Assert.Equal(1, rolledBack.ErrorIndex);
            Assert.Same(ExecuteAbortException.Instance, rolledBack.Exception);
            Assert.Equal(2L, Count());
        }

        [Fact]
        public void ClosedContextIsFinalizedAfterItsConnectionWithoutThrowing()
        {
            // At process exit the connection may be finalized before the context. The test host swallows
            // a finalizer's exception, so the finalizer is run here directly, as the runtime runs it.
            QueryContext context = Engine.Context;
            Assert.Equal(1L, (long)context.ExecuteScalar("SELECT COUNT(*) FROM t").Value);
            context.Close();
            context.ContextConnection.Dispose();
            // Finalize is a protected instance method, so reflection needs NonPublic | Instance to
            // call it.
            typeof(QueryContext).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(context, null);
            // Without this the runtime would run the finalizer a second time later.
            GC.SuppressFinalize(context);
        }

        [Fact]
        public void ContextAndManagerMisuseThrows()
        {
            QueryContext context = Engine.Context;
            // Commit without an open transaction throws NotSupportedException, and so does
            // OpenTransaction on a context already opened without one.
            Assert.Throws<NotSupportedException>(() => context.Commit());
            context.Open();
            Assert.Throws<NotSupportedException>(() => context.OpenTransaction());
            context.Close();

            QueryEngineManager manager = new QueryEngineManager();
            // Add refuses an empty name and stamps the engine with the name it is given. Names are
            // compared ignoring case, so "MAIN" clashes with "main". An unknown name throws
            // ArgumentException instead of returning null.
            Assert.Throws<ArgumentNullException>(() => manager.Add("", Engine));
            manager.Add("main", Engine);
            Assert.Equal("main", Engine.Name);
            Assert.Throws<ArgumentException>(() => manager.Add("MAIN", Engine));
            Assert.Throws<ArgumentException>(() => manager["other"]);
            Assert.Null(manager.Business);
        }
    }
}
