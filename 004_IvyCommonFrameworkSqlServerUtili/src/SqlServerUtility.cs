/*
 * Lists the SQL Server instances visible on the network. Given a connection string, it can also
 * list a server's databases or the tables in one database. Each result is returned as a DataTable
 * from ADO.NET enumeration or schema calls. The methods are static and share no state, and each
 * database call opens its own connection, which the using block disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;


namespace Ivy.Common.Framework.SqlServerUtility
{
    public class SqlServerUtility
    {
        public static DataTable GetSQLServerList()
        {
            try
            {
                // Returns one row per instance found, with ServerName, InstanceName, IsClustered
                // and Version columns.
                return SqlDataSourceEnumerator.Instance.GetDataSources();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Get the list of Databases based on given connection string.
        /// </summary>
        /// <returns>DataTable</returns>
        public static DataTable GetSQLServerDatabaseList(string pConnectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(pConnectionString))
                {
                    conn.Open();
                    // The Databases collection covers the whole server, whatever Initial Catalog
                    // the string names.
                    DataTable dt = conn.GetSchema("Databases");
                    conn.Close();
                    return dt;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Get List of SQL Server DB Table from a given Connection string and DB Name
        /// </summary>
        /// <returns>DataTable</returns>
        public static DataTable GetSQLServerDbTableList(string pConnectionString, string DatabaseName)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(pConnectionString))
                {
                    conn.Open();
                    // With a null or empty name, tables come from the connection's default
                    // database; for example, Initial Catalog=Sales lists the tables in Sales.
                    if (!string.IsNullOrEmpty(DatabaseName))
                    {
                        conn.ChangeDatabase(DatabaseName);
                    }
                    // Views are included too, told apart by the TABLE_TYPE column.
                    DataTable dt = conn.GetSchema("Tables");
                    conn.Close();
                    return dt;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    } // End of Class
}
