/*
 * Runs timed database checks against an Oracle source through one shared OracleQuery. Test first
 * checks the connection and returns a failing Result unchanged. Otherwise it times Test2, prints
 * the elapsed time and returns Test2's result. Test1 calls a stored routine with an id and a
 * cursor parameter and prints the row count of the returned table. User and Detail are plain
 * property classes, and Detail is the entity type Test2 asks ExecuteEntities to fill.
 */
using System;
using System.Data;
using System.Diagnostics;
using Garberex.Data;

namespace GarberexDemo1.Test
{
    static class DataTester
    {
        /// <summary>
        /// Shared by every test method and built once, when the class is first used, from the three
        /// connection strings passed as given.
        /// </summary>
        private static OracleQuery query = new OracleQuery("orcl", "fz_bpm", "<password>");

        private static Result Test1()
        {
            // Passes v_FID as 111 with DbType.VarNumeric, plus a cursor parameter named c made by
            // ExecuteParameter.CreateCursor.
            TableResult tableResult = query.ExecuteTable(">PKG_FLOW_NAME.UP_GetFlowNameById",
                new ExecuteParameter("v_FID", 111, DbType.VarNumeric), ExecuteParameter.CreateCursor("c"));
            // The row count is printed only on success, but the result is returned either way so
            // the caller can inspect a failure.
            if (tableResult.IsSucceed)
            {
                Console.WriteLine(tableResult.Value.Rows.Count);
            }
            return tableResult;
        }

        private static Result Test2()
        {
            // Selects every column of XQ_DETAILS and asks for the rows as Detail objects.
            EntityCollectionResult<Detail> result = query.ExecuteEntities<Detail>("SELECT * FROM XQ_DETAILS");
            return result;
        }

        #region Test - 数据操作测试
        public static Result Test()
        {
            // Checking the connection first means a connection failure comes back as this Result
            // instead of from the query.
            Result result = query.TestConnection();
            if (result.IsFailed)
                return result;
            // Only the Test2 call sits between Start and Stop, so the printed time excludes the
            // connection check.
            Stopwatch   watch = new Stopwatch();
            watch.Start();
            result = Test2();
            watch.Stop();
            Console.WriteLine("用时 {0}", watch.Elapsed);
            return result;
        }
        #endregion
        /// <summary>
        /// Plain holder of an id, a mobile string, a name and an order number, each behind a
        /// backing field.
        /// </summary>
        public class User
        {
            private int m_UserID;
            public int UserID
            {
                get { return m_UserID; }
                set { m_UserID = value; }
            }
            private string m_UserMobile;
            public string UserMobile
            {
                get { return m_UserMobile; }
                set { m_UserMobile = value; }
            }
            private string m_Username;
            public string Username
            {
                get { return m_Username; }
                set { m_Username = value; }
            }
            private int m_Class_Order;
            public int Class_Order
            {
                get { return m_Class_Order; }
                set { m_Class_Order = value; }
            }
        }

        /// <summary>
        /// Element type that Test2 requests from ExecuteEntities for the XQ_DETAILS select. Its
        /// properties are simple get/set wrappers over private fields.
        /// </summary>
        public class Detail
        {
            private int m_ID;
            public int ID
            {
                get { return m_ID; }
                set { m_ID = value; }
            }

            private string m_OLD_BID;
            public string OLD_BID
            {
                get { return m_OLD_BID; }
                set { m_OLD_BID = value; }
            }
            /// <summary>
            /// Nullable so the begin time can hold no value instead of a default date.
            /// </summary>
            private Nullable<DateTime> m_BEGINTIME;
            public Nullable<DateTime> BEGINTIME
            {
                get { return m_BEGINTIME; }
                set { m_BEGINTIME = value; }
            }
            private Nullable<DateTime> m_ENDTIME;
            public Nullable<DateTime> ENDTIME
            {
                get { return m_ENDTIME; }
                set { m_ENDTIME = value; }
            }
            private string m_XQOWNER;
            public string XQOWNER
            {
                get { return m_XQOWNER; }
                set { m_XQOWNER = value; }
            }
            private string m_XQNUM;
            public string XQNUM
            {
                get { return m_XQNUM; }
                set { m_XQNUM = value; }
            }
            private string m_XQNAME;
            public string XQNAME
            {
                get { return m_XQNAME; }
                set { m_XQNAME = value; }
            }
            private string m_XQTYPE;
            public string XQTYPE
            {
                get { return m_XQTYPE; }
                set { m_XQTYPE = value; }
            }
            private string m_XQBUMEN;
            public string XQBUMEN
            {
                get { return m_XQBUMEN; }
                set { m_XQBUMEN = value; }
            }
            private string m_POSTUSERNAME;
            public string POSTUSERNAME
            {
                get { return m_POSTUSERNAME; }
                set { m_POSTUSERNAME = value; }
            }
            private decimal m_SCORE;
            public decimal SCORE
            {
                get { return m_SCORE; }
                set { m_SCORE = value; }
            }
            private bool m_BANJIE;
            public bool BANJIE
            {
                get { return m_BANJIE; }
                set { m_BANJIE = value; }
            }
            private string m_XQMEMO;
            public string XQMEMO
            {
                get { return m_XQMEMO; }
                set { m_XQMEMO = value; }
            }
        }
    }
}
