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
        static private RegistryStorageManager _man;
        public static string _regPath;

        static ServerMonitorDataProvider()
        {         
            _man = new RegistryStorageManager();
            _regPath = Const.CommonRegPathDBA + "\\Monitor";
            _man.RecentItemType = typeof(ServerMonitorData);
        
        }

        public static ServerMonitorData GetServerMonitorData(string serverName)
        {
            _man.Load(_regPath);

            for (int i = 0; i < _man.Items.Count; i++)
            {
                ServerMonitorData s = _man.Items[i] as ServerMonitorData;
                if (s != null && string.Compare(s.ServerName, serverName, true) == 0)
                {
                    return s;
                }
            }

            ServerMonitorData newServer = new ServerMonitorData();
            newServer.ServerName = serverName;
            _man.Items.Add(newServer);
            return newServer;
        }

        public static void Save()
        {
            _man.Save(_regPath);
        }
        

    }
}
