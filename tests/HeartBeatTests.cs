/*
 * Drives the OLAPHeartBeat plugin end to end through a HostAgent created in the host's app domain,
 * against the SQL Server and Analysis Services instances named in StandIns. Some tests compile
 * throwaway assemblies with CodeDom and run a host under mono to probe plugin loading, service
 * lookup and broker setup. Others connect extra AMO clients so that there are sessions, load and
 * locks to observe. The statistics timer is ticked by hand, one load at a time. Registry options,
 * the server's version and the time zone are shared state, so the tests that change them restore
 * them at the end or in finally.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    public class HeartBeatTests
    {
        [Fact]
        public void TheHostFindsThePluginAndItsServicesAndOpensThePlugin()
        {
            HostAgent agent = HostDomain.Create<HostAgent>();
            Assert.Equal(new[] { "Zalbemex.DbTools.Plugins.OLAPHeartBeat.PluginFactory" }, agent.FactoryTypes());
            // The middle "True" means two lookups of IDatabaseServices gave the same instance.
            Assert.Equal(new[] { "SqlToolsEnv.HostDatabaseServices", "True", "SqlToolsEnv.HostApplicationServices" }, agent.ServiceTypes());
            // Connected was raised, the native connection is Open, sa passes the sysadmin check,
            // and the caption names the server.
            Assert.Equal(new[] { "True", "Open", "True", "Monitoring - localhost" }, agent.Open("sa"));
            // a closed window no longer follows the plugin's connection
            Assert.False(agent.CloseAndReconnect());
            // The third value is the sysadmin check, which is False for the login bob.
            Assert.Equal("False", agent.Open("bob")[2]);
            agent.Close();
            // A plugin created and initialised without a connection shows "(Not connected)" in its
            // caption.
            Assert.Equal("Monitoring - (Not connected)", agent.CaptionWithoutConnection());
        }

        /// <summary>
        /// Compiles source into output, referencing System, Drawing, Configuration and WinForms
        /// plus the given assemblies. An .exe name gives an executable, and any compiler error
        /// fails the test with every error text.
        /// </summary>
        static void Compile(string output, string source, params string[] references)
        {
            System.CodeDom.Compiler.CompilerParameters parameters = new System.CodeDom.Compiler.CompilerParameters(
                new[] { "System.dll", "System.Drawing.dll", "System.Configuration.dll", "System.Windows.Forms.dll" }.Concat(references).ToArray(), output);
            parameters.GenerateExecutable = output.EndsWith(".exe");
            System.CodeDom.Compiler.CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<System.CodeDom.Compiler.CompilerError>().Select(e => e.ErrorText)));
        }

        [Fact]
        public void TheLoaderAndTheServicesSkipTypesTheyCannotCreate()
        {
            // A unique temporary folder holding copies of every assembly beside the tests, so the
            // compiled host loads the same framework and plugin.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "plugins" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            foreach (string dll in System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                System.IO.File.Copy(dll, System.IO.Path.Combine(folder, System.IO.Path.GetFileName(dll)));
            string[] framework = new[] { "EvvaVo.DbTools.Plugin.Framework.dll", "Zalbemex.DbTools.Common.dll", "Zalbemex.Licensing.dll", "Zalbemex.DbTools.Plugins.OLAPHeartBeat.dll" }
                .Select(n => System.IO.Path.Combine(folder, n)).ToArray();
            // a second copy of the plugin's factory, and a factory that needs a name
            Compile(System.IO.Path.Combine(folder, "Zalbemex.DbTools.Plugins.Copies.dll"), "public class Copy : Zalbemex.DbTools.Plugins.OLAPHeartBeat.PluginFactory { }"
                + " public class Named : Zalbemex.DbTools.Plugins.OLAPHeartBeat.PluginFactory { public Named(string name) { } }", framework);
            // a plugin whose base class lives in an assembly that is not in the folder
            string missing = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Missing" + Guid.NewGuid().ToString("N") + ".dll");
            // The Missing assembly is written outside the folder, so Broken's base type cannot be
            // resolved when the folder is scanned.
            Compile(missing, "public class PluginBase { }");
            Compile(System.IO.Path.Combine(folder, "Zalbemex.DbTools.Plugins.Broken.dll"), "public class Broken : PluginBase { }", missing);
            // a host whose service has an abstract base, a derived interface and a subclass
            Compile(System.IO.Path.Combine(folder, "Host.exe"), "public interface IClock { } public interface ITimer : IClock { } public abstract class ClockBase : IClock { }"
                + " public class Clock : ClockBase { } public class FastClock : Clock { } public static class Program { public static void Main() {"
                + " System.Console.WriteLine(EvvaVo.DbTools.Plugin.Framework.ApplicationServices.GetService(typeof(IClock)).GetType().Name);"
                + " System.Console.WriteLine(new EvvaVo.DbTools.Plugin.Framework.PluginLoader(\"Zalbemex.DbTools.Plugins.*.dll\").PluginFactories.Count); } }", framework);

            System.Diagnostics.Process host = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "Host.exe")
                { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Standard error follows standard output, so any exception text adds lines and breaks
            // the comparison below.
            string output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
            host.WaitForExit();
            // The folder and the Missing assembly are deleted before the assertion, so a failing
            // comparison still removes them.
            System.IO.Directory.Delete(folder, true);
            System.IO.File.Delete(missing);
            // The IClock lookup must give the concrete Clock, and exactly one factory must be
            // counted.
            Assert.Equal(new[] { "Clock", "1" }, output.Trim().Split('\n').Select(l => l.Trim()));
        }

        /// <summary>
        /// An AMO client on the Sales DW catalog whose Application Name lets its sessions be picked
        /// out by name.
        /// </summary>
        static Microsoft.AnalysisServices.Server OtherClient(string application = "OtherApp")
        {
            Microsoft.AnalysisServices.Server other = new Microsoft.AnalysisServices.Server();
            other.Connect("Data Source=" + StandIns.AnalysisServices + ";Application Name=" + application + ";Initial Catalog=Sales DW");
            return other;
        }

        [Fact]
        public void OnlineStatisticsMakePointsOfTheOtherSessionsAndTheChartsShowThem()
        {
            HostAgent agent = HostDomain.Create<HostAgent>();
            agent.Open("sa");
            Microsoft.AnalysisServices.Server other = OtherClient();
            // Grouped by SPID before any point exists, the CPU chart shows only a title saying
            // that 2 points are needed, recorded every 2 seconds.
            agent.Click("btnGroupBySPID");
            agent.Tick();
            Assert.Contains("title:No data yet. At least 2 data points are required (a point is recorded every 2 second(s))", agent.Charts()[0]);
            agent.Click("btnGroupByNone");
            agent.Tick();
            // Processing and a query give the other session reads, writes and memory to report by
            // the third tick.
            other.Execute("PROCESS Inventory 100");
            other.Execute("SELECT {} ON 0 FROM [Inventory]");
            agent.Tick();

            double[][] points = agent.Points();
            // Three ticks give three points, each holding CPU %, reads and writes in KB/s, memory,
            // hits and misses.
            Assert.Equal(3, points.Length);
            // rates need two earlier points: the first two read none
            Assert.Equal(new double[] { 0, 0 }, points.Take(2).Select(p => p[1] + p[2] + p[3]));
            Assert.InRange(points[2][0], 0, 100);
            Assert.True(points[2][1] > 0 && points[2][2] > 0 && points[2][3] >= 1024);
            Assert.True(points[2][4] + points[2][5] > 0);
            Assert.Contains("OtherApp", agent.Applications());
            // The plugin's own session is left out of the per-session rows.
            Assert.DoesNotContain("OLAPHeartBeat", agent.Applications());
            // A chart entry reads as series name and point count, so "…:3" means all three points
            // are plotted.
            Assert.Equal("Overall SSAS CPU Activity, %:3", agent.Charts()[0][0]);
            Assert.Equal(new[] { "Reads, KB/sec:3", "Writes, KB/sec:3" }, agent.Charts()[1].Take(2));

            agent.Click("btnGroupBySPID");
            agent.Tick();
            // Once enough points exist, the grouped CPU chart drops its no-data title and gets
            // series.
            Assert.DoesNotContain(agent.Charts()[0], t => t.StartsWith("title:No data"));
            Assert.NotEmpty(agent.Charts()[0].Where(t => !t.StartsWith("title:")));

            // a session that comes later first records its counters, then its rates
            string late = "Late" + Guid.NewGuid().ToString("N");
            Microsoft.AnalysisServices.Server lateClient = OtherClient(late);
            lateClient.Execute("PROCESS Inventory");
            agent.Tick();
            // After the first tick that sees the late session it is still absent from the rows; it
            // appears one tick later.
            Assert.DoesNotContain(late, agent.Applications());
            agent.Tick();
            Assert.Contains(late, agent.Applications());
            lateClient.Disconnect();

            // points older than the history go
            agent.SetHistory(1);
            System.Threading.Thread.Sleep(1500);
            agent.Tick();
            Assert.Single(agent.Points());
            // Restores a history of 120 seconds before the load tests.
            agent.SetHistory(120);
            // a load that ends while a modal dialog leaves the window disabled polls on;
            // Stop pressed while a load runs stops the polling
            Assert.True(agent.LoadEnds(false));
            Assert.False(agent.LoadEnds(true));
            other.Disconnect();
            agent.Close();
        }

        [Fact]
        public void GroupedChartsShowTheLocalTimeAsTheOthersDo()
        {
            HostAgent agent = HostDomain.Create<HostAgent>();
            // Tokyo time is set for this domain, and finally switches back to the machine's own
            // zone even when an assertion fails.
            agent.UseZone("Asia/Tokyo");
            try
            {
                agent.Open("sa");
                Microsoft.AnalysisServices.Server other = OtherClient();
                agent.Click("btnGroupBySPID");
                // rows of the sessions from the third point on
                agent.Tick();
                agent.Tick();
                agent.Tick();
                // The newest time on charts 0 and 2 must lie within 0.1 hours, or 6 minutes, of
                // local now.
                Assert.InRange(agent.HoursBehind(0), 0, 0.1);
                Assert.InRange(agent.HoursBehind(2), 0, 0.1);
                other.Disconnect();
                agent.Close();
            }
            finally
            {
                agent.UseZone(null);
            }
        }

        [Fact]
        public void AVersion9ServerGetsTheCpuChartOnly()
        {
            // The server runs as version 9 for this test. finally restarts it as 10.0.1600.22 and
            // saves the options back to 2 seconds with smiles on.
            StandIns.RestartAnalysisServices("9.0.1399.0");
            HostAgent agent = HostDomain.Create<HostAgent>();
            try
            {
                agent.SaveOptions("3", true);
                agent.Open("sa");
                // A refresh of 3 seconds becomes a timer interval of 3000 ms.
                Assert.Equal("3000", agent.Get("timerGetOnlineStatistics.Interval"));
                string[][] charts = agent.Charts();
                Assert.NotNull(charts[0]);
                // Only the CPU chart exists: the reads and writes chart is null and its toolbar
                // button is hidden.
                Assert.Null(charts[1]);
                Assert.False(agent.Visible("btnPhysicalRW"));
                Assert.True(agent.Visible("btnCPU"));
                agent.Tick();
                agent.Tick();
                // Two ticks still record two points.
                Assert.Equal(2, agent.Points().Length);
                agent.Close();
            }
            finally
            {
                agent.SaveOptions("2", true);
                StandIns.RestartAnalysisServices("10.0.1600.22");
            }
        }
    
        [Fact]
        public void SessionsViewLinksSessionsLockingTheSameObjectAndShowsTheirDecodedLocks()
        {
            HostAgent agent = HostDomain.Create<HostAgent>();
            agent.Open("sa");
            // A unique application name shared by both clients, so that their two sessions can be
            // told apart from any others.
            string application = "Locker" + Guid.NewGuid().ToString("N");
            Microsoft.AnalysisServices.Server writer = OtherClient(application), reader = OtherClient(application);
            // The processing starts first; after 300 ms the query starts, and 300 ms later one
            // tick samples them while both run.
            System.Threading.Thread processing = new System.Threading.Thread(() => writer.Execute("PROCESS Sales 3000"));
            processing.Start();
            System.Threading.Thread.Sleep(300);
            System.Threading.Thread querying = new System.Threading.Thread(() => reader.Execute("SELECT {} ON 0 FROM [Sales]"));
            querying.Start();
            System.Threading.Thread.Sleep(300);
            agent.Tick();

            // the sessions of the other application (other tests may have left theirs)
            int[] spids = agent.Spids().Where(s => agent.Tooltip(s).Contains("Connection/HOST_APPLICATION: " + application)).ToArray();
            Assert.Equal(2, spids.Length);
            // apart, so that the bubbles don't cover the line between them
            float[] first = agent.Center(spids[0]), second = agent.Center(spids[1]);
            // Drags the first bubble's centre to (40, 40) and the second to (400, 40), well apart.
            agent.Drag(spids[0], 40 - (int)first[0], 40 - (int)first[1]);
            agent.Drag(spids[1], 400 - (int)second[0], 40 - (int)second[1]);
            // More than 100 red pixels means a link is drawn between the two bubbles.
            Assert.True(agent.RedPixels() > 100);
            string[] types = spids.Select(s => agent.Tooltip(s).Single(i => i.StartsWith("Locks/DECODED LOCK TYPE"))).OrderBy(t => t).ToArray();
            // Sorted, the two sessions' decoded locks are one Read and one Write.
            Assert.Equal(new[] { "Locks/DECODED LOCK TYPE: Read", "Locks/DECODED LOCK TYPE: Write" }, types);
            Assert.Contains(agent.Tooltip(spids[0]), i => i.StartsWith("Session/SPID: "));

            int spid = spids[0];
            float[] before = agent.Center(spid);
            agent.Drag(spid, 30, 20);
            // Drag starts from the centre cut to whole pixels, so the new centre is the truncated
            // old centre plus (30, 20).
            Assert.Equal(new[] { (int)before[0] + 30f, (int)before[1] + 20f }, agent.Center(spid));
            processing.Join();
            querying.Join();
            writer.Disconnect();
            reader.Disconnect();
            agent.Close();
        }

        [Fact]
        public void ToolbarStopsRestartsSetsTheIntervalAndTogglesThePanels()
        {
            HostAgent agent = HostDomain.Create<HostAgent>();
            agent.Open("sa");
            agent.Tick();
            agent.Click("btnStop");
            // Stop turns off both the timer and the Stop button itself.
            Assert.Equal("False", agent.Get("timerGetOnlineStatistics.Enabled"));
            Assert.Equal("False", agent.Get("btnStop.Enabled"));
            agent.Click("btnHeartBeat");
            Assert.Equal("True", agent.Get("timerGetOnlineStatistics.Enabled"));
            // Starting again turns the timer on and clears the recorded points.
            Assert.Empty(agent.Points());
            agent.Click("secToolStripMenuItem2");
            // The menu item sets a 10 second interval, shown as "10 sec" on the menu.
            Assert.Equal("10000", agent.Get("timerGetOnlineStatistics.Interval"));
            Assert.Equal("10 sec", agent.Get("menuItems.Text"));

            foreach (string chart in new[] { "btnPhysicalRW", "btnMemoryUsage", "btnCacheHits" })
                agent.Click(chart);
            // Turning any chart off unchecks All.
            Assert.False(agent.Checked("btnAll"));
            agent.Click("btnCPU");
            // with every chart off the chart panel closes and Sessions stays on
            Assert.Equal("True", agent.Get("splitContainer1.Panel1Collapsed"));
            agent.Click("btnProcesses");
            Assert.True(agent.Checked("btnProcesses"));
            agent.Click("btnAll");
            // All checks every chart and Processes, and opens the chart panel again.
            Assert.True(new[] { "btnCPU", "btnPhysicalRW", "btnMemoryUsage", "btnCacheHits", "btnProcesses" }.All(agent.Checked));
            Assert.Equal("False", agent.Get("splitContainer1.Panel1Collapsed"));

            // Maximizing the CPU chart collapses the sessions panel and leaves only CPU checked
            // and visible.
            agent.Caption(0, 0);
            Assert.Equal("True", agent.Get("splitContainer1.Panel2Collapsed"));
            Assert.True(agent.Checked("btnCPU"));
            Assert.False(agent.Checked("btnPhysicalRW"));
            Assert.Equal("False", agent.Get("_readsWritesChart.Visible"));
            // Image index 1 on the same chart restores every chart and checks All again.
            agent.Caption(0, 1);
            Assert.True(agent.Checked("btnAll"));
            Assert.Equal("True", agent.Get("_readsWritesChart.Visible"));
            // Closing chart 2 unchecks Memory Usage and hides its chart.
            agent.Caption(2, 2);
            Assert.False(agent.Checked("btnMemoryUsage"));
            Assert.Equal("False", agent.Get("_memoryUsageChart.Visible"));
            // Maximizing the sessions view collapses the chart panel; restoring it and then
            // closing it collapses the sessions panel.
            agent.Caption(-1, 0);
            Assert.Equal("True", agent.Get("splitContainer1.Panel1Collapsed"));
            agent.Caption(-1, 1);
            agent.Caption(-1, 2);
            Assert.Equal("True", agent.Get("splitContainer1.Panel2Collapsed"));
            agent.Close();
        }
    
        [Fact]
        public void OptionsAreSavedUnderTheRegistryPathAndReadBack()
        {
            HostAgent agent = HostDomain.Create<HostAgent>();
            // The saved options are read back from a new settings object, and the interval is also
            // written to the registry under OLAPHeartBeat.
            Assert.Equal(new[] { "7", "False" }, agent.SaveOptions("7", false));
            Assert.Equal("7", Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Zalbemex\SqlTools\1.0\OLAPHeartBeat").GetValue("RefreshOnlineGraphics"));
            // the refresh interval is 1 second at least
            Assert.NotEqual("0", agent.SaveOptions("0", false)[0]);
            // Restores an interval of 2 seconds with smiles on for the other tests.
            agent.SaveOptions("2", true);
        }

        [Fact]
        public void LockTypesDecodeEachSetBit()
        {
            // 0 has no bit set and gives None.
            Assert.Equal("None", Zalbemex.DbTools.Plugins.OLAPHeartBeat.LockTypeDecoder.GetLockTypeAsString(0));
            // 6 is 2 + 4, so two bits give two names, joined by ", ".
            Assert.Equal("Read, Write", Zalbemex.DbTools.Plugins.OLAPHeartBeat.LockTypeDecoder.GetLockTypeAsString(6));
            // 129 is 1 + 128, so it also gives two names.
            Assert.Equal("Session Lock, Invalid", Zalbemex.DbTools.Plugins.OLAPHeartBeat.LockTypeDecoder.GetLockTypeAsString(129));
        }

        [Fact]
        public void TheHostEnablesServiceBrokerWhereItIsOffAndStopsAtAnUnknownDatabase()
        {
            string server = StandIns.SqlServer;
            server = StandIns.AnalysisServices;
            Zalbemex.DbTools.Common.RecentConnection sa = new Zalbemex.DbTools.Common.RecentConnection { ServerName = StandIns.SqlServer, UserName = "sa" };
            // Unique database names; the one named Later is listed after the unknown database.
            string name = "Broker" + Guid.NewGuid().ToString("N"), later = name + "Later";
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(EvvaVo.DbTools.Plugin.SqlClientTools.Server.GetConnectionString(sa)))
            {
                connection.Open();
                new System.Data.SqlClient.SqlCommand("CREATE DATABASE [" + name + "]", connection).ExecuteNonQuery();
                new System.Data.SqlClient.SqlCommand("CREATE DATABASE [" + later + "]", connection).ExecuteNonQuery();
            }
            // Runs the host against localhost with the first database, a database that does not
            // exist, and the Later one, in that order.
            System.Diagnostics.Process host = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono",
                "\"" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlToolsEnv.exe") + "\" localhost " + name + " NoSuchDatabase " + later)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            // Each database is reported before and after. The broker is enabled on the first
            // database, the unknown one stops the run, so Later stays disabled.
            Assert.Equal(new[] { name + " before: broker disabled", "NoSuchDatabase before: no such database", later + " before: broker disabled",
                name + " after: broker enabled", "NoSuchDatabase after: no such database", later + " after: broker disabled" }, output.Trim().Split('\n').Select(l => l.Trim()));
            // Stopping at the unknown database gives a non-zero exit code.
            Assert.NotEqual(0, host.ExitCode);
        }
    }
}
