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
        static readonly string Out = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));

        [Fact]
        public void ASecondStartSaysItIsAlreadyRunningAndEnds()
        {
            TrayAgent first = TrayAgent.Running;
            TrayAgent second = TrayAgent.InNewDomain();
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
            Assert.Equal(new[] { "Error |  | Could not check optimization requests. Error: Run SQL Accelerator before using EvvaVo Monitor",
                "Error | Error | Run SQL Accelerator before using EvvaVo Monitor", "2 server(s) to monitor; SMTP is not set" }, rows);
            Assert.Equal(new[] { "srv01", "srv02" }, RegisteredMonitors.Servers.Select(s => s.ServerName));
        }

        [Fact]
        public void GroupsDropRepeatedMessagesAndTheProviderFindsServersByName()
        {
            NotificationGroup group = RegisteredMonitors.GetServerNotifications("NewServer" + Guid.NewGuid().ToString("N"));
            Assert.Same(group, RegisteredMonitors.GetServerNotifications(group.GroupName.ToUpperInvariant()));
            group.AddItem(new NotificationItem { Message = "Deadlock found" });
            group.AddItem(new NotificationItem { Message = "DEADLOCK FOUND", MessageType = MessageType.Error });
            Assert.Single(group.Messages);

            foreach (Type provider in new[] { typeof(ServerMonitorData).Assembly.GetType("Zalbemex.Common.Monitoring.ServerMonitorDataProvider"),
                typeof(Zalbemex.Common.Monitoring.MonitorStatus).Assembly.GetType("Zalbemex.Common.Monitoring.ServerMonitorDataProvider") })
            {
                MethodInfo get = provider.GetMethod("GetServerMonitorData");
                string name = "Server" + Guid.NewGuid().ToString("N");
                ServerMonitorData data = (ServerMonitorData)get.Invoke(null, new object[] { name });
                data.LastDeadlockId = 42;
                provider.GetMethod("Save").Invoke(null, null);
                ServerMonitorData again = (ServerMonitorData)get.Invoke(null, new object[] { name.ToUpperInvariant() });
                Assert.Equal(42, again.LastDeadlockId);
                Assert.Equal(name, again.ServerName);
            }
        }
    }
}
