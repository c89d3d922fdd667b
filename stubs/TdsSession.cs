// SQL Server stand-in (not SQL Server): one client connection. Reads TDS messages (PRELOGIN, LOGIN7,
// SQL batch, transaction manager request, attention) and runs each statement on the session's SQLite
// connection, replying with the tokens System.Data.SqlClient expects.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        private readonly TdsServer m_Server;
        private readonly TcpClient m_Client;
        private readonly int m_Spid;
        private readonly TdsWriter m_Writer = new TdsWriter();
        private NetworkStream m_Stream;
        private string m_LoginDatabase;
        private SqliteConnection m_Connection;
        private SqliteTransaction m_Transaction;
        private long m_Descriptor;

        public TdsSession(TdsServer inServer, TcpClient inClient, int inSpid)
        {
            m_Server = inServer;
            m_Client = inClient;
            m_Spid = inSpid;
        }

        public void Run()
        {
            try
            {
                m_Stream = m_Client.GetStream();
                int tType, tStatus;
                byte[] tPayload;
                while ((tPayload = ReadMessage(out tType, out tStatus)) != null)
                {
                    if ((tStatus & 0x08) != 0)
                    {
                        //RESETCONNECTION of a pooled connection
                        Use(m_LoginDatabase);
                    }
                    bool tOpen = Handle(tType, tPayload);
                    m_Writer.Send(m_Stream, m_Spid);
                    if (!tOpen)
                    {
                        break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                m_Connection?.Dispose();
                m_Client.Close();
                m_Server.Closed(m_Client);
            }
        }

        /// <summary>Reads the packets of one message; null at the end of the stream.</summary>
        private byte[] ReadMessage(out int outType, out int outStatus)
        {
            MemoryStream tPayload = new MemoryStream();
            byte[] tHeader = new byte[8];
            outType = outStatus = 0;
            int tStatus;
            do
            {
                if (!ReadFully(tHeader))
                {
                    return null;
                }
                if (tPayload.Length == 0)
                {
                    outType = tHeader[0];
                    outStatus = tHeader[1];
                }
                tStatus = tHeader[1];
                byte[] tData = new byte[((tHeader[2] << 8) | tHeader[3]) - 8];
                if (!ReadFully(tData))
                {
                    return null;
                }
                tPayload.Write(tData);
            } while ((tStatus & 0x01) == 0);
            return tPayload.ToArray();
        }

        private bool ReadFully(byte[] inBuffer)
        {
            int tRead = 0;
            while (tRead < inBuffer.Length)
            {
                int tCount = m_Stream.Read(inBuffer, tRead, inBuffer.Length - tRead);
                if (tCount == 0)
                {
                    return false;
                }
                tRead += tCount;
            }
            return true;
        }

        /// <summary>Answers one message; false closes the connection after the reply is sent.</summary>
        private bool Handle(int inType, byte[] inPayload)
        {
            switch (inType)
            {
                case 0x12:
                    //PRELOGIN: VERSION, ENCRYPTION = NOT_SUP
                    m_Writer.Bytes(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 16, 0, 0x07, 0xD0, 0, 0, 0x02 });
                    return true;
                case 0x10:
                    return Login(inPayload);
                case 0x01:
                    int tHeaders = BitConverter.ToInt32(inPayload, 0);
                    Batch(Encoding.Unicode.GetString(inPayload, tHeaders, inPayload.Length - tHeaders));
                    return true;
                case 0x0E:
                    TransactionRequest(BitConverter.ToUInt16(inPayload, BitConverter.ToInt32(inPayload, 0)));
                    return true;
                case 0x06:
                    m_Writer.Done(0x20, 0, 0);
                    return true;
                // Message types not handled above, such as RPC requests that carry parameterized
                // calls, get error 40000 here and are not run, whereas SQL Server runs RPC
                // requests.
                default:
                    m_Writer.Error(40000, 16, "The SQL Server stand-in does not support TDS message type " + inType + ".");
                    return true;
            }
        }

        private bool Login(byte[] inPayload)
        {
            Func<int, string> tString = inPosition => Encoding.Unicode.GetString(inPayload, BitConverter.ToUInt16(inPayload, inPosition), 2 * BitConverter.ToUInt16(inPayload, inPosition + 2));
            string tUser = tString(40);
            byte[] tPassword = new byte[2 * BitConverter.ToUInt16(inPayload, 46)];
            for (int tIndex = 0; tIndex < tPassword.Length; tIndex++)
            {
                int tByte = inPayload[BitConverter.ToUInt16(inPayload, 44) + tIndex] ^ 0xA5;
                tPassword[tIndex] = (byte)(((tByte & 0x0F) << 4) | (tByte >> 4));
            }
            string tDatabase = tString(68);
            // An empty database name in LOGIN7 opens master here, whereas SQL Server opens the
            // login's default database.
            m_LoginDatabase = tDatabase.Length == 0 ? "master" : tDatabase;
            if (!m_Server.CheckLogin(tUser, Encoding.Unicode.GetString(tPassword)))
            {
                m_Writer.Error(18456, 14, "Login failed for user '" + tUser + "'.");
                return false;
            }
            if (!Use(m_LoginDatabase))
            {
                m_Writer.Error(4060, 11, "Cannot open database \"" + m_LoginDatabase + "\" requested by the login. The login failed.");
                return false;
            }
            // A good login gets only LOGINACK and DONE here, whereas SQL Server also sends
            // ENVCHANGE tokens such as the database and the packet size.
            m_Writer.LoginAck();
            return true;
        }

        /// <summary>Makes a database the session's; false when there is no such database.</summary>
        private bool Use(string inName)
        {
            string tPath = m_Server.DatabasePath(inName);
            if (tPath == null)
            {
                return false;
            }
            m_Transaction = null;
            m_Connection?.Dispose();
            m_Connection = new SqliteConnection("Data Source=" + tPath + ";Mode=ReadWriteCreate;Default Timeout=30");
            m_Connection.Open();
            return true;
        }

        private void TransactionRequest(int inRequest)
        {
            try
            {
                if (inRequest == 5)
                {
                    m_Transaction = m_Connection.BeginTransaction(false);
                    m_Writer.TransactionChange(8, ++m_Descriptor);
                    return;
                }
                if (m_Transaction != null)
                {
                    if (inRequest == 7)
                    {
                        m_Transaction.Commit();
                    }
                    else
                    {
                        // Any request other than 5 (begin) or 7 (commit) is handled as a rollback
                        // here, so save-point and distributed-transaction requests end the
                        // transaction, which SQL Server does not do for them.
                        m_Transaction.Rollback();
                    }
                    m_Transaction.Dispose();
                    m_Transaction = null;
                }
                m_Writer.TransactionChange(inRequest == 7 ? 9 : 10, m_Descriptor);
            }
            catch (SqliteException tException)
            {
                m_Writer.Error(50000, 16, tException.Message);
            }
        }

        private void Batch(string inBatch)
        {
            foreach (string tStatement in SqlText.Split(inBatch))
            {
                try
                {
                    Execute(SqlText.Rewrite(tStatement).Trim());
                }
                catch (Exception tException) when (tException is SqliteException || tException is StandInException)
                {
                    StandInException tStandIn = tException as StandInException;
                    m_Writer.Error(tStandIn != null ? tStandIn.Number : 50000, 16, tException.Message);
                    // The first failing statement ends the whole batch here, whereas after many
                    // statement-level errors SQL Server goes on with the next statement.
                    return;
                }
            }
            m_Writer.Done(0, 0, 0);
        }

        private void Execute(string inSql)
        {
            Match tMatch;
            string tKeyword = Regex.Match(inSql, @"^\w+").Value.ToUpperInvariant();
            if ((tMatch = Regex.Match(inSql, @"^USE\s+\[?(\w+)\]?$", RegexOptions.IgnoreCase)).Success)
            {
                if (!Use(tMatch.Groups[1].Value))
                {
                    throw new StandInException(911, "Database '" + tMatch.Groups[1].Value + "' does not exist. Make sure that the name is entered correctly.");
                }
                // A USE gets only DONE here, whereas SQL Server also sends an ENVCHANGE token that
                // names the new database.
                m_Writer.Done(0, 0, 0);
            }
            else if ((tMatch = Regex.Match(inSql, @"^CREATE\s+DATABASE\s+\[?(\w+)\]?", RegexOptions.IgnoreCase)).Success)
            {
                if (!m_Server.CreateDatabase(tMatch.Groups[1].Value))
                {
                    throw new StandInException(1801, "Database '" + tMatch.Groups[1].Value + "' already exists. Choose a different database name.");
                }
                m_Writer.Done(0, 0, 0);
            }
            else if ((tMatch = Regex.Match(inSql, @"^CREATE\s+LOGIN\s+\[?(\w+)\]?\s+WITH\s+PASSWORD\s*=\s*'((?:[^']|'')*)'", RegexOptions.IgnoreCase)).Success)
            {
                if (!m_Server.AddLogin(tMatch.Groups[1].Value, tMatch.Groups[2].Value.Replace("''", "'")))
                {
                    throw new StandInException(15025, "The server principal '" + tMatch.Groups[1].Value + "' already exists.");
                }
                m_Writer.Done(0, 0, 0);
            }
            else if (Regex.IsMatch(inSql, @"^(CREATE\s+USER|ALTER\s+ROLE)\b", RegexOptions.IgnoreCase))
            {
                // CREATE USER and ALTER ROLE are accepted with no effect here, whereas SQL Server
                // creates the user or changes the role membership.
                m_Writer.Done(0, 0, 0);
            }
            else if (tKeyword == "SELECT")
            {
                Select(inSql);
            }
            else
            {
                using (SqliteCommand tCommand = new SqliteCommand(inSql, m_Connection, m_Transaction))
                {
                    int tCount = tCommand.ExecuteNonQuery();
                    int tCurCmd = tKeyword == "INSERT" ? 0xC3 : tKeyword == "UPDATE" ? 0xC5 : tKeyword == "DELETE" ? 0xC4 : 0;
                    m_Writer.Done(tCurCmd == 0 ? 0 : 0x10, tCurCmd, tCurCmd == 0 ? 0 : tCount);
                }
            }
        }

        private void Select(string inSql)
        {
            using (SqliteCommand tCommand = new SqliteCommand(inSql, m_Connection, m_Transaction))
            using (SqliteDataReader tReader = tCommand.ExecuteReader())
            {
                byte[] tTypes = new byte[tReader.FieldCount];
                m_Writer.Byte(0x81);
                m_Writer.UShort(tTypes.Length);
                for (int tIndex = 0; tIndex < tTypes.Length; tIndex++)
                {
                    string tDeclared = tReader.GetDataTypeName(tIndex).ToLowerInvariant();
                    // Every column is reported as int, varbinary(max) or nvarchar(max), picked by
                    // whether its SQLite declared type contains int, bin or blob, whereas SQL
                    // Server sends each column's own type.
                    tTypes[tIndex] = tDeclared.Contains("int") ? TdsWriter.TypeInt
                        : tDeclared.Contains("bin") || tDeclared.Contains("blob") ? TdsWriter.TypeVarBinary : TdsWriter.TypeNVarChar;
                    m_Writer.Int(0);
                    m_Writer.UShort(0x0001);
                    m_Writer.Byte(tTypes[tIndex]);
                    if (tTypes[tIndex] == TdsWriter.TypeInt)
                    {
                        m_Writer.Byte(4);
                    }
                    else
                    {
                        m_Writer.UShort(0xFFFF);
                    }
                    if (tTypes[tIndex] == TdsWriter.TypeNVarChar)
                    {
                        m_Writer.Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                    }
                    m_Writer.BVarChar(tReader.GetName(tIndex));
                }
                long tRows = 0;
                while (tReader.Read())
                {
                    m_Writer.Byte(0xD1);
                    for (int tIndex = 0; tIndex < tTypes.Length; tIndex++)
                    {
                        object tValue = tReader.IsDBNull(tIndex) ? null : tReader.GetValue(tIndex);
                        if (tTypes[tIndex] == TdsWriter.TypeInt)
                        {
                            m_Writer.Byte(tValue == null ? 0 : 4);
                            if (tValue != null)
                            {
                                m_Writer.Int(Convert.ToInt32(tValue));
                            }
                        }
                        else if (tValue == null || tValue is byte[])
                        {
                            m_Writer.Plp((byte[])tValue);
                        }
                        else
                        {
                            m_Writer.Plp(Encoding.Unicode.GetBytes(Convert.ToString(tValue, System.Globalization.CultureInfo.InvariantCulture)));
                        }
                    }
                    tRows++;
                }
                m_Writer.Done(0x10, 0xC1, tRows);
            }
        }
    }
}
