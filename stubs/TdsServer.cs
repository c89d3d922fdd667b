// SQL Server stand-in (not SQL Server). A small working replacement for Microsoft SQL Server, which
// cannot be had on these machines: it speaks enough of TDS 7.4 for System.Data.SqlClient 4.9.1 and
// hands the SQL on to SQLite (Microsoft.Data.Sqlite), which does the real work.
// - Listens on 127.0.0.1 only, a thread per client.
// - Logins: the administrator from the command line, and those CREATE LOGIN adds (kept, hashed, in
//   logins.txt in the data folder). CREATE USER and ALTER ROLE are accepted without effect:
//   permissions are not modelled, every login may use every database.
// - Databases: one SQLite file each (<name>.db) in the data folder; master is the server's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        private readonly TcpListener m_Listener;
        private readonly Thread m_AcceptThread;
        private readonly List<TcpClient> m_Clients = new List<TcpClient>();
        private readonly string m_DataFolder;
        private readonly string m_AdminUser;
        private readonly string m_AdminPassword;
        private int m_NextSpid = 51;

        /// <summary>Starts listening on 127.0.0.1:inPort (0 takes a free port).</summary>
        public TdsServer(int inPort, string inDataFolder, string inAdminUser, string inAdminPassword)
        {
            m_DataFolder = Path.GetFullPath(inDataFolder);
            m_AdminUser = inAdminUser;
            m_AdminPassword = inAdminPassword;
            Directory.CreateDirectory(m_DataFolder);
            m_Listener = new TcpListener(IPAddress.Loopback, inPort);
            m_Listener.Start();
            m_AcceptThread = new Thread(Accept) { IsBackground = true, Name = "TdsServer" };
            m_AcceptThread.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient tClient = m_Listener.AcceptTcpClient();
                    lock (m_Clients)
                    {
                        m_Clients.Add(tClient);
                    }
                    TdsSession tSession = new TdsSession(this, tClient, Interlocked.Increment(ref m_NextSpid));
                    new Thread(tSession.Run) { IsBackground = true, Name = "TdsSession" }.Start();
                }
            }
            catch (SocketException)
            {
                //the listener was stopped
            }
            catch (ObjectDisposedException)
            {
            }
        }

        internal void Closed(TcpClient inClient)
        {
            lock (m_Clients)
            {
                m_Clients.Remove(inClient);
            }
        }

        /// <summary>True when the user exists and the password is its own.</summary>
        internal bool CheckLogin(string inUser, string inPassword)
        {
            if (inUser == m_AdminUser)
            {
                return inPassword == m_AdminPassword;
            }
            string tHash;
            return ReadLogins().TryGetValue(inUser, out tHash) && tHash == Hash(inUser, inPassword);
        }

        /// <summary>CREATE LOGIN: false when the login is already there.</summary>
        internal bool AddLogin(string inUser, string inPassword)
        {
            lock (m_Clients)
            {
                if (inUser == m_AdminUser || ReadLogins().ContainsKey(inUser))
                {
                    return false;
                }
                File.AppendAllText(LoginsPath, inUser + "\t" + Hash(inUser, inPassword) + "\n");
                return true;
            }
        }

        /// <summary>The SQLite file of a database, or null when there is no such database.</summary>
        internal string DatabasePath(string inName)
        {
            string tPath = Path.Combine(m_DataFolder, inName + ".db");
            if (inName.Equals("master", StringComparison.OrdinalIgnoreCase) || File.Exists(tPath))
            {
                return tPath;
            }
            return null;
        }

        /// <summary>CREATE DATABASE: false when the database is already there.</summary>
        internal bool CreateDatabase(string inName)
        {
            lock (m_Clients)
            {
                if (DatabasePath(inName) != null)
                {
                    return false;
                }
                using (Microsoft.Data.Sqlite.SqliteConnection tConnection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(m_DataFolder, inName + ".db")))
                {
                    tConnection.Open();
                    using (Microsoft.Data.Sqlite.SqliteCommand tCommand = tConnection.CreateCommand())
                    {
                        tCommand.CommandText = "PRAGMA journal_mode=WAL";
                        tCommand.ExecuteNonQuery();
                    }
                }
                return true;
            }
        }

        private string LoginsPath
        {
            get { return Path.Combine(m_DataFolder, "logins.txt"); }
        }

        private Dictionary<string, string> ReadLogins()
        {
            Dictionary<string, string> tLogins = new Dictionary<string, string>();
            if (File.Exists(LoginsPath))
            {
                foreach (string tLine in File.ReadAllLines(LoginsPath))
                {
                    string[] tFields = tLine.Split('\t');
                    if (tFields.Length == 2)
                    {
                        tLogins[tFields[0]] = tFields[1];
                    }
                }
            }
            return tLogins;
        }

        private static string Hash(string inUser, string inPassword)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(inUser + "\n" + inPassword)));
        }

        /// <summary>Stops listening and closes every client.</summary>
        public void Dispose()
        {
            m_Listener.Stop();
            lock (m_Clients)
            {
                foreach (TcpClient tClient in m_Clients)
                {
                    tClient.Close();
                }
                m_Clients.Clear();
            }
            m_AcceptThread.Join();
        }
    }
}
