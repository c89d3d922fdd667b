/*
 * Opens the store database with server, port, database name, timeouts, pool size and credentials
 * taken from INIStoreCentral; the second constructor overrides only the server and port.
 */
using lorrevia.com.Bridge.DB;
namespace lorrevia.com.Bridge.Common
{
    public class StoreDBConnect : DBConnectionSQL
    {
        public StoreDBConnect(string inAPPName) :
            base(inAPPName, INIStoreCentral.StoreDBFQDN, INIStoreCentral.StoreDBPort.ToString(), INIStoreCentral.StoreDBName, INIStoreCentral.ConnectionTimeoutSeconds,INIStoreCentral.MaxPoolSize, INIStoreCentral.StoreDBUser,INIStoreCentral.StoreDBPassword)
        {
            // Both constructors apply the configured command timeout after the base constructor
            // has run.
            CommandTimeout = INIStoreCentral.CommandTimeoutSeconds;
        }

        public StoreDBConnect(string inAPPName, string inDBFQDN, int inDBPort) :
            base(inAPPName, inDBFQDN, inDBPort.ToString(), INIStoreCentral.StoreDBName, INIStoreCentral.ConnectionTimeoutSeconds, INIStoreCentral.MaxPoolSize, INIStoreCentral.StoreDBUser, INIStoreCentral.StoreDBPassword)
        {
            CommandTimeout = INIStoreCentral.CommandTimeoutSeconds;
        }
    }
}
