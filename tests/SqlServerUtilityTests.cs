/*
 * Runs the SqlServerUtility listing helpers against a SqlServerStandIn on a local port, set up
 * with a Sales catalog holding Orders and Customers and an Hr catalog holding Staff. The fixture
 * is started when each test instance is built and stopped in Dispose. The tests check the database
 * list, table lists for a named catalog or the connection's own catalog, and error handling.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Ivy.Common.Framework.Stubs;
using Xunit;

namespace Ivy.Common.Framework.Tests
{
    public class SqlServerUtilityTests : IDisposable
    {
        private readonly SqlServerStandIn lStandIn = SqlServerStandIn.Start(new[] { "0", "Sales=Orders,Customers", "Hr=Staff" });

        private string ConnectionString(string pCatalog)
        {
            // SqlClient reads "host,port" in Data Source as a TCP port.
            return "Data Source=127.0.0.1," + lStandIn.Port + ";Initial Catalog=" + pCatalog + ";User ID=sa;Password=any";
        }

        /// <summary>
        /// Returns one column's values as strings, in row order.
        /// </summary>
        private static string[] Column(DataTable pTable, string pColumnName)
        {
            return pTable.Rows.Cast<DataRow>().Select(r => r[pColumnName].ToString()).ToArray();
        }

        public void Dispose()
        {
            lStandIn.Stop();
        }

        [Fact]
        public void GetSQLServerDatabaseList_ListsEveryDatabase()
        {
            DataTable lDatabases = SqlServerUtility.SqlServerUtility.GetSQLServerDatabaseList(ConnectionString(""));

            Assert.Equal(new[] { "Sales", "Hr" }, Column(lDatabases, "database_name"));
        }

        [Fact]
        public void GetSQLServerDbTableList_ListsTheNamedOrTheConnectionStringsDatabase()
        {
            Assert.Equal(new[] { "Orders", "Customers" }, Column(SqlServerUtility.SqlServerUtility.GetSQLServerDbTableList(ConnectionString("Hr"), "Sales"), "TABLE_NAME"));
            // An empty database name falls back to the Initial Catalog in the connection string,
            // here Hr.
            Assert.Equal(new[] { "Staff" }, Column(SqlServerUtility.SqlServerUtility.GetSQLServerDbTableList(ConnectionString("Hr"), ""), "TABLE_NAME"));
        }

        [Fact]
        public void GetSQLServerDbTableList_ThrowsForAnUnknownDatabase()
        {
            // With one pooled connection, a list after the error works only if the failed call released it.
            string lOnePooled = ConnectionString("") + ";Max Pool Size=1;Connect Timeout=3";
            SqlException lError = Assert.Throws<SqlException>(() => SqlServerUtility.SqlServerUtility.GetSQLServerDbTableList(lOnePooled, "Missing"));

            // This is the error number the test expects for an unknown database.
            Assert.Equal(911, lError.Number);
            Assert.Equal(new[] { "Staff" }, Column(SqlServerUtility.SqlServerUtility.GetSQLServerDbTableList(lOnePooled, "Hr"), "TABLE_NAME"));
        }
    }
}
