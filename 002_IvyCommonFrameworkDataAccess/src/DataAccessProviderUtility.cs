using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Configuration;

namespace Ivy.Common.Framework.DataAccess
{
    /// <summary>
    /// All members are static; the class only resolves provider factories from configuration and
    /// builds ADO.NET objects from them.
    /// </summary>
    public class DataAccessProviderUtility
    {
        /* 
         * These config strings must be provided by the Application.
         * 
         * Here "DefaultConnectionStringName" specifies the entry for the connection strings kept in the
         * System.Configuration section of the app config. 
         * For ex:-
         * <appSettings>
         *     <add key="DefaultConnectionStringName" value="Ivy_SQLServerConn"/>
         * </appSettings>
         * 
         * Here "DefaultConnectionStringName" value has to be unique throughout the Feature set of the current solution, so that
         * it can be reused for all kinds of configuration info
         * 
         * Here "Ivy_SQLServerConn" is the config element name.
         * 
         * and in the Connection Strings section of the same app config there should be a entry with the key "Ivy_SQLServerConn"
         * -- SqlServer DataProvider Example
         * <connectionStrings>
         *    <add name="Ivy_SQLServerConn" connectionString="[connection string]" providerName="System.Data.SqlClient" />
         * </connectionStrings>
         * 
         */
        private const string _DefaultConnectionStringName = "DefaultConnectionStringName";
        /// <summary>
        /// These two keys are declared but no method here reads them.
        /// </summary>
        private const string _DefaultConfigKeyForDataProvider = "DataProvider";
        private const string _DefaultConfigKeyForConnectionString = "ConnectionString";

        /* Application specific Provider names*/
        private const string _SqlServerDataProvider = "System.Data.SqlClient";
        /// <summary>
        /// Each constant must match an invariant name registered with DbProviderFactories or
        /// GetFactory throws.
        /// </summary>
        private const string _OleDbDataProvider = "System.Data.OleDb";
        private const string _OracleDataProvider = "System.Data.OracleClient";

        /// <summary>
        /// Returns the Data provider from the Default DataProvider from the Default application configuration element
        /// </summary>
        /// <returns></returns>
        public static DbProviderFactory GetDbProviderFactory()
        {
            // AppSettingsReader.GetValue throws if the key is missing from appSettings, so
            // applications must always define it.
            AppSettingsReader ConfigurationReader = new AppSettingsReader();

            string connStrName = ConfigurationReader.GetValue(_DefaultConnectionStringName, typeof(String)).ToString();
            // The value LocalSystem selects a per-machine connection string, so one config can
            // serve several machines; on a machine named DEV1 the entry looked up is
            // DEV1_SqlDBConnection.
            if(connStrName == "LocalSystem")
            {
                connStrName = Environment.MachineName + "_SqlDBConnection";
            }

            // If no entry by that name exists the indexer returns null and reading ProviderName
            // throws.
            ConnectionStringSettings connStringObject = ConfigurationManager.ConnectionStrings[connStrName];
            string dataProviderString = connStringObject.ProviderName;

            return DbProviderFactories.GetFactory(dataProviderString);
        }

        /// <summary>
        /// Gets the Data Provider from a specified application configuration element
        /// </summary>
        /// <param name="AppSettingsConfigKeyForDataProvider"></param>
        /// <returns></returns>
        public static DbProviderFactory GetDbProviderFactory(string AppSettingsConfigKeyForDataProvider)
        {
            // Here the app setting holds the provider invariant name directly, not the name of a
            // connection string entry.
            AppSettingsReader ConfigurationReader = new AppSettingsReader();

            string dataProviderString = ConfigurationReader.GetValue(AppSettingsConfigKeyForDataProvider, typeof(String)).ToString();

            return DbProviderFactories.GetFactory(dataProviderString);
        }

        /// <summary>
        /// Gets the specific DataProvider
        /// </summary>
        /// <param name="DataProviderType"></param>
        /// <returns></returns>
        public static DbProviderFactory GetDbProviderFactory(DataProviderTypes DataProviderType)
        {
            // A value outside the three enum members leaves this empty, and GetFactory then
            // throws.
            string dataProviderString = string.Empty;

            if (DataProviderType == DataProviderTypes.SqlServer)
                dataProviderString = _SqlServerDataProvider;

            if (DataProviderType == DataProviderTypes.Oracle)
                dataProviderString = _OracleDataProvider;

            if (DataProviderType == DataProviderTypes.OleDb)
                dataProviderString = _OleDbDataProvider;

            return DbProviderFactories.GetFactory(dataProviderString);
        }

