using System;
using System.Data;
using System.IO;
using Garberex.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XSql.Tests
{
    /// <summary>A SQLite file with a Users table of three rows (1 ann 1, 2 bob 2, 3 cid 1).</summary>
    static class Sqlite
    {
        public static readonly string Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xsql");

        public static SQLiteQuery NewEngine()
        {
            // Top-level <include path> is resolved against the current directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var file = Path.Combine(Path.GetTempPath(), "xsql-" + Guid.NewGuid().ToString("N") + ".db");
            SQLiteQuery.CreateFile(file);
            var engine = new SQLiteQuery(file, null);
            Assert.True(engine.ExecuteNonQuery("CREATE TABLE Users (UID INTEGER PRIMARY KEY, UserName TEXT, Status INTEGER)").IsSucceed);
            Assert.True(engine.ExecuteNonQuery("INSERT INTO Users VALUES (1, 'ann', 1), (2, 'bob', 2), (3, 'cid', 1)").IsSucceed);
            System.My.SetEngine(engine);
            return engine;
        }

        public static string Path_(string name) { return Path.Combine(Dir, name); }
    }

    public class UserModel : IModelLoadable
    {
        public long UID;
        public string UserName;
        public long Status;

        public bool Load(IDataReader reader)
        {
            UID = Convert.ToInt64(reader["UID"]);
            UserName = Convert.ToString(reader["UserName"]);
            Status = Convert.ToInt64(reader["Status"]);
            return true;
        }
    }

    public class PackageModel : UserModel { }
}
