/*
 * Checks the data access helpers against the provider and connection strings of the test
 * configuration, which the assertions show to be SQLite files. Tests that touch the database
 * rebuild their tables through OpenWithTable and share the table name Item, and parallel runs are
 * switched off for the assembly so they never rebuild it at the same time. The system-field tests
 * follow an application's path: set the entity's fields, let DatabaseCommon add the system
 * parameters to a command, then read rows back with TranslateSystemFieldsFromReaderToEntity.
 * Errors are checked by exact type, so a helper throwing a subclass of Exception or
 * SystemException fails these tests.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Ivy.Common.Framework.Base;
using Ivy.Common.Framework.DataAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ivy.Common.Framework.Tests
{
    /// <summary>
    /// An entity class as a caller writes one: its setters mark a read-back entity as changed.
    /// </summary>
    public class Item : DataEntityBase
    {
        private String lName;

        public String Name
        {
            get { return lName; }
            set { lName = value; SetEntityStateChangeAttribute(); }
        }
    }

    public class DataAccessTests
    {
        /// <summary>
        /// These are the nine system columns; with ID and Name they make the eleven columns counted
        /// in TableAndColumnLists_ReadTheDatabase.
        /// </summary>
        private const string SystemColumns = "[Sys_DateOfCreation] DATETIME, [Sys_DateOfModification] DATETIME, [Sys_CreatedByID] TEXT, [Sys_ModifiedByID] TEXT, [Sys_DeleteType] INT, [Sys_IsDeleted] BIT, [Sys_OrganizationID] INT, [Sys_InitialPrimaryKeys] TEXT, [Sys_WorkstationName] TEXT";

        /// <summary>
        /// Drops and recreates the table so each test starts with it empty. The connection is
        /// returned open, and the caller closes or disposes it.
        /// </summary>
        private static DbConnection OpenWithTable(string pTableName)
        {
            DbConnection lConnection = DataAccessProviderUtility.CreateConnectionWithConnectionString();
            lConnection.Open();
            Execute(lConnection, "DROP TABLE IF EXISTS [" + pTableName + "]");
            Execute(lConnection, "CREATE TABLE [" + pTableName + "] ([ID] INTEGER PRIMARY KEY, [Name] TEXT, " + SystemColumns + ")");
            return lConnection;
        }

        private static void Execute(DbConnection pConnection, string pCommandText)
        {
            DbCommand lCommand = pConnection.CreateCommand();
            lCommand.CommandText = pCommandText;
            lCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Name is set before the system fields are read, so the entity ends as UnChanged.
        /// Assert.True fails the test when no row has the ID.
        /// </summary>
        private static Item ReadItem(DbConnection pConnection, long pID)
        {
            DbCommand lCommand = pConnection.CreateCommand();
            lCommand.CommandText = "SELECT * FROM [Item] WHERE [ID] = @ID";
            DataAccessProviderUtility.AddParameter(lCommand, "@ID", ParameterDirection.Input, DbType.Int64, pID);
            using (DbDataReader lReader = lCommand.ExecuteReader())
            {
                Assert.True(lReader.Read());
                Item lItem = new Item();
                lItem.Name = Convert.ToString(lReader["Name"]);
                DatabaseCommon.TranslateSystemFieldsFromReaderToEntity(lItem, lReader);
                return lItem;
            }
        }

        /// <summary>
        /// Writes every column except ID, Sys_DateOfCreation and Sys_CreatedByID, so the creator
        /// and creation time survive an update. The final assertion requires exactly one row to
        /// change.
        /// </summary>
        private static void UpdateItem(DbConnection pConnection, long pID, Item pItem)
        {
            DbCommand lCommand = pConnection.CreateCommand();
            lCommand.CommandText = "UPDATE [Item] SET [Name] = @Name, [Sys_DateOfModification] = @Sys_DateOfModification, [Sys_ModifiedByID] = @Sys_ModifiedByID, [Sys_DeleteType] = @Sys_DeleteType, [Sys_IsDeleted] = @Sys_IsDeleted, [Sys_OrganizationID] = @Sys_OrganizationID, [Sys_InitialPrimaryKeys] = @Sys_InitialPrimaryKeys, [Sys_WorkstationName] = @Sys_WorkstationName WHERE [ID] = @ID";
            // A null name becomes an empty string, which AddParameter stores as DBNull, as the
            // AddParameter test checks.
            DataAccessProviderUtility.AddParameter(lCommand, "@Name", ParameterDirection.Input, DbType.String, pItem.Name ?? "");
            DataAccessProviderUtility.AddParameter(lCommand, "@Sys_DateOfModification", ParameterDirection.Input, DbType.DateTime, DateTime.Now);
            DataAccessProviderUtility.AddParameter(lCommand, "@ID", ParameterDirection.Input, DbType.Int64, pID);
            DatabaseCommon.UpdateStoredProcForParameterDatEntityBase(lCommand, pItem);
            Assert.Equal(1, lCommand.ExecuteNonQuery());
        }

        [Fact]
        public void SetEntityStateChangeAttribute_MovesReadBackEntityToChangedAndLeavesNewOne()
        {
            Item lNew = new Item();
            lNew.Name = "fresh";
            Item lReadBack = new Item();
            // Marking the entity UnChanged first gives it the state that a read from the database
            // leaves, per SystemFields_InsertUpdateAndReadBack.
            lReadBack.EntityState = EntityState.UnChanged;
            lReadBack.Name = "edited";

            Assert.Equal(EntityState.New, lNew.EntityState);
            Assert.Equal(EntityState.Changed, lReadBack.EntityState);
        }

        [Fact]
        public void ProviderFactory_FromDefaultEntryAppSettingsKeyAndProviderType()
        {
            // The no-argument lookup and the DataProvider key must give the same provider, and
            // DataProviderTypes.SqlServer maps to the SqlClient singleton.
            Assert.Equal("Mono.Data.Sqlite.SqliteFactory", DataAccessProviderUtility.GetDbProviderFactory().GetType().FullName);
            Assert.Equal("Mono.Data.Sqlite.SqliteFactory", DataAccessProviderUtility.GetDbProviderFactory("DataProvider").GetType().FullName);
            Assert.Same(SqlClientFactory.Instance, DataAccessProviderUtility.GetDbProviderFactory(DataProviderTypes.SqlServer));
            // Mono registers System.Data.OleDb but its OleDbFactory has no Instance field, so only the
            // lookup of the invariant name is checked here: an unknown name throws ArgumentException.
            Assert.IsNotType<ArgumentException>(Record.Exception(() => DataAccessProviderUtility.GetDbProviderFactory(DataProviderTypes.OleDb)));
        }

        [Fact]
        public void ProviderFactory_LocalSystemNamesTheMachinesOwnConnectionString()
        {
            // Writes a configuration naming LocalSystem as the default, whose connection string is
            // found under the machine's name plus _SqlDBConnection; on a machine named BUILD01 the
            // entry is BUILD01_SqlDBConnection. A separate AppDomain is needed because the
            // configuration file is fixed for each domain.
            string lConfigFile = Path.GetFullPath("localsystem.config");
            File.WriteAllText(lConfigFile, "<configuration><appSettings><add key='DefaultConnectionStringName' value='LocalSystem'/></appSettings><connectionStrings><add name='" + Environment.MachineName + "_SqlDBConnection' connectionString='Data Source=.;Initial Catalog=Local' providerName='System.Data.SqlClient'/></connectionStrings></configuration>");
            AppDomain lDomain = AppDomain.CreateDomain("LocalSystem", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = lConfigFile });
            try
            {
                lDomain.DoCallBack(ReadDefaultConnection);
                Assert.Equal("System.Data.SqlClient.SqlConnection Data Source=.;Initial Catalog=Local", lDomain.GetData("Connection"));
            }
            finally
            {
                // Unloading in finally frees the domain even when the assertion fails.
                AppDomain.Unload(lDomain);
            }
        }

        /// <summary>
        /// Runs inside the second domain and passes its result back as a string through domain
        /// data, which the test reads with GetData.
        /// </summary>
        private static void ReadDefaultConnection()
        {
            DbConnection lConnection = DataAccessProviderUtility.CreateConnectionWithConnectionString();
            AppDomain.CurrentDomain.SetData("Connection", lConnection.GetType().FullName + " " + lConnection.ConnectionString);
        }

        [Fact]
        public void Connection_TakesItsStringFromConnectionStringsAppSettingsOrTheCaller()
        {
            // The default string comes from connectionStrings. The two-argument form reads the
            // provider and string from appSettings keys, and the typed form uses the caller's
            // string as given.
            Assert.Equal("Data Source=ivy-tests.db", DataAccessProviderUtility.CreateConnectionWithConnectionString().ConnectionString);
            DbConnection lFromAppSettings = DataAccessProviderUtility.CreateConnectionWithConnectionString("DataProvider", "ConnectionString");
            Assert.Equal("Mono.Data.Sqlite.SqliteConnection", lFromAppSettings.GetType().FullName);
            Assert.Equal("Data Source=ivy-tests-appsettings.db", lFromAppSettings.ConnectionString);
            DbConnection lGiven = DataAccessProviderUtility.CreateConnectionWithConnectionString(DataProviderTypes.SqlServer, "Data Source=.;Initial Catalog=Sales");
            Assert.IsType<SqlConnection>(lGiven);
            Assert.Equal("Data Source=.;Initial Catalog=Sales", lGiven.ConnectionString);
        }

        [Fact]
        public void AdoNetObjects_ComeFromTheConfiguredProvider()
        {
            object[] lObjects = { DataAccessProviderUtility.CreateConnection(), DataAccessProviderUtility.CreateCommand(), DataAccessProviderUtility.CreateParameter(), DataAccessProviderUtility.CreateCommandBuilder(), DataAccessProviderUtility.CreateConnectionStringBuilder(), DataAccessProviderUtility.CreateDataAdapter() };

            // Each of the six objects must come from the configured SQLite provider, and naming
            // SqlServer switches the provider for that one call.
            Assert.All(lObjects, o => Assert.Equal("Mono.Data.Sqlite", o.GetType().Namespace));
            Assert.IsType<SqlCommand>(DataAccessProviderUtility.CreateCommand(DataProviderTypes.SqlServer));
        }

        [Fact]
        public void AddParameter_StoresEmptyStringAsDBNullAndRefusesAnotherProvidersParameter()
        {
            DbCommand lCommand = DataAccessProviderUtility.CreateCommand();

            DataAccessProviderUtility.AddParameter(lCommand, "@Empty", ParameterDirection.Input, DbType.String, "");
            DataAccessProviderUtility.AddParameter(lCommand, "@Null", ParameterDirection.Input, DbType.String, null);
            DataAccessProviderUtility.AddParameter(lCommand, "@Text", ParameterDirection.Input, DbType.String, "x");
            // A parameter made by the factory behind the DataProvider key is accepted, bringing
            // the count to 4, while a SqlParameter belongs to another provider and throws.
            DataAccessProviderUtility.AddParameter(lCommand, DataAccessProviderUtility.CreateParameter("DataProvider"));

            Assert.Equal(DBNull.Value, lCommand.Parameters["@Empty"].Value);
            Assert.Equal(DBNull.Value, lCommand.Parameters["@Null"].Value);
            Assert.Equal("x", lCommand.Parameters["@Text"].Value);
            Assert.Equal(4, lCommand.Parameters.Count);
            Assert.Throws<Exception>(() => DataAccessProviderUtility.AddParameter(lCommand, new SqlParameter("@Other", 1)));
        }

        [Fact]
        public void RemoveParameter_ByNameAndByObject()
        {
            DbCommand lCommand = DataAccessProviderUtility.CreateCommand();
            DataAccessProviderUtility.AddParameter(lCommand, "@First", ParameterDirection.Input, DbType.Int32, 1);
            DataAccessProviderUtility.AddParameter(lCommand, "@Second", ParameterDirection.Input, DbType.Int32, 2);

            // Removal by name also takes the type and value; only @First goes, so @Second is left
            // alone.
            DataAccessProviderUtility.RemoveParameter(lCommand, "@First", DbType.Int32, 1);
            Assert.Equal("@Second", lCommand.Parameters.Cast<DbParameter>().Single().ParameterName);

            DataAccessProviderUtility.RemoveParameter(lCommand, lCommand.Parameters["@Second"]);
            Assert.Empty(lCommand.Parameters);
            // Removing a parameter the command never held, from another provider, throws.
            Assert.Throws<Exception>(() => DataAccessProviderUtility.RemoveParameter(lCommand, new SqlParameter()));
        }

        [Fact]
        public void TableAndColumnLists_ReadTheDatabase()
        {
            DbConnection lConnection = OpenWithTable("Item");
            Execute(lConnection, "DROP TABLE IF EXISTS [Other]");
            Execute(lConnection, "CREATE TABLE [Other] ([Code] TEXT)");

            Assert.Contains("Item", DataAccessProviderUtility.GetTableList(lConnection));
            Assert.Contains("Other", DataAccessProviderUtility.GetTableList(lConnection));
            string[] lColumns = DataAccessProviderUtility.GetTableColumnList(lConnection, "Item").Select(r => r[DbTableSchemaNames.ColumnName].ToString()).ToArray();

            Assert.Equal(new[] { "ID", "Name", "Sys_DateOfCreation" }, lColumns.Take(3));
            Assert.Equal(11, lColumns.Length);
            Assert.Equal(ConnectionState.Open, lConnection.State);
            // After Close, GetTableColumnList still answers and leaves the connection Closed,
            // whereas GetTableList on the closed connection throws.
            lConnection.Close();
            Assert.Single(DataAccessProviderUtility.GetTableColumnList(lConnection, "Other"));
            Assert.Equal(ConnectionState.Closed, lConnection.State);
            Assert.Throws<Exception>(() => DataAccessProviderUtility.GetTableList(lConnection));
        }

        [Fact]
        public void SystemFields_InsertUpdateAndReadBack()
        {
            using (DbConnection lConnection = OpenWithTable("Item"))
            {
                Item lItem = new Item();
                lItem.Name = "first";
                lItem.Sys_CreatedByID = "alice";
                lItem.Sys_InitialPrimaryKeys = "ID=7";
                DbCommand lInsert = lConnection.CreateCommand();
                // ID is given as 7 so the reads below can find the row, and the creation time is
                // fixed so it can be compared with what is read back.
                lInsert.CommandText = "INSERT INTO [Item] ([ID], [Name], " + DatabaseCommon.InsertSQlCommandTextForFieldsDataEntityBase() + ") VALUES (7, @Name, " + DatabaseCommon.InsertSQlCommandTextForParameterDataEntityBase() + ")";
                DataAccessProviderUtility.AddParameter(lInsert, "@Name", ParameterDirection.Input, DbType.String, lItem.Name);
                DataAccessProviderUtility.AddParameter(lInsert, "@Sys_DateOfCreation", ParameterDirection.Input, DbType.DateTime, new DateTime(2026, 1, 2, 3, 4, 5));
                DatabaseCommon.InsertStoredProcForParameterDatEntityBase(lInsert, lItem);
                Assert.Equal(1, lInsert.ExecuteNonQuery());

                Item lRead = ReadItem(lConnection, 7);
                Assert.Equal(EntityState.UnChanged, lRead.EntityState);
                // The read-back modification time and modifier equal the creation time and creator
                // given at insert, and the row is not marked deleted.
                Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), lRead.Sys_DateOfModification);
                Assert.Equal("alice", lRead.Sys_ModifiedByID);
                Assert.Equal("ID=7", lRead.Sys_InitialPrimaryKeys);
                Assert.False(lRead.Sys_IsDeleted);

                lRead.Name = "second";
                lRead.Sys_ModifiedByID = "bob";
                // Only the modifier changes here; the creator stays alice because UpdateItem does
                // not write Sys_CreatedByID.
                UpdateItem(lConnection, 7, lRead);
                Item lUpdated = ReadItem(lConnection, 7);
                Assert.Equal("second", lUpdated.Name);
                Assert.Equal("alice", lUpdated.Sys_CreatedByID);
                Assert.Equal("bob", lUpdated.Sys_ModifiedByID);
                Assert.Equal("ID=7", lUpdated.Sys_InitialPrimaryKeys);

                // A fresh entity with only the modifier and creator set still updates the row,
                // leaving it undeleted and carrying the new modifier.
                Item lFresh = new Item();
                lFresh.Sys_ModifiedByID = "carol";
                lFresh.Sys_CreatedByID = "dave";
                UpdateItem(lConnection, 7, lFresh);
                Item lFreshRead = ReadItem(lConnection, 7);
                Assert.False(lFreshRead.Sys_IsDeleted);
                Assert.Equal("carol", lFreshRead.Sys_ModifiedByID);
            }
        }

        [Fact]
        public void SystemFields_GuardsRefuseMissingCreatorOrModifier()
        {
            DbCommand lCommand = DataAccessProviderUtility.CreateCommand();

            // Each guard throws SystemException for an entity with no creator or modifier, and the
            // empty Parameters collection shows that it throws before adding any.
            Assert.Throws<SystemException>(() => DatabaseCommon.InsertStoredProcForParameterDatEntityBase(lCommand, new Item()));
            Assert.Throws<SystemException>(() => DatabaseCommon.UpdateStoredProcForParameterDatEntityBase(lCommand, new Item()));
            Assert.Throws<SystemException>(() => DatabaseCommon.DeleteStoredProcdureForParameterDataEntity(lCommand, new Item()));
            Assert.Empty(lCommand.Parameters);
        }
    }
}