        /// <summary>
        /// This method creates the Database Connection object with the Default DataProvider from the Default application
        /// configurations
        /// </summary>
        /// <returns></returns>
        public static DbConnection CreateConnection()
        {
            // The connection has no connection string; the caller must set one before opening.
            DbProviderFactory dbProviderFactory = GetDbProviderFactory();
            return dbProviderFactory.CreateConnection();
        }
        /// <summary>
        /// This method creates the Database Connection object with the DataProvider specified on the application configruation element
        /// </summary>
        /// <param name="AppSettingsConfigKeyForDataProvider"></param>
        /// <returns></returns>
        public static DbConnection CreateConnection(string AppSettingsConfigKeyForDataProvider)
        {
            DbProviderFactory dbProviderFactory = GetDbProviderFactory(AppSettingsConfigKeyForDataProvider);
            return dbProviderFactory.CreateConnection();
        }
        /// <summary>
        /// Thios method creates the Connection object for specified data provider
        /// </summary>
        /// <param name="DataProviderType"></param>
        /// <returns></returns>
        public static DbConnection CreateConnection(DataProviderTypes DataProviderType)
        {
            DbProviderFactory dbProviderFactory = GetDbProviderFactory(DataProviderType);
            return dbProviderFactory.CreateConnection();
        }
        /// <summary>
        /// This method creates Connection object with the Default Connection String from the Default application configuration
        /// and the Default DataProvider from the Default application configuration.
        /// </summary>
        /// <returns></returns>
        public static DbConnection CreateConnectionWithConnectionString()
        {
            // This lookup repeats the one in GetDbProviderFactory, including the LocalSystem rule,
            // so both must change together.
            AppSettingsReader ConfigurationReader = new AppSettingsReader();

            string connStrName = ConfigurationReader.GetValue(_DefaultConnectionStringName, typeof(String)).ToString();
            if (connStrName == "LocalSystem")
            {
                connStrName = Environment.MachineName + "_SqlDBConnection";
            }

            ConnectionStringSettings connStringObject = ConfigurationManager.ConnectionStrings[connStrName];
            string connectionString = connStringObject.ConnectionString;



            // The provider comes from the same connection string entry whose string is read above,
            // so the two always match.
            DbProviderFactory dbProviderFactory = GetDbProviderFactory();
            DbConnection connection = dbProviderFactory.CreateConnection();
            connection.ConnectionString = connectionString;

            return connection;
        }
        /// <summary>
        /// This method creates the Connection Object with the specifid Data Provider and a specified Connection String
        /// </summary>
        /// <param name="AppSettingsConfigKeyForDataProvider"></param>
        /// <param name="AppSettingsConfigKeyForConnectionString"></param>
        /// <returns></returns>
        public static DbConnection CreateConnectionWithConnectionString(string AppSettingsConfigKeyForDataProvider, string AppSettingsConfigKeyForConnectionString)
        {
            AppSettingsReader ConfigurationReader = new AppSettingsReader();

            // Unlike the parameterless overload, the connection string is read straight from
            // appSettings, not from connectionStrings.
            string connectionString = ConfigurationReader.GetValue(AppSettingsConfigKeyForConnectionString, typeof(String)).ToString();

            DbProviderFactory dbProviderFactory = GetDbProviderFactory(AppSettingsConfigKeyForDataProvider);
            DbConnection connection = dbProviderFactory.CreateConnection();
            connection.ConnectionString = connectionString;

            return connection;
        }
        /// <summary>
        /// This method creates the Connection Object with the specifid Data Provider and a specified Connection String
        /// </summary>
        /// <param name="DataProviderType"></param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static DbConnection CreateConnectionWithConnectionString(DataProviderTypes DataProviderType, string ConnectionString)
        {
            DbProviderFactory dbProviderFactory = GetDbProviderFactory(DataProviderType);
            DbConnection connection = dbProviderFactory.CreateConnection();
            connection.ConnectionString = ConnectionString;

            return connection;
        }

