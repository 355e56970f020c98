/*
 * Checks that OracleQuery puts a licence path into its connection string and that, without a
 * usable licence, connecting and paging come back as results carrying the provider's
 * OracleException. The paging test records the SQL text through the Executing event, because the
 * command itself never succeeds.
 */
using System;
using Garberex.Data;
using Xunit;

namespace Garberex.Data.Tests
{
    /// <summary>Oracle through the DDTek stand-in (no server, no licence key).</summary>
    public class OracleJobs
    {
        [Fact]
        public void OracleRefusesWithoutLicenceAndPaginationBuildsPagedSql()
        {
            OracleQuery oracle = new OracleQuery("orcl", "scott", "tiger");
            // When the query is built from separate parts, the connection string gets "License
            // Path=" followed by OracleQuery.LicensePath.
            Assert.Contains("License Path=" + OracleQuery.LicensePath, oracle.ConnectionString);
            Result connected = oracle.TestConnection();
            Assert.IsType<DDTek.Oracle.OracleException>(connected.Exception);
            Assert.Contains("license", connected.Message, StringComparison.OrdinalIgnoreCase);

            string sql = null;
            // Executing is raised with the command before the provider runs it, so sql holds the
            // paged text even though the run then fails.
            oracle.Executing += (s, e) => sql = e.Command.CommandText;
            TableResult page = new OraclePagination(new ExecuteCommand("SELECT * FROM XQ_DETAILS"), 3, 20).Execute(oracle);
            Assert.IsType<DDTek.Oracle.OracleException>(page.Exception);
            Assert.Contains("SELECT  rownum RN,a.*", sql);
            Assert.Contains("SELECT * FROM XQ_DETAILS", sql);
            // Page 3 of 20 rows traced: the inner filter keeps rownum up to 3 * 20 = 60, and the
            // outer one drops RN up to (3 - 1) * 20 = 40, leaving rows 41 to 60.
            Assert.Contains("WHERE rownum <= 60", sql);
            Assert.EndsWith("WHERE RN > 40", sql);
        }

        [Fact]
        public void AGivenLicencePathIsKeptAndStillNeedsAKey()
        {
            string file = System.IO.Path.GetTempFileName();
            try
            {
                OracleQuery oracle = new OracleQuery("HOST=localhost;SID=orcl;License Path=" + file);
                // Split yields one piece more than there are separators, so a result of exactly 1
                // shows the given path was kept and no second "License Path=" was appended.
                Assert.Equal(1, oracle.ConnectionString.Split(new[] { "License Path=" }, StringSplitOptions.None).Length - 1);
                Assert.IsType<DDTek.Oracle.OracleException>(oracle.TestConnection().Exception);
            }
            finally { System.IO.File.Delete(file); }
        }
    }
}
