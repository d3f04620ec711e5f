/*
 * Integration tests for the tray monitor, most of them driving one shared running copy through
 * TrayAgent. They check that a second start is refused, and that a refresh reloads servers from
 * the registry. Other tests cover notification groups dropping repeated messages, the launchers'
 * messages and exit-code reporting, mailing through a local SMTP debugging server, and exceptions
 * on the window. The tests share the running program, its registry settings and its message list,
 * so they compare against message counts taken before acting rather than absolute counts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using Zalbemex.Common.Monitoring;
using Zalbemex.DbTools.Common;
using Zalbemex.TrayMonitor.Monitoring;

namespace Tests
{
    public class TrayMonitorTests
    {
        /// <summary>
        /// Parent of the test binaries' folder; the companion folder created further down is placed
        /// here so the launcher finds it.
        /// </summary>
        static readonly string Out = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));

        [Fact]
        public void ASecondStartSaysItIsAlreadyRunningAndEnds()
        {
            TrayAgent first = TrayAgent.Running;
            TrayAgent second = TrayAgent.InNewDomain();
            // The second copy's Main shows its message box and returns without a window, so Start
            // sees the thread end and gives false.
            Assert.False(second.Start());
            Assert.Equal("EvvaVo Monitor: EvvaVo Monitor is already running", second.Messages().Single());
            Assert.True(first.IsRunning);
        }

        [Fact]
        public void TheRequestsMonitorReloadsTheServersThenMeetsTheLicenceCheck()
        {
            RegistryStorageManager storage = new RegistryStorageManager();
            storage.Items.Add(new RecentConnection { ServerName = "srv01" });
            storage.Items.Add(new RecentConnection { ServerName = "srv02" });
            storage.Save(@"Software\EvvaVo\EvvaVoUI\1.0\RecentServers");
            string[] rows = TrayAgent.Running.RefreshAndRead();
            // Only the text before the first ';' of each row is compared; the last row is the
            // status line, which counts both saved servers.
            Assert.Equal(new[] { "Error |  | Could not check optimization requests. Error: Run SQL Accelerator before using EvvaVo Monitor",
                "Error | Error | Run SQL Accelerator before using EvvaVo Monitor", "2 server(s) to monitor" }, rows.Select(r => r.Split(';')[0]));
            Assert.Equal(new[] { "srv01", "srv02" }, TrayAgent.Running.Servers());
        }

        [Fact]
        public void GroupsDropRepeatedMessagesAndTheProviderFindsServersByName()
        {
            NotificationGroup group = RegisteredMonitors.GetServerNotifications("NewServer" + Guid.NewGuid().ToString("N"));
            // Looking the group up by its upper-cased name gives the same instance, so names match
            // without regard to case.
            Assert.Same(group, RegisteredMonitors.GetServerNotifications(group.GroupName.ToUpperInvariant()));
            group.AddItem(new NotificationItem { Message = "Deadlock found" });
            group.AddItem(new NotificationItem { Message = "DEADLOCK FOUND", MessageType = MessageType.Error });
            // The second message differs from the first only in case and type, yet the group keeps
            // just one.
            Assert.Single(group.Messages);

            // The provider type is taken from two assemblies, those of ServerMonitorData and
            // MonitorStatus, and each one gets the same round trip.
            foreach (Type provider in new[] { typeof(ServerMonitorData).Assembly.GetType("Zalbemex.Common.Monitoring.ServerMonitorDataProvider"),
                typeof(Zalbemex.Common.Monitoring.MonitorStatus).Assembly.GetType("Zalbemex.Common.Monitoring.ServerMonitorDataProvider") })
            {
                MethodInfo get = provider.GetMethod("GetServerMonitorData");
                string name = "Server" + Guid.NewGuid().ToString("N");
                ServerMonitorData data = (ServerMonitorData)get.Invoke(null, new object[] { name });
                data.LastDeadlockId = 42;
                provider.GetMethod("Save").Invoke(null, null);
                // After Save, the upper-cased name still finds the stored data, and ServerName
                // keeps the casing it was first given.
                ServerMonitorData again = (ServerMonitorData)get.Invoke(null, new object[] { name.ToUpperInvariant() });
                Assert.Equal(42, again.LastDeadlockId);
                Assert.Equal(name, again.ServerName);
            }
        }
    
        [Fact]
        public void LaunchersSayWhatIsMissingStartTheHostAndReportTheReportsExitCode()
        {
            TrayAgent tray = TrayAgent.Running;
            // Each of these launchers looks for a companion folder that does not exist during the
            // test, so each is expected to show an error box.
            string[] missing = { "StartEvvaVo", "StartDeadlockDetector", "SendReport" };
            int shown = tray.Messages().Length;
            foreach (string launcher in missing)
                tray.Launch(launcher);
            // Comparing against the count taken before launching, and using Superset, keeps
            // messages from other tests on the shared program from breaking the check.
            Assert.True(Wait(() => tray.Messages().Length >= shown + 3));
            Assert.Superset(new System.Collections.Generic.HashSet<string> {
                @"EvvaVo Monitor: Could not start SQL Accelerator: SQL Accelerator folder (..\EvvaVo Accelerator) not found.",
                @"EvvaVo Monitor: Could not start SQL Deadlock Detector: SQL Deadlock Detector folder (..\DeadlockDetector) not found.",
                @"EvvaVo Monitor: Could not start SQL Accelerator: SQL Accelerator folder (..\EvvaVo) not found." }, new System.Collections.Generic.HashSet<string>(tray.Messages()));

            tray.Launch("StartHeartBeat");
            Assert.True(Wait(() => HostProcesses().Length > 0));
            // The host processes started by the launcher are children of this test process, so
            // they are killed here and none outlive the test.
            foreach (int pid in HostProcesses())
                Process.GetProcessById(pid).Kill();

            string companion = Path.Combine(Out, "EvvaVo Accelerator");
            Directory.CreateDirectory(companion);
            try
            {
                // A shell script under the companion's executable name exits with 3 when its first
                // argument is genReport and with 0 otherwise; chmod makes it runnable, and the
                // launcher reports that 3 as its error code.
                File.WriteAllText(Path.Combine(companion, "EvvaVoUI.exe"), "#!/bin/sh\n[ \"$1\" = genReport ] && exit 3\nexit 0\n");
                Process.Start("chmod", "+x \"" + Path.Combine(companion, "EvvaVoUI.exe") + "\"").WaitForExit();
                int before = tray.Messages().Length;
                tray.Launch("SendReport");
                Assert.True(Wait(() => tray.Messages().Length > before));
                Assert.Equal("EvvaVo Monitor: Error generating or sending report. Error code: 3", tray.Messages().Last());
            }
            finally
            {
                // Removing the folder restores the missing-companion state that the first part of
                // this test, and later runs, depend on.
                Directory.Delete(companion, true);
            }
        }

        /// <summary>
        /// The hosts that this test process started: its children running SqlToolsEnv.exe.
        /// </summary>
        static int[] HostProcesses()
        {
            string self = Process.GetCurrentProcess().Id.ToString();
            return Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(n => n.All(char.IsDigit))
                .Where(n =>
                {
                    try
                    {
                        string stat = File.ReadAllText("/proc/" + n + "/stat");
                        // In /proc/<pid>/stat, the name sits in parentheses and may hold spaces,
                        // so the split starts two characters past the last ')'. For "812 (mono x)
                        // S 400 ..." that gives "S 400 ...", and element 1, "400", is the parent
                        // pid.
                        return stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == self && File.ReadAllText("/proc/" + n + "/cmdline").Contains("SqlToolsEnv.exe");
                    }
                    catch (IOException) { return false; }
                    catch (UnauthorizedAccessException) { return false; }
                })
                .Select(int.Parse).ToArray();
        }

        static bool Wait(Func<bool> condition)
        {
            // Up to 100 polls at 100 ms, about ten seconds; the final call still counts a
            // condition met on the last sleep.
            for (int i = 0; i < 100 && !condition(); i++)
                System.Threading.Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void NewNotificationsAreMailedWhenSmtpIsSet()
        {
            TrayAgent tray = TrayAgent.Running;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Zalbemex\SqlTools\1.0\Smtp"))
                key.DeleteValue("Host", false);
            tray.Notify("srv09", "Unsent " + Guid.NewGuid());
            Assert.Contains("SMTP is not set", tray.Status());

            // The aiosmtpd Debugging handler prints every received message to standard output,
            // which is read once the server is killed.
            Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l localhost:25 -c aiosmtpd.handlers.Debugging")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            try
            {
                // The pause gives the server time to bind to port 25 before any mail is sent.
                System.Threading.Thread.Sleep(1500);
                Type encryption = typeof(ServerMonitorData).Assembly.GetType("Zalbemex.Common.EncryptionServices");
                // a text whose cipher holds byte pairs that are no UTF-16 text
                object cipher = encryption.GetMethod("EncryptText", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "changeme" });
                Assert.Equal("changeme", encryption.GetMethod("DecryptText", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { cipher }));
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Zalbemex\SqlTools\1.0\Smtp"))
                {
                    key.SetValue("Host", "localhost");
                    key.SetValue("UserName", "monitor@localhost");
                    key.SetValue("Password", encryption.GetMethod("EncryptTextToBase64", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "secret" }));
                    // The recipients end with a ';', and the assertion below expects the To header
                    // to list just the two addresses.
                    key.SetValue("Recipients", "dba@localhost;ops@localhost;");
                }
                string message = "Deadlock found " + Guid.NewGuid();
                // Notify reloads the SMTP settings before adding the notification, so the values
                // just written take effect for this message.
                tray.Notify("srv09", message);
                Assert.Contains("notifications are mailed to dba@localhost;ops@localhost;", tray.Status());
                // The pause lets the mail reach the server before the finally block kills it.
                System.Threading.Thread.Sleep(2000);
            }
            finally
            {
                smtp.Kill();
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Zalbemex\SqlTools\1.0\Smtp"))
                    key.DeleteValue("Host", false);
            }
            // Standard output is read only after the kill, so ReadToEnd returns everything the
            // server printed.
            string mail = smtp.StandardOutput.ReadToEnd();
            Assert.Contains("To: dba@localhost, ops@localhost", mail);
            Assert.Contains("Subject: EvvaVo Monitor: ", mail);
            Assert.Contains("<b>srv09</b>: Deadlock found", mail);
            // The notification added while SMTP was unset must not be carried into the later mail.
            Assert.DoesNotContain("Unsent", mail);
        }

        [Fact]
        public void AnExceptionOnTheWindowShowsAsAWarningAndTheProgramGoesOn()
        {
            TrayAgent tray = TrayAgent.Running;
            int before = tray.Messages().Length;
            // The exception is thrown from a Paint handler, which removes itself first so it fires
            // only once.
            tray.ThrowOnWindow();
            Assert.True(Wait(() => tray.Messages().Length > before));
            Assert.Equal("EvvaVo Monitor: Something broke", tray.Messages().Last());
            // The program shows the exception text in a message box and its main thread keeps
            // running.
            Assert.True(tray.IsRunning);
        }
    }
}
