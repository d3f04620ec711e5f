using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server and Analysis Services stand-ins from out/stubs once, at their default
    /// ports, and ends them when the test run ends.
    /// </summary>
    static class StandIns
    {
        static readonly Lazy<string> _sqlServer = new Lazy<string>(() => Start("SqlServer.exe", 1433, ""));
        static readonly Lazy<string> _analysisServices = new Lazy<string>(() => Start("AnalysisServicesServer.exe", 2383, "10.0.1600.22"));
        static Process _analysisServicesProcess;

        /// <summary>The SQL Server stand-in, at its default port.</summary>
        public static string SqlServer
        {
            get { return _sqlServer.Value; }
        }

        /// <summary>The Analysis Services stand-in, at its default port; the same "localhost" reaches
        /// both, as the plugin host's connection does.</summary>
        public static string AnalysisServices
        {
            get { return _analysisServices.Value; }
        }

        /// <summary>
        /// Starts the Analysis Services stand-in again with another version.
        /// </summary>
        public static void RestartAnalysisServices(string version)
        {
            if (_analysisServicesProcess != null && !_analysisServicesProcess.HasExited)
            {
                _analysisServicesProcess.Kill();
                _analysisServicesProcess.WaitForExit();
            }
            Start("AnalysisServicesServer.exe", 2383, version);
        }

        static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("localhost", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        static string Start(string program, int port, string arguments)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", program);
            // its output is not read, so that it holds no pipe of the test run open
            Process process = Process.Start(new ProcessStartInfo("mono", "\"" + path + "\" " + port + " " + arguments)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            EventHandler end = delegate { try { process.Kill(); } catch (InvalidOperationException) { } };
            AppDomain.CurrentDomain.ProcessExit += end;
            AppDomain.CurrentDomain.DomainUnload += end;
            if (program.StartsWith("Analysis"))
                _analysisServicesProcess = process;
            for (int i = 0; i < 100 && !Listening(port); i++)
                Thread.Sleep(100);
            if (!Listening(port))
                throw new TimeoutException(program + " did not start.");
            return "localhost";
        }
    }
}