        /// <summary>
        /// Creates a <see cref="DbCommand"/> obeject using the
        /// default <see cref="DataProviderTypes"/>
        /// </summary>
        public static DbCommand CreateCommand()
        {
            // Each factory call rereads configuration, so a changed config takes effect on the
            // next call.
            DbProviderFactory factory = GetDbProviderFactory();

            return factory.CreateCommand();
        }
        /// <summary>
        /// Creates a <see cref="DbCommand"/> object using the
        /// specified <see cref="DataProviderTypes"/> configuration element
        /// </summary>
        /// <param name="AppSettingsConfigKeyForDataProvider"></param>
        public static DbCommand CreateCommand(string AppSettingsConfigKeyForDataProvider)
        {
            DbProviderFactory factory = GetDbProviderFactory(AppSettingsConfigKeyForDataProvider);

            return factory.CreateCommand();
        }
        /// <summary>
        /// returns the <see cref="DbCommand"/> object
        /// for specified data provider
        /// </summary>
        /// <param name="DataProviderType"></param>
        /// <returns></returns>
        public static DbCommand CreateCommand(DataProviderTypes DataProviderType)
        {
            DbProviderFactory factory = GetDbProviderFactory(DataProviderType);

            return factory.CreateCommand();
        }

        /// <summary>
        /// returns the <see cref="DbParameter"/> object
        /// for default data provider
        /// </summary>
        /// <returns></returns>
        public static DbParameter CreateParameter()
        {
            DbProviderFactory factory = GetDbProviderFactory();

            return factory.CreateParameter();
        }
        /// <summary>
        /// returns the <see cref="DbParameter"/> object
        /// for specified application configuration  by specified data provider
        /// </summary>
        /// <param name="AppSettingsConfigKeyForDataProvider"></param>
        /// <returns></returns>
        public static DbParameter CreateParameter(string AppSettingsConfigKeyForDataProvider)
        {
            DbProviderFactory factory = GetDbProviderFactory(AppSettingsConfigKeyForDataProvider);

            return factory.CreateParameter();
        }
        /// <summary>
        /// return <see cref="DbParameter"/> object by specified data provider
        /// </summary>
        /// <param name="DataProviderType"></param>
        /// <returns></returns>
        public static DbParameter CreateParameter(DataProviderTypes DataProviderType)
        {
            DbProviderFactory factory = GetDbProviderFactory(DataProviderType);

            return factory.CreateParameter();
        }

        /// <summary>
        /// Creates a <see cref="DbCommandBuilder"/> repesenting the default Data provider
        /// </summary>
        /// <returns></returns>
        public static DbCommandBuilder CreateCommandBuilder()
        {
            DbProviderFactory factory = GetDbProviderFactory();

            return factory.CreateCommandBuilder();
        }
        /// <summary>
        /// Creates a <see cref="DbCommandBuilder"/> repesenting the specified application configuration entry with Data provider
        /// </summary>
        /// <param name="AppSettingsConfigKeyForDataProvider"></param>
        /// <returns></returns>
        public static DbCommandBuilder CreateCommandBuilder(string AppSettingsConfigKeyForDataProvider)
        {
            DbProviderFactory factory = GetDbProviderFactory(AppSettingsConfigKeyForDataProvider);

            return factory.CreateCommandBuilder();
        }
        /// <summary>
        /// Creates a <see cref="DbCommandBuilder"/> repesenting the specified Data provider
        /// </summary>
        /// <param name="DataProviderType"></param>
        /// <returns></returns>
        public static DbCommandBuilder CreateCommandBuilder(DataProviderTypes DataProviderType)
        {
            DbProviderFactory factory = GetDbProviderFactory(DataProviderType);

            return factory.CreateCommandBuilder();
        }

        /// <summary>
        /// Creates a <see cref="DbConnectionStringBuilder"/> objct representing the default data provider
        /// </summary>
        /// <returns></returns>
        public static DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            DbProviderFactory factory = GetDbProviderFactory();

            return factory.CreateConnectionStringBuilder();
        }
        /// <summary>
        /// Creates a <see cref="DbConnectionStringBuilder"/> objct representing the specified application configuration
        /// </summary>
        /// <param name="AppSettingsConfigKeyForDataProvider"></param>
        /// <returns></returns>
        public static DbConnectionStringBuilder CreateConnectionStringBuilder(string AppSettingsConfigKeyForDataProvider)
        {
            DbProviderFactory factory = GetDbProviderFactory(AppSettingsConfigKeyForDataProvider);

            return factory.CreateConnectionStringBuilder();
        }
        /// <summary>
        /// Creates a <see cref="DbConnectionStringBuilder"/> objct representing the specified Data provider
        /// </summary>
        /// <param name="DataProviderType"></param>
        /// <returns></returns>
        public static DbConnectionStringBuilder CreateConnectionStringBuilder(DataProviderTypes DataProviderType)
        {
            DbProviderFactory factory = GetDbProviderFactory(DataProviderType);

            return factory.CreateConnectionStringBuilder();
        }

