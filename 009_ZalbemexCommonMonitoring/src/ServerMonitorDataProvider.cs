using Microsoft.Win32;
using Zalbemex.DbTools.Common;

namespace Zalbemex.Common.Monitoring
{
    class ServerMonitorDataProvider
    {
        static ServerMonitorDataProvider()
        {
            _man = new RegistryStorageManager();
            _regPath = Const.CommonRegPath + "\\" + "SQLMonitor";
            _man.RecentItemType = typeof(ServerMonitorData);
        }

        private static RegistryStorageManager _man;

        public static string _regPath;

        public static ServerMonitorData GetServerMonitorData(string serverName)
        {
            // Reloads from the registry on every lookup, before searching.
            _man.Load(_regPath); 
            for (int i = 0; i < _man.Items.Count; i++)
            {
                ServerMonitorData item = _man.Items[i] as ServerMonitorData;
                // Names match regardless of case; items of any other type are skipped.
                if (item != null && string.Compare(item.ServerName, serverName, true) == 0)
                {
                    return item;
                }
            }
            ServerMonitorData smd = new ServerMonitorData();
            smd.ServerName = serverName;
            // A created entry is written to the registry when Save is called.
            _man.Items.Add(smd);
            return smd;
        }

        public static void Save()
        {
            _man.Save(_regPath);
        }

    }
}
