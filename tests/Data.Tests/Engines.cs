using System;
using System.IO;
using Garberex.Data;
using Xunit;

namespace Garberex.Data.Tests
{
    /// <summary>The jobs on SQLite, in a new temporary database file per test.</summary>
    public class SQLiteJobs : EngineJobs
    {
        private readonly string _File = Path.Combine(Path.GetTempPath(), "gx-" + Guid.NewGuid().ToString("N") + ".db");

        protected override QueryEngineBase CreateEngine() { return new SQLiteQuery(_File, null); }

        protected override string LongQuery
        {
            get { return "WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 100000000) SELECT x FROM c"; }
        }

        public override void Dispose()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { File.Delete(_File); } catch { }
        }
    }

    /// <summary>
    /// The jobs on MariaDB/MySQL. The connection string comes from GARBEREX_TEST_MYSQL (default: the
    /// loopback server .ci/run starts). An unreachable server fails these tests; it never skips them.
    /// </summary>
    public class MySqlJobs : EngineJobs
    {
        public const string DefaultConnectionString = "Server=127.0.0.1;Port=3306;Database=garberex_test;Uid=garberex;Pwd=garberex;SslMode=None;Connect Timeout=5";

        public static string ConnectionString
        {
            get { return Environment.GetEnvironmentVariable("GARBEREX_TEST_MYSQL") ?? DefaultConnectionString; }
        }

        protected override QueryEngineBase CreateEngine()
        {
            MySqlQuery engine = new MySqlQuery(ConnectionString);
            Result reachable = engine.TestConnection();
            Assert.True(reachable.IsSucceed, "MariaDB is not reachable (" + ConnectionString + "): " + reachable.Message);
            return engine;
        }

        protected override string LongQuery { get { return "SELECT SLEEP(10)"; } }

        public override void Dispose() { Engine.ExecuteNonQuery("DROP TABLE IF EXISTS " + T); }
    }
}