        /// <summary>
        /// Creates a <see cref="DbDataAdapter"/> object representing the default data provder
        /// </summary>
        /// <returns></returns>
        public static DbDataAdapter CreateDataAdapter()
        {
            DbProviderFactory factory = GetDbProviderFactory();

            return factory.CreateDataAdapter();
        }
        /// <summary>
        /// Creates a <see cref="DbDataAdapter"/> object representing the specified application configuration key
        /// </summary>
        /// <param name="AppSettingsConfigKeyForDataProvider"></param>
        /// <returns></returns>
        public static DbDataAdapter CreateDataAdapter(string AppSettingsConfigKeyForDataProvider)
        {
            DbProviderFactory factory = GetDbProviderFactory(AppSettingsConfigKeyForDataProvider);

            return factory.CreateDataAdapter();
        }
        /// <summary>
        /// Creates a <see cref="DbDataAdapter"/> object representing the specified data provider
        /// </summary>
        /// <param name="DataProviderType"></param>
        /// <returns></returns>
        public static DbDataAdapter CreateDataAdapter(DataProviderTypes DataProviderType)
        {
            DbProviderFactory factory = GetDbProviderFactory(DataProviderType);

            return factory.CreateDataAdapter();
        }

        /// <summary>
        /// Creates a <see cref="DbDataSourceEnumerator"/> object representing the default data provider.
        /// this data provider object contains the information about the available data sources
        /// </summary>
        /// <returns></returns>
        public static DbDataSourceEnumerator CreateDataSourceEnumerator()
        {
            // Providers without enumeration support return null here rather than throwing.
            DbProviderFactory factory = GetDbProviderFactory();

            return factory.CreateDataSourceEnumerator();
        }
        /// <summary>
        /// Creates a <see cref="DbDataSourceEnumerator"/> object representing the specified application configuration key.
        /// this data provider object contains the information about the available data sources
        /// </summary>
        /// <param name="AppSettingsConfigKeyForDataProvider"></param>
        /// <returns></returns>
        public static DbDataSourceEnumerator CreateDataSourceEnumerator(string AppSettingsConfigKeyForDataProvider)
        {
            DbProviderFactory factory = GetDbProviderFactory(AppSettingsConfigKeyForDataProvider);

            return factory.CreateDataSourceEnumerator();
        }
        /// <summary>
        /// Creates a <see cref="DbDataSourceEnumerator"/> object representing the specified data provider.
        /// this data provider object contains the information about the available data sources
        /// </summary>
        /// <param name="DataProviderType"></param>
        /// <returns></returns>
        public static DbDataSourceEnumerator CreateDataSourceEnumerator(DataProviderTypes DataProviderType)
        {
            DbProviderFactory factory = GetDbProviderFactory(DataProviderType);

            return factory.CreateDataSourceEnumerator();
        }

        /// <summary>
        /// Adds a parameter which can pass through SP
        /// using the parameters created with Factory object
        /// </summary>
        /// <param name="ParameterName"></param>
        /// <param name="ParamDirection"></param>
        /// <param name="DataType"></param>
        /// <param name="ParameterValue"></param>
        public static void AddParameter(DbCommand Command, string ParameterName, ParameterDirection ParamDirection, DbType DataType, Object ParameterValue)
        {
            // Creating the parameter from the command guarantees it belongs to the command's own
            // provider.
            DbParameter param = Command.CreateParameter();
            param.ParameterName = ParameterName;
            param.Direction = ParamDirection;
            param.DbType = DataType;
            // An empty string or a null is stored as DBNull only for DbType.String.
            if (DataType == DbType.String && Convert.ToString(ParameterValue) == string.Empty)
            {
                param.Value = System.DBNull.Value;
            }
            else
            {
                param.Value = ParameterValue;
            }
            Command.Parameters.Add(param);
        }
        /// <summary>
        /// Adds a parameter which is created using the current DataProvider's Factory
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="Parameter"></param>
        public static void AddParameter(DbCommand Command, DbParameter Parameter)
        {

            // This throwaway parameter exists only to learn the command's provider parameter type
            // for the comparison below.
            DbParameter param = Command.CreateParameter();

            /* Make sure the Factory used for creating the command and parameter are same*/
            if (param.GetType() == Parameter.GetType())
            {
                Command.Parameters.Add(Parameter);
            }
            else
            {
                /* use AddParameter with parameters to settle down*/
                throw new Exception("Invalid Parameter! Provider for the Command object and Parameter object are not matching");
            }
        }

