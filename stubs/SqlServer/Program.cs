// Stand-in for Microsoft SQL Server, for this project's tests and example only: it is not SQL Server.
// It listens on 127.0.0.1, speaks TDS 7.4 as far as System.Data.SqlClient uses it for the DAL's calls,
// and hands every statement to one SQLite database file, one statement at a time under a lock.
// Usage: mono SqlServer.exe PORT DATABASE_FILE   (PORT 0 takes a free port; the port is printed)
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: SqlServer.exe PORT DATABASE_FILE");
                return 2;
            }
            int port = Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Starts listening in the background and returns the port; each connection gets its own thread.
        /// </summary>
        public static int Start(int port, string databaseFile)
        {
            Database db = new Database(databaseFile);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TdsSession session = new TdsSession(db, listener.AcceptTcpClient());
                    new Thread(session.Run) { IsBackground = true }.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }
    }
}
