using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server and Analysis Services stand-ins from out/stubs once, on free ports,
    /// and ends them when the test run ends.
    /// </summary>
    static class StandIns
    {
        static readonly Lazy<string> _sqlServer = new Lazy<string>(() => "localhost," + Start("SqlServer.exe", ""));
        static readonly Lazy<string> _analysisServices = new Lazy<string>(() => "localhost:" + Start("AnalysisServicesServer.exe", "10.0.1600.22"));

        /// <summary>"localhost,port" of the SQL Server stand-in.</summary>
        public static string SqlServer
        {
            get { return _sqlServer.Value; }
        }

        /// <summary>"localhost:port" of the Analysis Services stand-in.</summary>
        public static string AnalysisServices
        {
            get { return _analysisServices.Value; }
        }

        static int Start(string program, string arguments)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", program);
            // its output is not read, so that it holds no pipe of the test run open
            Process process = Process.Start(new ProcessStartInfo("mono", "\"" + path + "\" " + port + " " + arguments)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            EventHandler end = delegate { try { process.Kill(); } catch (InvalidOperationException) { } };
            AppDomain.CurrentDomain.ProcessExit += end;
            AppDomain.CurrentDomain.DomainUnload += end;
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return port;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException(program + " did not start.");
        }
    }
}
