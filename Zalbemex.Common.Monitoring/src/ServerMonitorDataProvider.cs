/*
 * Keeps per-server monitoring settings in a static storage manager under a SQLMonitor key below
 * the common registry path. A lookup loads the stored items, matches by server name ignoring case,
 * and appends a new entry when none matches. Save writes the item collection back to that path.
 */
using Microsoft.Win32;
using Zalbemex.DbTools.Common;

namespace Zalbemex.Common.Monitoring
{
    class ServerMonitorDataProvider
    {
        static ServerMonitorDataProvider()
        {
            _storageManager = new RegistryStorageManager();
            _regPath = Const.CommonRegPath + "\\" + "SQLMonitor";
            _storageManager.RecentItemType = typeof(ServerMonitorData);
        }

        private static RegistryStorageManager _storageManager;

        public static string _regPath;

        public static ServerMonitorData GetServerMonitorData(string serverName)
        {
            _storageManager.Load(_regPath); 
            for (int i = 0; i < _storageManager.Items.Count; i++)
            {
                ServerMonitorData item = _storageManager.Items[i] as ServerMonitorData;
                // Items that are not ServerMonitorData are skipped, and the case-insensitive
                // compare lets "SRV1" match "srv1".
                if (item != null && string.Compare(item.ServerName, serverName, true) == 0)
                {
                    return item;
                }
            }
            ServerMonitorData newServer = new ServerMonitorData();
            newServer.ServerName = serverName;
            _storageManager.Items.Add(newServer);
            return newServer;
        }

        public static void Save()
        {
            _storageManager.Save(_regPath);
        }

    }
}
