/*
 * Shared query-engine tests for Garberex.Data. An engine-specific subclass supplies CreateEngine,
 * a long query and Dispose, and xUnit runs every fact here on that engine. xUnit creates an
 * instance for each test, and each instance makes a randomly named table seeded with (1, ann, 10)
 * and (2, bob, 20), so tests can change data freely. The facts cover parameter forms, scalar,
 * table, data-set and reader calls with write-back, entity and model mapping, batches,
 * transactions, QueryContext, events, abort, the engine manager and schema reads. Ok passes the
 * engine's message into any failed assertion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Garberex.Data;
using Xunit;

namespace Garberex.Data.Tests
{
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Score is nullable because some inserts leave the score column NULL.
        /// </summary>
        public int? Score { get; set; }
    }

    /// <summary>A model that reads itself from the reader.</summary>
    public class LoadedPerson : IModelLoadable
    {
        public string Label;

        public bool Load(IDataReader reader)
        {
            // Columns are read by name. Row (1, ann2) gives "ann2#1".
            Label = reader["name"] + "#" + reader["id"];
            return true;
        }
    }

    /// <summary>
    /// The engine jobs, run on each engine (SQLiteJobs, MySqlJobs). Each test gets its own table.
    /// </summary>
    public abstract class EngineJobs : IDisposable
    {
        protected readonly QueryEngineBase Engine;
        /// <summary>
        /// The field initializer runs before the base constructor body, so the name is ready for
        /// CREATE TABLE.
        /// </summary>
        protected readonly string T = "gx_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// This is called from the base constructor, before the subclass constructor body runs, so
        /// it cannot depend on anything that body sets.
        /// </summary>
        protected abstract QueryEngineBase CreateEngine();

        /// <summary>A query that runs for several seconds unless it is stopped.</summary>
        protected abstract string LongQuery { get; }

        public abstract void Dispose();

        protected EngineJobs()
        {
            Engine = CreateEngine();
            Ok(Engine.ExecuteNonQuery("CREATE TABLE " + T + " (id INTEGER PRIMARY KEY, name VARCHAR(50), score INTEGER)"));
            Ok(Engine.ExecuteNonQuery("INSERT INTO " + T + " (id, name, score) VALUES (1, 'ann', 10), (2, 'bob', 20)"));
        }

        protected static void Ok(Result result) { Assert.True(result.IsSucceed, result.Message); }

        /// <summary>
        /// Convert.ToInt64 accepts whatever numeric type the engine returns for COUNT(*).
        /// </summary>
        protected long Count(string where = "1=1")
        {
            return Convert.ToInt64(Engine.ExecuteScalar("SELECT COUNT(*) FROM " + T + " WHERE " + where).Value);
        }

        [Fact]
        public void ConnectRunWithEachParameterFormAndReportErrors()
        {
            Ok(Engine.TestConnection());
            string insert = "INSERT INTO " + T + " (id, name) VALUES (@id, @name)";
            // The three parameter forms are ExecuteParameter objects, alternating names and
            // values, and an anonymous object whose property names match @id and @name. Each
            // inserts one row, so Value is 1.
            Assert.Equal(1, Engine.ExecuteNonQuery(insert, new ExecuteParameter("@id", 3), new ExecuteParameter("@name", "cy")).Value);
            Assert.Equal(1, Engine.ExecuteNonQuery(insert, "@id", 4, "@name", "di").Value);
            Assert.Equal(1, Engine.ExecuteNonQuery(insert, new { id = 5, name = "ed" }).Value);

            string select = "SELECT name FROM " + T + " WHERE id = @id";
            Assert.Equal("cy", Engine.ExecuteScalar(select, new ExecuteParameter("@id", 3)).Value);
            Assert.Equal("di", Engine.ExecuteScalar(select, "@id", 4).Value);
            Assert.Equal("ed", Engine.ExecuteScalar(select, new { id = 5 }).Value);

            // The misspelled statement does not throw. It comes back as a failed result whose
            // message contains the engine's "syntax" text.
            NonQueryResult wrong = Engine.ExecuteNonQuery("SELEC name FROM " + T);
            Assert.True(wrong.IsFailed);
            Assert.Contains("syntax", wrong.Message, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void ReadTablesAndDataSetsWriteBackAndReadWithCallback()
        {
            TableResult table = Engine.ExecuteTable("SELECT id, name, score FROM " + T + " ORDER BY id");
            Ok(table);
            Assert.Equal(2, table.Value.Rows.Count);
            table.Value.Rows[0]["name"] = "anna";
            Assert.True(table.IsChanged);
            // Update writes the one changed row back, returns 1 and clears IsChanged.
            Assert.Equal(1, table.Update());
            Assert.False(table.IsChanged);
            Assert.Equal("anna", Engine.ExecuteScalar("SELECT name FROM " + T + " WHERE id = 1").Value);

            DataSetResult set = Engine.ExecuteDataSet("SELECT id, name, score FROM " + T + " WHERE id = @id", "@id", 2);
            Ok(set);
            set.Value.Tables[0].Rows[0]["score"] = 25;
            Assert.Equal(1, set.Update());
            // The score is compared as a long because Convert.ToInt64 is applied to whatever the
            // engine returns.
            Assert.Equal(25L, Convert.ToInt64(Engine.ExecuteScalar("SELECT score FROM " + T + " WHERE id = 2").Value));

            List<string> names = new List<string>();
            // The callback reads every row during the call.
            Ok(Engine.ExecuteReader(reader => { while (reader.Read()) names.Add(reader.GetString(0)); }, "SELECT name FROM " + T + " ORDER BY id"));
            Assert.Equal(new[] { "anna", "bob" }, names);
        }

        [Fact]
        public void RowsToEntitiesAndModels()
        {
            EntityCollectionResult<Person> people = Engine.ExecuteEntities<Person>("SELECT * FROM " + T + " ORDER BY id");
            Ok(people);
            Assert.Equal(new[] { "ann", "bob" }, people.Value.ConvertAll(p => p.Name));
            people.Value[1].Score = 99;
            // Save writes back the changed entity, and the test expects a positive count.
            Assert.True(people.Save() > 0, people.Message);
            Assert.Equal(1L, Count("score = 99"));

            EntityResult<Person> one = Engine.ExecuteEntity<Person>("SELECT * FROM " + T + " WHERE id = @id", new { id = 1 });
            Assert.Equal(10, one.Value.Score);
            one.Value.Name = "ann2";
            Assert.True(one.Save() > 0, one.Message);
            Assert.Equal("ann2", Engine.ExecuteScalar("SELECT name FROM " + T + " WHERE id = 1").Value);

            Result<List<Person>> models = Engine.ExecuteModels<Person>("SELECT * FROM " + T + " ORDER BY id");
            Assert.Equal(new[] { 1, 2 }, models.Value.ConvertAll(p => p.Id));
            Assert.Equal("bob", Engine.ExecuteModel<Person>("SELECT * FROM " + T + " WHERE id = 2").Value.Name);

            // LoadedPerson fills itself through Load instead of property mapping. "ann2" comes
            // from the update earlier in this test.
            Result<List<LoadedPerson>> loaded = Engine.ExecuteModels<LoadedPerson>("SELECT * FROM " + T + " ORDER BY id");
            Assert.Equal(new[] { "ann2#1", "bob#2" }, loaded.Value.ConvertAll(p => p.Label));
            Assert.Equal("bob#2", Engine.ExecuteModel<LoadedPerson>("SELECT * FROM " + T + " WHERE id = 2").Value.Label);
        }

        [Fact]
        public void SeveralStatementsBatchesTransactionsAndContext()
        {
            string insert = "INSERT INTO " + T + " (id, name) VALUES ";
            // The strings convert to ExecuteCommand. The second insert repeats id 1, so ErrorIndex
            // is 1, and id 3 stays inserted because a plain batch is not rolled back.
            List<ExecuteCommand> batch = new List<ExecuteCommand> { insert + "(3, 'c')", insert + "(1, 'dup')", insert + "(4, 'd')" };
            MultiNonQueryResult multi = Engine.ExecuteNonQuery(batch);
            Assert.True(multi.IsFailed);
            Assert.Equal(1, multi.ErrorIndex);
            Assert.Equal(1L, Count("id = 3"));

            // Inside a transaction, the duplicate at index 1 rolls back the first insert as well,
            // so no row with id 5 remains.
            MultiNonQueryResult tx = Engine.ExecuteTransaction(insert + "(5, 'e')", insert + "(2, 'dup')");
            Assert.True(tx.IsFailed);
            Assert.Equal(1, tx.ErrorIndex);
            Assert.Equal(0L, Count("id = 5"));
            Ok(Engine.ExecuteTransaction(insert + "(5, 'e')", insert + "(6, 'f')"));
            Assert.Equal(2L, Count("id IN (5, 6)"));

            // The command's 0 and "" are placeholders. ExecuteValues runs it once for each value
            // row, and the repeated 7 at index 1 leaves no row with id 7.
            ExecuteCommand values = new ExecuteCommand(insert + "(@id, @name)", "@id", 0, "@name", "");
            MultiNonQueryResult failedValues = Engine.ExecuteValues(values, new[] { new object[] { 7, "g" }, new object[] { 7, "again" } });
            Assert.Equal(1, failedValues.ErrorIndex);
            Assert.Equal(0L, Count("id = 7"));
            Ok(Engine.ExecuteValues(values, new[] { new object[] { 7, "g" }, new object[] { 8, "h" } }));
            Assert.Equal(2L, Count("id IN (7, 8)"));

            QueryContext context = Engine.Context;
            // The sequence is OpenTransaction, then commands, then Rollback or Commit, then Close.
            // A fresh Context is taken for the second round.
            context.OpenTransaction();
            Ok(context.ExecuteNonQuery(insert + "(9, 'i')"));
            Ok(context.Rollback());
            context.Close();
            Assert.Equal(0L, Count("id = 9"));
            context = Engine.Context;
            context.OpenTransaction();
            Ok(context.ExecuteNonQuery(insert + "(9, 'i')"));
            Ok(context.Commit());
            context.Close();
            Assert.Equal(1L, Count("id = 9"));
        }

        [Fact]
        public void TypedReaderInAContextTransactionLeavesItOpenForCommit()
        {
            QueryContext context = Engine.Context;
            context.OpenTransaction();
            Ok(context.ExecuteNonQuery("INSERT INTO " + T + " (id, name) VALUES (3, 'c')"));
            // Inside the transaction, the reader sees the two seeded rows plus the uncommitted
            // one, giving 3. It must leave the transaction open so that Commit still succeeds.
            Assert.Equal(3L, context.ExecuteReader<long>(r => { r.Read(); return Convert.ToInt64(r[0]); }, "SELECT COUNT(*) FROM " + T).Value);
            Ok(context.Commit());
            context.Close();
            Assert.Equal(1L, Count("id = 3"));
        }

        [Fact]
        public void EventsAbortManagerAndSchema()
        {
            List<string> seen = new List<string>();
            Engine.Executing += (s, e) => seen.Add("executing " + e.ExecuteType + " " + e.Command.CommandText);
            Engine.Executed += (s, e) => seen.Add("executed " + e.ExecuteType + " " + e.Result.IsSucceed);
            Ok(Engine.ExecuteScalar("SELECT 1"));
            // For one scalar call, exactly one Executing and one Executed event fire, in that
            // order.
            Assert.Equal(new[] { "executing Scalar SELECT 1", "executed Scalar True" }, seen);

            // This second handler captures the running command and aborts it 300 ms later from
            // another thread. The result then carries the shared ExecuteAbortException.Instance.
            Engine.Executing += (s, e) =>
            {
                ExecuteCommand running = (ExecuteCommand)e.Command;
                new Thread(() => { Thread.Sleep(300); running.AbortExecuting(); }).Start();
            };
            ReaderResult aborted = Engine.ExecuteReader(reader => { while (reader.Read()) { } }, LongQuery);
            Assert.Same(ExecuteAbortException.Instance, aborted.Exception);

            QueryEngineManager manager = new QueryEngineManager();
            // Under the SourceBusiness key, lookups by "business", "Business" and the Business
            // property all find the engine. The manager's Executed fires once for the one call.
            manager.Add(EngineManagerBase<QueryEngineBase, ExecuteCommand>.SourceBusiness, Engine);
            int heard = 0;
            manager.Executed += (s, e) => heard++;
            Assert.Same(Engine, manager["business"]);
            Assert.Same(Engine, manager.Business);
            Ok(manager["Business"].ExecuteScalar("SELECT 1"));
            Assert.Equal(1, heard);

            Assert.True(Engine.GetSchema().Value.Rows.Count > 0);
            DataTable tables = Engine.GetSchema("Tables").Value;
            // Table names are compared ignoring case.
            Assert.Contains(tables.Select(), r => string.Equals((string)r["TABLE_NAME"], T, StringComparison.OrdinalIgnoreCase));
            ExecuteCommand select = "SELECT id, name, score FROM " + T;
            // The schema table has one row per selected column, which gives 3.
            Assert.Equal(3, Engine.GetSchemaTable(select).Value.Rows.Count);
            Assert.Equal(new[] { "id", "name", "score" }, Engine.GetSchemaTableColumnNames(select).Value);
            // GetNoDataTable returns the query's columns in order with no rows.
            DataTable empty = Engine.GetNoDataTable(select).Value;
            Assert.Equal(0, empty.Rows.Count);
            Assert.Equal("name", empty.Columns[1].ColumnName);
        }
    }
}
