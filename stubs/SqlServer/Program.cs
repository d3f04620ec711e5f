// Stand-in for SQL Server: listens on 127.0.0.1 (port from the command line, default 1433) and
// serves TDS to SqlClient. Usage: SqlServer.exe [port] [database ...]
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            // Databases live only in memory and start afresh on each run, unlike SQL Server, which
            // keeps them on disk.
            foreach (string name in new[] { "master", "tempdb", "msdb" })
                Catalog.Create(name);
            for (int i = 1; i < args.Length; i++)
                if (Catalog.Find(args[i]) == null)
                    Catalog.Create(args[i]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            int spid = 50;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                TdsSession session = new TdsSession(client, Interlocked.Increment(ref spid));
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