        /// <summary>
        /// Removes a parameter which can pass through SP
        /// using the parameters created with Factory object
        /// </summary>
        /// <param name="ParameterName"></param>
        /// <param name="DataType"></param>
        /// <param name="ParameterValue"></param>
        public static void RemoveParameter(DbCommand Command, string ParameterName, DbType DataType, Object ParameterValue)
        {
            DbParameter param = Command.CreateParameter();
            param.ParameterName = ParameterName;
            param.DbType = DataType;
            param.Value = ParameterValue;

            Command.Parameters.RemoveAt(param.ParameterName);
        }
        /// <summary>
        /// Removes a parameter which is created using the current DataProvider's Factory
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="Parameter"></param>
        public static void RemoveParameter(DbCommand Command, DbParameter Parameter)
        {
            // The same provider check as AddParameter, applied before removal.
            DbParameter param = Command.CreateParameter();

            /* Make sure the Factory used for creating the command and parameter are same*/
            if (param.GetType() == Parameter.GetType())
            {
                Command.Parameters.Remove(Parameter);
            }
            else
            {
                /* use RemoveParameter with parameters to settle down*/
                throw new Exception("Invalid Parameter! Provider for the Command object and Parameter object are not matching");
            }
        }

        /// <summary>
        /// Returns all the tables in the System Table database
        /// </summary>
        /// <param name="pDbConnection"></param>
        /// <returns></returns>
        public static List<String> GetTableList(DbConnection pDbConnection)
        {
            List<String> tableList = new List<string>();

            try
            {
                // The connection must already be open; this method never opens or closes it.
                if (pDbConnection.State == ConnectionState.Open)
                {
                    // The Tables collection may include views and system tables depending on the
                    // provider.
                    DataTable schemaTable = pDbConnection.GetSchema("Tables");
                    foreach (DataRow dr in schemaTable.Rows)
                    {
                        tableList.Add(dr["TABLE_NAME"].ToString());
                    }
                }
                else { throw new Exception("[pDbConnection] is not in [Open] state"); }
            }
            catch (System.Exception exp) { throw exp; }

            return tableList;
        }

        /// <summary>
        /// This method retrieves the schema columns of the [DataType] DataRows.
        /// This information is needed when a entity is serialized to a Data base table
        /// </summary>
        /// <param name="pDbConnection"> The database connection object to be used for retrival</param>
        /// <param name="pTableName">The Table Name to be used to retrieve the schema</param>
        /// <returns> List of DataRow</returns>
        public static List<DataRow> GetTableColumnList(DbConnection pDbConnection, string pTableName)
        {
            List<DataRow> ColumnList = new List<DataRow>();

            /* using SchemaTable class
             * Select * from [Table] where 1=2 --no records gurenteededly
             * It is easy because it avoids the use of passing the connection and connection string as parameters for making
             * GetSchema method call
             * Also the Schema will avail us a vaiety of default attributes kept at the table level.
             */
            try
            {
                DbCommand command = pDbConnection.CreateCommand();
                // The table name is bracket-quoted with ] doubled, so a name like a]b becomes
                // [a]]b]; a null name yields empty brackets.
                command.CommandText = "SELECT * FROM [" + (pTableName ?? string.Empty).Replace("]", "]]") + "] WHERE 1=2";
                command.CommandType = CommandType.Text;
                command.Connection = pDbConnection;
                // The connection is opened if needed and then closed at the end; a connection the
                // caller opened stays open.
                bool lOpenedHere = pDbConnection.State != ConnectionState.Open;
                if (lOpenedHere) { pDbConnection.Open(); }

                /* Prepare Command makes efficient use of Command for subsequent uses*/
                command.Prepare();

                /* Create a Reader and get the Schema Table of records from it*/
                DbDataReader reader = command.ExecuteReader();
                // WHERE 1=2 returns no rows, so Read returns false; the schema still comes from
                // the result metadata.
                reader.Read();
                // Each returned row describes one column, with fields named as in
                // DbTableSchemaNames.
                DataTable schemaTable = reader.GetSchemaTable();
                foreach (DataRow rowInfo in schemaTable.Rows)
                {
                    ColumnList.Add(rowInfo);
                }

                /* Dispose the Command, close connection */
                reader.Close();
                command.Dispose();
                if (lOpenedHere) { pDbConnection.Close(); }
            }
            catch (System.Exception exp) { throw exp; }

            // The rows stay attached to their schema table, so they keep all its columns after
            // return.
            return ColumnList;
        }
    }

    /// <summary>
    /// The numeric values order the overloads that take a provider type; GetDbProviderFactory maps
    /// each to an invariant name.
    /// </summary>
    public enum DataProviderTypes {SqlServer = 0, Oracle = 1, OleDb = 2}
}
