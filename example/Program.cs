/*
 * Runs the framework's data access, entity and mail helpers end to end, starting from the
 * connection that CreateConnectionWithConnectionString builds with no arguments. That one
 * connection does all the table work: it creates the Note table if absent, inserts the note with
 * the system-field column and parameter text from DatabaseCommon, and reads every row back into
 * Note objects. The connection is disposed before the mail goes out, and the SQL Server part opens
 * its own connections from the second argument. The first argument is required; without it
 * pArgs[0] throws IndexOutOfRangeException.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Net.Mail;
using Ivy.Common.Framework.Base;
using Ivy.Common.Framework.DataAccess;

namespace Ivy.Common.Framework.Example
{
    /// <summary>
    /// An entity of the example: a text with the system fields.
    /// </summary>
    public class Note : DataEntityBase
    {
        private String lText;

        public String Text
        {
            get { return lText; }
            set { lText = value; SetEntityStateChangeAttribute(); }
        }
    }

    /// <summary>
    /// Stores a text from the command line, reads every row back, mails the text as an alert and,
    /// given a SQL Server connection string, lists that server's databases and tables.
    /// Usage: Ivy.Common.Framework.Example.exe text [SQL Server connection string]
    /// </summary>
    public class Program
    {
        public static void Main(string[] pArgs)
        {
            Note lNote = new Note();
            lNote.Text = pArgs[0];
            // The creator must be set before the insert, because the tests show
            // InsertStoredProcForParameterDatEntityBase throwing SystemException for an entity
            // without one.
            lNote.Sys_CreatedByID = Environment.UserName;

            using (DbConnection lConnection = DataAccessProviderUtility.CreateConnectionWithConnectionString())
            {
                lConnection.Open();
                DbCommand lCreate = lConnection.CreateCommand();
                // IF NOT EXISTS keeps rows from earlier runs, so the listing below shows every
                // note stored so far. The column names must match those in DatabaseCommon's insert
                // text and those read back. ID is left out of the insert so the database assigns
                // it.
                lCreate.CommandText = "CREATE TABLE IF NOT EXISTS [Note] ([ID] INTEGER PRIMARY KEY, [Text] TEXT, [Sys_DateOfCreation] DATETIME, [Sys_DateOfModification] DATETIME, [Sys_CreatedByID] TEXT, [Sys_ModifiedByID] TEXT, [Sys_DeleteType] INT, [Sys_IsDeleted] BIT, [Sys_OrganizationID] INT, [Sys_InitialPrimaryKeys] TEXT, [Sys_WorkstationName] TEXT)";
                lCreate.ExecuteNonQuery();

                DbCommand lInsert = lConnection.CreateCommand();
                lInsert.CommandText = "INSERT INTO [Note] ([Text], " + DatabaseCommon.InsertSQlCommandTextForFieldsDataEntityBase() + ") VALUES (@Text, " + DatabaseCommon.InsertSQlCommandTextForParameterDataEntityBase() + ")";
                DataAccessProviderUtility.AddParameter(lInsert, "@Text", ParameterDirection.Input, DbType.String, lNote.Text);
                DataAccessProviderUtility.AddParameter(lInsert, "@Sys_DateOfCreation", ParameterDirection.Input, DbType.DateTime, DateTime.Now);
                DatabaseCommon.InsertStoredProcForParameterDatEntityBase(lInsert, lNote);
                lInsert.ExecuteNonQuery();

                DbCommand lSelect = lConnection.CreateCommand();
                lSelect.CommandText = "SELECT * FROM [Note] ORDER BY [ID]";
                using (DbDataReader lReader = lSelect.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        Note lStored = new Note();
                        // Text is set before the system fields are read in, so the note ends in
                        // the state the read leaves. A setter called afterwards would mark it
                        // Changed, as the tests show for an UnChanged entity.
                        lStored.Text = Convert.ToString(lReader["Text"]);
                        DatabaseCommon.TranslateSystemFieldsFromReaderToEntity(lStored, lReader);
                        Console.WriteLine(lStored.Sys_DateOfCreation + "  " + lStored.Sys_CreatedByID + "  " + lStored.Text);
                    }
                }

                Console.WriteLine("Tables: " + String.Join(", ", DataAccessProviderUtility.GetTableList(lConnection)));
                Console.Write("Columns of Note:");
                foreach (DataRow lColumn in DataAccessProviderUtility.GetTableColumnList(lConnection, "Note"))
                {
                    Console.Write(" " + lColumn[DbTableSchemaNames.ColumnName]);
                }
                Console.WriteLine();
            }

            // Sending comes after the connection is disposed, so a mail failure leaves the
            // inserted row in place.
            EmailUtility.EmailUtility lEmailUtility = new EmailUtility.EmailUtility();
            MailMessage lMessage = new MailMessage();
            lEmailUtility.AddEmailSenderAddressToMailMessage(lMessage);
            lEmailUtility.AddEmailRecepientForAdminGroupToMailMessage(lMessage);
            lMessage.Subject = "Alert";
            lMessage.Body = lNote.Text;
            lEmailUtility.SendEmail(lMessage);
            Console.WriteLine("Alert mailed to " + lEmailUtility.GetComaSeperatedDefaultAlertMailAddresses());

            if (pArgs.Length > 1)
            {
                // Each listed database is opened again by name with the same connection string to
                // list its tables. SqlServerStandIn can answer both calls for a local run.
                foreach (DataRow lDatabase in SqlServerUtility.SqlServerUtility.GetSQLServerDatabaseList(pArgs[1]).Rows)
                {
                    string lName = lDatabase["database_name"].ToString();
                    Console.Write("Database " + lName + ":");
                    foreach (DataRow lTable in SqlServerUtility.SqlServerUtility.GetSQLServerDbTableList(pArgs[1], lName).Rows)
                    {
                        Console.Write(" " + lTable["TABLE_NAME"]);
                    }
                    Console.WriteLine();
                }
            }
        }
    }
}
