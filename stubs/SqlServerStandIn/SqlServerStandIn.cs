/*
 * A plain stand-in for SQL Server, not a database server: it speaks just enough TDS on 127.0.0.1 for
 * SqlServerUtility's database and table lists through System.Data.SqlClient (pre-login, login,
 * GetSchema("Databases"), ChangeDatabase, GetSchema("Tables")), answering from a catalogue given on
 * its command line. It accepts any login and has no encryption.
 *
 * Usage: mono SqlServerStandIn.exe <port> <database>=<table>,<table> ...
 * For example: mono SqlServerStandIn.exe 14330 Sales=Orders,Customers Hr=Staff
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Ivy.Common.Framework.Stubs
{
    public class SqlServerStandIn
    {
        #region Protocol constants
        private const int _PacketSize = 4096;
        private const string _ServerName = "SqlServerStandIn";
        private const string _DefaultDatabase = "master";
        /// <summary>
        /// LCID 1033 with the default comparison flags and sort id 52.
        /// </summary>
        private static readonly byte[] _Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        #endregion

        #region Data Members
        private readonly TcpListener lListener;
        private readonly Dictionary<String, String[]> lCatalogue = new Dictionary<String, String[]>(StringComparer.OrdinalIgnoreCase);
        private readonly DateTime lStartTime = DateTime.Now;
        #endregion

        public static void Main(string[] pArgs)
        {
            SqlServerStandIn lServer = Start(pArgs);
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + lServer.Port + ", databases: " + String.Join(", ", lServer.lCatalogue.Keys));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 at the port of the first argument (0 takes a free port), with
        /// the databases and tables of the others, and serves each connection on a thread of its own.
        /// </summary>
        public static SqlServerStandIn Start(string[] pArgs)
        {
            SqlServerStandIn lServer = new SqlServerStandIn(int.Parse(pArgs[0]), pArgs.Skip(1));
            Thread lAcceptThread = new Thread(lServer.AcceptClients) { IsBackground = true };
            lAcceptThread.Start();
            return lServer;
        }

        private SqlServerStandIn(int pPort, IEnumerable<string> pDatabases)
        {
            foreach (string lDatabase in pDatabases)
            {
                string[] lParts = lDatabase.Split(new[] { '=' }, 2);
                lCatalogue[lParts[0]] = lParts.Length > 1 ? lParts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            }
            lListener = new TcpListener(IPAddress.Loopback, pPort);
            lListener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)lListener.LocalEndpoint).Port; }
        }

        public void Stop()
        {
            lListener.Stop();
        }

        #region Sessions
        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient lClient = lListener.AcceptTcpClient();
                    new Thread(() => Serve(lClient)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { /* stopped */ }
            catch (ObjectDisposedException) { /* stopped */ }
        }

        /// <summary>
        /// Answers one client's messages until it closes the connection. A message flagged as
        /// resetting the connection (a pooled connection reused) puts back the login database.
        /// </summary>
        private void Serve(TcpClient pClient)
        {
            string lLoginDatabase = _DefaultDatabase;
            string lDatabase = lLoginDatabase;
            try
            {
                using (pClient)
                using (NetworkStream lStream = pClient.GetStream())
                {
                    byte lType;
                    bool lReset;
                    byte[] lMessage;
                    while ((lMessage = ReadMessage(lStream, out lType, out lReset)) != null)
                    {
                        if (lReset)
                        {
                            lDatabase = lLoginDatabase;
                        }
                        MemoryStream lReply = new MemoryStream();
                        BinaryWriter lWriter = new BinaryWriter(lReply, Encoding.Unicode);
                        if (lType == 0x12)
                        {
                            WritePreLogin(lWriter);
                        }
                        else if (lType == 0x10)
                        {
                            // The login database is taken as sent, without looking it up in the
                            // catalogue, unlike SQL Server, which fails a login to a database that
                            // does not exist.
                            lLoginDatabase = lDatabase = ReadLoginDatabase(lMessage);
                            WriteLoginAck(lWriter, lDatabase);
                        }
                        else if (lType == 0x01)
                        {
                            lDatabase = UseDatabase(lWriter, ReadSqlBatch(lMessage), lDatabase);
                        }
                        else if (lType == 0x03)
                        {
                            WriteSchema(lWriter, ReadRpcStatement(lMessage), lDatabase);
                        }
                        Send(lStream, lReply.ToArray());
                    }
                }
            }
            catch (IOException) { /* the client went away */ }
        }
        #endregion

        #region Requests
        /// <summary>
        /// Reads the packets of one message; returns null when the client has closed the connection.
        /// </summary>
        private static byte[] ReadMessage(Stream pStream, out byte pType, out bool pReset)
        {
            MemoryStream lMessage = new MemoryStream();
            byte[] lHeader = new byte[8];
            pType = 0;
            pReset = false;
            do
            {
                if (!ReadFully(pStream, lHeader))
                {
                    return null;
                }
                pType = lHeader[0];
                pReset |= (lHeader[1] & 0x08) != 0;
                byte[] lBody = new byte[((lHeader[2] << 8) | lHeader[3]) - 8];
                if (!ReadFully(pStream, lBody))
                {
                    return null;
                }
                lMessage.Write(lBody, 0, lBody.Length);
            } while ((lHeader[1] & 0x01) == 0);

            return lMessage.ToArray();
        }

        private static bool ReadFully(Stream pStream, byte[] pBuffer)
        {
            for (int lRead = 0, lCount; lRead < pBuffer.Length; lRead += lCount)
            {
                lCount = pStream.Read(pBuffer, lRead, pBuffer.Length - lRead);
                if (lCount == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The database field of LOGIN7 (offset and length in characters at bytes 68 and 70): the
        /// connection string's Initial Catalog, or empty.
        /// </summary>
        private static string ReadLoginDatabase(byte[] pLogin)
        {
            string lDatabase = Encoding.Unicode.GetString(pLogin, BitConverter.ToUInt16(pLogin, 68), BitConverter.ToUInt16(pLogin, 70) * 2);
            return lDatabase.Length == 0 ? _DefaultDatabase : lDatabase;
        }

        /// <summary>
        /// The text of a SQL batch, behind its ALL_HEADERS.
        /// </summary>
        private static string ReadSqlBatch(byte[] pBatch)
        {
            int lHeadersLength = BitConverter.ToInt32(pBatch, 0);
            return Encoding.Unicode.GetString(pBatch, lHeadersLength, pBatch.Length - lHeadersLength);
        }

        /// <summary>
        /// The statement of an sp_executesql call: its first parameter, an nvarchar sent with a length
        /// or, for nvarchar(max), in chunks.
        /// </summary>
        private static string ReadRpcStatement(byte[] pRpc)
        {
            int lIndex = BitConverter.ToInt32(pRpc, 0) + 6;
            lIndex += 1 + pRpc[lIndex] * 2 + 1;
            ushort lMaxLength = BitConverter.ToUInt16(pRpc, lIndex + 1);
            lIndex += 1 + 2 + _Collation.Length;
            if (lMaxLength != 0xFFFF)
            {
                return Encoding.Unicode.GetString(pRpc, lIndex + 2, BitConverter.ToUInt16(pRpc, lIndex));
            }
            MemoryStream lText = new MemoryStream();
            for (lIndex += 8; BitConverter.ToInt32(pRpc, lIndex) != 0; lIndex += 4 + BitConverter.ToInt32(pRpc, lIndex))
            {
                lText.Write(pRpc, lIndex + 4, BitConverter.ToInt32(pRpc, lIndex));
            }
            return Encoding.Unicode.GetString(lText.ToArray());
        }
        #endregion

        #region Replies
        private static void WritePreLogin(BinaryWriter pWriter)
        {
            pWriter.Write(new byte[] {
                0x00, 0, 26, 0, 6,  // VERSION
                0x01, 0, 32, 0, 1,  // ENCRYPTION
                0x02, 0, 33, 0, 1,  // INSTOPT
                0x03, 0, 34, 0, 0,  // THREADID, empty
                0x04, 0, 34, 0, 1,  // MARS
                0xFF,
                11, 0, 0, 0, 0, 0,  // version 11.0
                0x02,               // encryption not supported
                0x00,
                0x00 });
        }

        private static void WriteLoginAck(BinaryWriter pWriter, string pDatabase)
        {
            WriteEnvChange(pWriter, 1, pDatabase, _DefaultDatabase);
            pWriter.Write(new byte[] { 0xE3, 8, 0, 7, (byte)_Collation.Length });
            pWriter.Write(_Collation);
            pWriter.Write((byte)0);
            WriteEnvChange(pWriter, 2, "us_english", "");
            pWriter.Write((byte)0xAD);
            pWriter.Write((ushort)(1 + 4 + 1 + _ServerName.Length * 2 + 4));
            pWriter.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            WriteBVarChar(pWriter, _ServerName);
            pWriter.Write(new byte[] { 11, 0, 0, 0 });
            WriteEnvChange(pWriter, 4, _PacketSize.ToString(), _PacketSize.ToString());
            WriteDone(pWriter, 0xFD, 0, 0, 0);
        }

        /// <summary>
        /// Answers "use [name]": a known database becomes the session's, an unknown one is error 911.
        /// </summary>
        private string UseDatabase(BinaryWriter pWriter, string pSql, string pDatabase)
        {
            string lText = pSql.Trim();
            // Any batch that does not begin with use [ is taken whole as a database name and so
            // gets error 911, whereas SQL Server would run it.
            string lName = lText.StartsWith("use [", StringComparison.OrdinalIgnoreCase) ? lText.Substring(5, lText.Length - 6).Replace("]]", "]") : lText;
            string lKnown = lCatalogue.Keys.FirstOrDefault(k => String.Equals(k, lName, StringComparison.OrdinalIgnoreCase));
            if (lKnown == null)
            {
                WriteError(pWriter, 911, "Database '" + lName + "' does not exist. Make sure that the name is entered correctly.");
                WriteDone(pWriter, 0xFD, 0x02, 0, 0);
                return pDatabase;
            }
            WriteEnvChange(pWriter, 1, lKnown, pDatabase);
            WriteDone(pWriter, 0xFD, 0, 0, 0);
            return lKnown;
        }

        /// <summary>
        /// Answers the two schema queries: every database of the catalogue, or the tables of the
        /// session's database.
        /// </summary>
        private void WriteSchema(BinaryWriter pWriter, string pStatement, string pDatabase)
        {
            int lRowCount = 0;
            if (pStatement.IndexOf("sysdatabases", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                pWriter.Write(new byte[] { 0x81, 3, 0 });
                WriteNVarCharColumn(pWriter, "database_name");
                WriteFixedColumn(pWriter, 0x34, "dbid");
                WriteFixedColumn(pWriter, 0x3D, "create_date");
                foreach (string lDatabase in lCatalogue.Keys)
                {
                    pWriter.Write((byte)0xD1);
                    WriteNVarCharValue(pWriter, lDatabase);
                    pWriter.Write((short)(++lRowCount));
                    // Every database reports the time this process started as its create_date and
                    // its position in the catalogue as dbid, unlike SQL Server, which gives each
                    // database its own creation date and id.
                    pWriter.Write((lStartTime.Date - new DateTime(1900, 1, 1)).Days);
                    pWriter.Write((int)(lStartTime.TimeOfDay.TotalMilliseconds * 0.3));
                }
            }
            else if (pStatement.IndexOf("INFORMATION_SCHEMA.TABLES", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                pWriter.Write(new byte[] { 0x81, 4, 0 });
                WriteNVarCharColumn(pWriter, "TABLE_CATALOG");
                WriteNVarCharColumn(pWriter, "TABLE_SCHEMA");
                WriteNVarCharColumn(pWriter, "TABLE_NAME");
                pWriter.Write(0);
                pWriter.Write((ushort)1);
                pWriter.Write((byte)0xA7);
                pWriter.Write((ushort)10);
                pWriter.Write(_Collation);
                WriteBVarChar(pWriter, "TABLE_TYPE");
                string[] lTables;
                foreach (string lTable in lCatalogue.TryGetValue(pDatabase, out lTables) ? lTables : new string[0])
                {
                    pWriter.Write((byte)0xD1);
                    WriteNVarCharValue(pWriter, pDatabase);
                    // Every table is reported in schema dbo as a BASE TABLE, whereas SQL Server
                    // reports each table's own schema and lists views as well.
                    WriteNVarCharValue(pWriter, "dbo");
                    WriteNVarCharValue(pWriter, lTable);
                    pWriter.Write((ushort)10);
                    pWriter.Write(Encoding.ASCII.GetBytes("BASE TABLE"));
                    lRowCount++;
                }
            }
            else
            {
                // Any other RPC statement gets error 2812 with no rows, whereas SQL Server would
                // run it.
                WriteError(pWriter, 2812, "The stand-in answers only the database and table lists.");
            }
            WriteDone(pWriter, 0xFF, 0x11, 0xC1, lRowCount);
            pWriter.Write((byte)0x79);
            pWriter.Write(0);
            WriteDone(pWriter, 0xFE, 0, 0xE0, 0);
        }
        #endregion

        #region Tokens
        private static void WriteBVarChar(BinaryWriter pWriter, string pText)
        {
            pWriter.Write((byte)pText.Length);
            pWriter.Write(Encoding.Unicode.GetBytes(pText));
        }

        private static void WriteEnvChange(BinaryWriter pWriter, byte pType, string pNewValue, string pOldValue)
        {
            pWriter.Write((byte)0xE3);
            pWriter.Write((ushort)(3 + (pNewValue.Length + pOldValue.Length) * 2));
            pWriter.Write(pType);
            WriteBVarChar(pWriter, pNewValue);
            WriteBVarChar(pWriter, pOldValue);
        }

        private static void WriteDone(BinaryWriter pWriter, byte pToken, ushort pStatus, ushort pCommand, long pRowCount)
        {
            pWriter.Write(pToken);
            pWriter.Write(pStatus);
            pWriter.Write(pCommand);
            pWriter.Write(pRowCount);
        }

        private static void WriteError(BinaryWriter pWriter, int pNumber, string pMessage)
        {
            pWriter.Write((byte)0xAA);
            pWriter.Write((ushort)(4 + 1 + 1 + 2 + pMessage.Length * 2 + 1 + _ServerName.Length * 2 + 1 + 4));
            pWriter.Write(pNumber);
            pWriter.Write(new byte[] { 1, 16 });
            pWriter.Write((ushort)pMessage.Length);
            pWriter.Write(Encoding.Unicode.GetBytes(pMessage));
            WriteBVarChar(pWriter, _ServerName);
            pWriter.Write((byte)0);
            pWriter.Write(1);
        }

        /// <summary>
        /// A nullable nvarchar(128) column of COLMETADATA.
        /// </summary>
        private static void WriteNVarCharColumn(BinaryWriter pWriter, string pName)
        {
            pWriter.Write(0);
            pWriter.Write((ushort)1);
            pWriter.Write((byte)0xE7);
            pWriter.Write((ushort)256);
            pWriter.Write(_Collation);
            WriteBVarChar(pWriter, pName);
        }

        /// <summary>
        /// A NOT NULL column of a fixed-length type, whose values go into a ROW without a length.
        /// </summary>
        private static void WriteFixedColumn(BinaryWriter pWriter, byte pType, string pName)
        {
            pWriter.Write(0);
            pWriter.Write((ushort)0);
            pWriter.Write(pType);
            WriteBVarChar(pWriter, pName);
        }

        private static void WriteNVarCharValue(BinaryWriter pWriter, string pValue)
        {
            pWriter.Write((ushort)(pValue.Length * 2));
            pWriter.Write(Encoding.Unicode.GetBytes(pValue));
        }

        /// <summary>
        /// Sends a reply as packets of type 0x04, the last flagged as the end of the message.
        /// </summary>
        private static void Send(Stream pStream, byte[] pReply)
        {
            int lOffset = 0;
            byte lPacketID = 1;
            do
            {
                int lCount = Math.Min(_PacketSize - 8, pReply.Length - lOffset);
                byte lStatus = (byte)(lOffset + lCount == pReply.Length ? 1 : 0);
                pStream.Write(new byte[] { 0x04, lStatus, (byte)((lCount + 8) >> 8), (byte)(lCount + 8), 0, 0x34, lPacketID++, 0 }, 0, 8);
                pStream.Write(pReply, lOffset, lCount);
                lOffset += lCount;
            } while (lOffset < pReply.Length);
        }
        #endregion
    }
}
