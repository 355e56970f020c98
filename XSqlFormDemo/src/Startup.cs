using System;
using System.IO;
using Garberex.Data;
using XSqlFormDemo.Models;

namespace XSqlFormDemo
{
    /// <summary>
    /// Sets up My.Engine on a SQLite file and registers the models' xsql documents (xsql\ beside the exe).
    /// A missing file is created from xsql\Schema.sql (tables Users, UserChats and the seed user).
    /// </summary>
    public static class Startup
    {
        public const String DatabaseFile = "XSqlFormDemo.db";

        public static String XSqlDirectory
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xsql"); }
        }

        public static QueryEngineBase Init(String databaseFile)
        {
            Boolean create = !File.Exists(databaseFile);
            if (create) SQLiteQuery.CreateFile(databaseFile);
            SQLiteQuery engine = new SQLiteQuery(databaseFile, null);
            if (create)
            {
                NonQueryResult result = engine.ExecuteNonQuery(File.ReadAllText(Path.Combine(XSqlDirectory, "Schema.sql")));
                if (result.IsFailed)
                {
                    File.Delete(databaseFile);
                    throw result.Exception;
                }
            }
            My.SetEngine(engine);
            engine.Register<UsersModel>(Path.Combine(XSqlDirectory, "Users.xsql"));
            engine.Register<UserChatsModel>(Path.Combine(XSqlDirectory, "UserChats.xsql"));
            return engine;
        }
    }
}
