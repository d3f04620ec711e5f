using System;
using System.Collections.Generic;
using Zalbemex.DbTools.Common;
using Zalbemex.Common.Monitoring;

namespace Zalbemex.TrayMonitor.Monitoring
{
    /// <summary>
    /// Server notifications
    /// </summary>
    public class NotificationGroup
    {
        /// <summary>
        /// Name of the server
        /// </summary>
        private string _groupName = string.Empty;
        /// <summary>
        /// Last time server was checked
        /// </summary>
        private DateTime _lastCheckTime = new DateTime(1910, 1, 1);
        /// <summary>
        /// Name of the server
        /// </summary>
        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }
        /// <summary>
        /// Last time server was checked
        /// </summary>
        public DateTime LastCheckTime
        {
            get { return _lastCheckTime; }
            set { _lastCheckTime = value; }
        }
        /// <summary>
        /// Actual list of messages
        /// </summary>
        private List<NotificationItem> _items = new List<NotificationItem>();
        /// <summary>
        /// Actual list of messages
        /// </summary>
        public List<NotificationItem> Messages { get { return _items; } }

        private string _text = string.Empty;
        /// <summary>
        /// Optional display text for the group
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        /// <summary>
        /// Add item if it is not already in collection
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(NotificationItem item)
        {
            // Messages count as repeats when their text matches, ignoring case. Type, status and
            // query text are not compared.
            for (int i = 0; i < Messages.Count; i++)
                if (String.Compare(Messages[i].Message, item.Message, true) == 0)
                    return;
            Messages.Add(item);
        }

        /// <summary>
        /// Only the messages are cleared. The group name, text and last check time are kept.
        /// </summary>
        public void Reset()
        {
            _items.Clear();
        }
    }
    /// <summary>
    /// Holds notification records
    /// </summary>
    public class NotificationItem
    {
        private string _message = string.Empty;
        /// <summary>
        /// Text of the notification message
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        private string _queryText = string.Empty;
        /// <summary>
        /// Query text
        /// </summary>
        public string QueryText
        {
            get { return _queryText; }
            set { _queryText = value; }
        }
        private string _status = string.Empty;
        /// <summary>
        /// Status
        /// </summary>
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }
        private MessageType _messageType;
        /// <summary>
        /// Error type
        /// </summary>
        public MessageType MessageType
        {
            get { return _messageType; }
            set { _messageType = value; }
        }

        private ServerMonitor _monitor;
        /// <summary>
        /// Monitor that created this item
        /// </summary>
        public ServerMonitor Monitor
        {
            get { return _monitor; }
            set { _monitor = value; }
        }

    }
    /// <summary>
    /// Singleton registered monitors loader
    /// </summary>
    public class RegisteredMonitors
    {
        /// <summary>
        /// Monitors registered for use
        /// </summary>
        public static List<ServerMonitor> _monitors = new List<ServerMonitor>();
        /// <summary>
        /// List of notifications from monitor
        /// </summary>
        public static List<NotificationGroup> _notifications = new List<NotificationGroup>();

        /// <summary>
        /// Registered monitors
        /// </summary>
        public static List<ServerMonitor> Monitors { get { return _monitors; } }

        /// <summary>
        /// List of servers
        /// </summary>
        public static List<RecentConnection> Servers { get { return _monitors[0].Servers; } }

        /// <summary>
        /// Load monitors and check servers
        /// </summary>
        static RegisteredMonitors()
        {
            // The first use of this class reloads the monitors and queries the servers, and
            // AfterRefresh is raised inside the static constructor.
            RefreshData(true);
        }

        public static event EventHandler AfterRefresh;

        /// <summary>
        /// Every monitor whose name matches, ignoring case, gets the same data object, and that
        /// data is saved once afterwards.
        /// </summary>
        public static void SaveServerMonitorData(string monitorName, string serverName)
        {
            ServerMonitorData data = ServerMonitorDataProvider.GetServerMonitorData(serverName);
            
            for (int i = 0; i < _monitors.Count; i++)
                if (String.Compare(_monitors[i].MonitorName, monitorName, true) == 0)
                    _monitors[i].SaveServerMonitorData(serverName, data);
            
            ServerMonitorDataProvider.Save();
        }

        /// <summary>
        /// Get messages associated with the server
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        public static NotificationGroup GetServerNotifications(string serverName)
        {
            // Group names are compared ignoring case. A missing group is created and added, so
            // this call never returns null.
            for (int i = 0; i < _notifications.Count; i++)
                if (String.Compare(_notifications[i].GroupName, serverName, true) == 0)
                    return _notifications[i];
            // create new set
            NotificationGroup newGroup = new NotificationGroup();
            newGroup.GroupName = serverName;
            _notifications.Add(newGroup);
            return newGroup;
        }

        /// <summary>
        /// Reload all monitors
        /// </summary>
        public static void RefreshData(bool checkServers)
        {
            try
            {
                // Everything is cleared before the rebuild, so a refresh that fails part way
                // leaves only whatever was added before the exception, plus the error group.
                _monitors.Clear();
                _notifications.Clear();

                RequestsMonitor requestsMonitor = new RequestsMonitor();
                requestsMonitor.Notifications = _notifications;
                _monitors.Add(requestsMonitor);

                if (checkServers)
                    requestsMonitor.RefreshData();
            }
            catch ( Exception ex )
            {
                // A failure becomes a group named "Error" and is not rethrown, so AfterRefresh is
                // still raised.
                NotificationGroup monitorError = new NotificationGroup();
                monitorError.GroupName = "Error";
                monitorError.Text = "Could not check optimization requests. Error: " + ex.Message;
                NotificationItem item = new NotificationItem();
                item.Message = ex.Message;
                item.MessageType = MessageType.Error;
                monitorError.Messages.Add(item);
                _notifications.Add(monitorError);
            }
            
            // call event
            if (AfterRefresh != null)
                AfterRefresh(null, EventArgs.Empty);
        }
    }
    /// <summary>
    /// Type of the error
    /// </summary>
    [Flags]
    public enum MessageType
    {
        None = 0,
        Information = 1,
        Warning = 2,
        Error = 4,
        ExecutionError = 8,
        MissingPassword = 16,
        QueryDetails = 32
    }
}
