/*
 * Keeps per-server monitoring checkpoints (the last deadlock id and the times of the last
 * deadlock, lock and request checks) in the registry. ServerMonitorData is a keyed value
 * collection with typed properties over string keys; each getter converts the stored object with
 * the invariant culture and falls back to a default when the value is absent or does not convert.
 * ServerMonitorDataProvider holds one static storage manager: callers fetch a server's record with
 * GetServerMonitorData, change its properties, then call Save to write the held records under the
 * Monitor path.
 */
using System;
using Zalbemex.DbTools.Common;
using Microsoft.Win32;
using System.Globalization;

namespace Zalbemex.Common.Monitoring
{
    public class ServerMonitorData : HashbasedValueCollection
    {       
        public int LastDeadlockId
        {
            get
            {
                // Zero comes back when the value is missing or unconvertible: Convert.ToInt32 maps
                // null to 0, and the empty catch swallows a failed conversion.
                int result = 0;
                Object o = this["LastDeadlockId"];
                try
                {
                    result = Convert.ToInt32(o, CultureInfo.InvariantCulture);
                }
                catch
                {
                }
                return result;
                 
            }
            set
            {             
                this["LastDeadlockId"] = value;
            }
        }

        public DateTime LastDeadlockCheckLocalTime
        {
            get
            {
                // 1 January 1900 is returned when the key is absent or its value does not convert
                // to a date; the other time properties use the same fallback.
                DateTime result = new DateTime(1900, 1, 1, 0, 0, 0);
                Object o = this["LastDeadlockCheckLocalTime"];
                try
                {
                    if (o != null)
                    {
                        result = Convert.ToDateTime(o, CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                }
                return result;

            }
            set
            {
                this["LastDeadlockCheckLocalTime"] = value;
            }
        }

        public string ServerName
        {
            get
            {
                return (string)this["ServerName"];
            }
            set
            {
                this["ServerName"] = value;
            }
        }

        public DateTime  LastLockCheckServerTime
        {
            get
            {
                DateTime result = new DateTime(1900,1,1,0,0,0);
                Object o = this["LastLockCheckServerTime"];
                try
                {
                    if (o != null)
                    {
                        result = Convert.ToDateTime(o, CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                }
                return result;
                
            }
            set
            {
                this["LastLockCheckServerTime"] = value;
            }
        }
        public DateTime LastLockCheckLocalTime
        {
            get
            {
                DateTime result = new DateTime(1900,1,1,0,0,0);
                Object o = this["LastLockCheckLocalTime"];
                try
                {
                    if (o != null)
                    {
                        result = Convert.ToDateTime(o, CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                }
                return result;
                
            }
            set
            {
                this["LastLockCheckLocalTime"] = value;
            }
        }
       
        public DateTime LastRequestsMonitoringServerTime
        {
            get
            {
                DateTime result = new DateTime(1900, 1, 1, 0, 0, 0);
                Object o = this["LastRequestsMonitoringServerTime"];
                try
                {
                    if (o != null)
                    {
                        result = Convert.ToDateTime(o, CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                }
                return result;

            }
            set
            {
                this["LastRequestsMonitoringServerTime"] = value;
            }
        }     
        
    }
        
    internal class ServerMonitorDataProvider
    {
        static private RegistryStorageManager _storageManager;
        public static string _regPath;

        static ServerMonitorDataProvider()
        {         
            _storageManager = new RegistryStorageManager();
            _regPath = Const.CommonRegPathDBA + "\\Monitor";
            // Loaded items are cast to ServerMonitorData in GetServerMonitorData, so items of any
            // other type fail that cast and are skipped.
            _storageManager.RecentItemType = typeof(ServerMonitorData);
        
        }

        public static ServerMonitorData GetServerMonitorData(string serverName)
        {
            // The path is loaded on each lookup, before the search.
            _storageManager.Load(_regPath);

            for (int i = 0; i < _storageManager.Items.Count; i++)
            {
                ServerMonitorData item = _storageManager.Items[i] as ServerMonitorData;
                // Names match case-insensitively, so "SRV01" and "srv01" give the same record, and
                // the first match wins.
                if (item != null && string.Compare(item.ServerName, serverName, true) == 0)
                {
                    return item;
                }
            }

            // An unknown server gets a new record with default values, added to the manager's
            // items, which Save writes under _regPath.
            ServerMonitorData newServer = new ServerMonitorData();
            newServer.ServerName = serverName;
            _storageManager.Items.Add(newServer);
            return newServer;
        }

        /// <summary>
        /// Changes made to a record's properties are stored only through this call.
        /// </summary>
        public static void Save()
        {
            _storageManager.Save(_regPath);
        }
        

    }
}
