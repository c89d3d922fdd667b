// SQL Server stand-in (not SQL Server): the console program.
// dotnet run --project stubs -- --port 1433 --data standin-data --admin-user sa --admin-password 'Bridge#Admin1'
using System;
using System.Collections.Generic;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static int Main(string[] inArgs)
        {
            Dictionary<string, string> tOptions = new Dictionary<string, string>();
            for (int tIndex = 0; tIndex + 1 < inArgs.Length; tIndex += 2)
            {
                tOptions[inArgs[tIndex]] = inArgs[tIndex + 1];
            }
            foreach (string tName in new[] { "--port", "--data", "--admin-user", "--admin-password" })
            {
                if (!tOptions.ContainsKey(tName))
                {
                    Console.Error.WriteLine("usage: SqlServerStandIn --port <port> --data <folder> --admin-user <user> --admin-password <password>");
                    return 2;
                }
            }
            using (TdsServer tServer = new TdsServer(int.Parse(tOptions["--port"]), tOptions["--data"], tOptions["--admin-user"], tOptions["--admin-password"]))
            {
                ManualResetEventSlim tStop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; tStop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => tStop.Set();
                Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + tServer.Port);
                tStop.Wait();
            }
            return 0;
        }
    }
}
