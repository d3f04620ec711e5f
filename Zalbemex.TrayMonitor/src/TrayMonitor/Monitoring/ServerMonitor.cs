/*
 * Base monitor: keeps server connections loaded from a registry path and, when an embedded SQL
 * script was found at construction, runs it against each server and turns the returned scalar into
 * notifications. Results go into the shared groups through
 * RegisteredMonitors.GetServerNotifications, one group per server name, created empty when a
 * server has nothing to report so it still appears. Subclasses adjust behaviour through the
 * virtual FormatSql, ProcessErrorItem, SaveServerMonitorData and RefreshData. StartApplication
 * saves the server's data and then triggers a full RegisteredMonitors.RefreshData, which replaces
 * every registered monitor, this one included.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using Zalbemex.Common;
using Zalbemex.DbTools.Common;
using System.Data.SqlClient;
using EvvaVo.DbTools.Plugin.SqlClientTools;
using Zalbemex.Common.Monitoring;

namespace Zalbemex.TrayMonitor.Monitoring
{
    /// <summary>
    /// Monitor associated with a server
    /// </summary>
    public class ServerMonitor
    {
        /// <summary>
        /// RegisteredMonitors assigns its shared notification list here; the code in this class
        /// writes through GetServerNotifications instead of this field.
        /// </summary>
        private List<NotificationGroup> _notifications;
        /// <summary>
        /// Notification groups for current server
        /// </summary>
        public List<NotificationGroup> Notifications
        {
            get { return _notifications; }
            set { _notifications = value; }
        }
        /// <summary>
        /// Script to run on server to check monitoring condition
        /// </summary>
        private string _script = String.Empty;
        /// <summary>
        /// Message template to use if the monitoring condition is detected
        /// </summary>
        private string _messageTemplate = String.Empty;
        /// <summary>
        /// Message template to use if the monitoring condition is detected
        /// </summary>
        public string MessageTemplate
        {
            get { return _messageTemplate; }
            set { _messageTemplate = value; }
        }

        /// <summary>
        /// Registry path to servers list to monitor
        /// </summary>
        private string _regPath = string.Empty;
        /// <summary>
        /// List of servers to monitor
        /// </summary>
        private List<RecentConnection> _servers = new List<RecentConnection>();
        /// <summary>
        /// List of servers to monitor
        /// </summary>
        public List<RecentConnection> Servers { get { return _servers; } }

        /// <summary>
        /// Matches server names ignoring case; returns the first match, or null when the name is
        /// not in the list loaded by RefreshData.
        /// </summary>
        public RecentConnection GetServerConnection(string serverName)
        {
            for (int i = 0; i < _servers.Count; i++)
                if (String.Compare(_servers[i].ServerName, serverName, true) == 0)
                    return _servers[i];
            return null;
        }

        /// <summary>
        /// Registry manager
        /// </summary>
        private RegistryStorageManager _storageManager = new RegistryStorageManager();

        /// <summary>
        /// Name of the monitor
        /// </summary>
        private string _monitorName = String.Empty;
        /// <summary>
        /// Name of the monitor
        /// </summary>
        public string MonitorName
        {
            get { return _monitorName; }
            set { _monitorName = value; }
        }

        /// <summary>
        /// Create monitor based on specified script resource name, registry path to servers
        /// </summary>
        /// <param name="scriptResourceName"></param>
        /// <param name="regPathToServers"></param>
        public ServerMonitor(string scriptResourceName, string regPathToServers, string scriptNamespace)
        {
            // With an empty registry path RefreshData leaves Servers untouched.
            _regPath = regPathToServers;
            _scriptNamespace = scriptNamespace;

            // An empty name or a resource not found in this assembly leaves _script empty, which
            // turns off the per-server SQL checks in RefreshData.
            if (!String.IsNullOrEmpty(scriptResourceName))
            {
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(scriptResourceName);
                if (stream != null)
                {
                    StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                    string text = string.Empty;
                    string line = string.Empty;

                    // Each line is prefixed with a newline, so lines "SELECT" and "1" become
                    // NewLine + "SELECT" + NewLine + "1", starting with a line break.
                    while ((line = reader.ReadLine()) != null)
                        text += Environment.NewLine + line;

                    _script = text;

                    reader.Close();
                    stream.Close();
                }
            }
            // Tells the storage manager the item type; RefreshData reads its items back with an as
            // RecentConnection cast.
            _storageManager.RecentItemType = typeof(RecentConnection);
        }

        /// <summary>
        /// Save server monitoring data
        /// </summary>
        public virtual void SaveServerMonitorData(string serverName, ServerMonitorData data)
        {
        }

        /// <summary>
        /// Namespace for scripts
        /// </summary>
        protected string _scriptNamespace = string.Empty;

        /// <summary>
        /// Prepare and format sql for the monitor (scan settings, etc)
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        internal virtual string FormatSql(string sql, ServerMonitorData settings)
        {
            // Default hook returns the prepared SQL unchanged; RefreshData passes the server's
            // ServerMonitorData so overrides can apply saved settings.
            return sql;
        }

        /// <summary>
        /// Start management application for specified server
        /// </summary>
        /// <param name="serverName"></param>
        public virtual void StartApplication(string serverName)
        {
            StartApplication(serverName, true);
        }
        /// <summary>
        /// Start management application for specified server
        /// </summary>
        /// <param name="serverName"></param>
        public virtual void StartApplication(string serverName, bool saveSettings)
        {
            if (saveSettings)
            {
                // Calls SaveServerMonitorData on every registered monitor whose name matches
                // ignoring case, then persists the provider. The refresh after it clears and
                // rebuilds all monitors and groups, so this instance is no longer registered
                // afterwards.
                RegisteredMonitors.SaveServerMonitorData(MonitorName, serverName);
                RegisteredMonitors.RefreshData(true);
            }
        }

        /// <summary>
        /// Refresh list of all servers
        /// </summary>
        public virtual void RefreshData()
        {
            // Load runs before Clear, so if loading throws, the previous list stays and the
            // exception reaches the caller.
            if (!string.IsNullOrEmpty(_regPath))
            {
                _storageManager.Load(_regPath);
                _servers.Clear();
                for (int i = 0; i < _storageManager.Items.Count; i++)
                    _servers.Add(_storageManager.Items[i] as RecentConnection);
            }
            // checking servers
            if (!String.IsNullOrEmpty(_script))
            {
                SqlServerServices services = new SqlServerServices();
                for (int i = 0; i < _servers.Count; i++)
                {
                    // The stored connection object itself is changed: its password comes from the
                    // registry copy and its database becomes msdb before the script runs.
                    RecentConnection conn = _servers[i];
                    conn.Password = conn.PasswordInRegistry;
                    conn.DatabaseName = "msdb";
                    if (conn.AllowSilentLogin)
                    {
                        int messageCount = 0;
                        object countObject = null;
                        string errorText = string.Empty;
                        // Failures in preparing, formatting or executing are kept as text, so one
                        // server's error does not stop the loop over the others.
                        try 
                        {
                            string sql = services.PrepareScript(conn, _script, _scriptNamespace);
                            sql = FormatSql(sql, ServerMonitorDataProvider.GetServerMonitorData(conn.ServerName));
                            countObject = services.ExecuteScalar(conn, sql);
                        }
                        catch (Exception ex)
                        {
                            errorText = ex.Message;
                        }
                        if (countObject != null && countObject != DBNull.Value)
                        {
                            // A scalar that does not parse as an int leaves messageCount at 0 and
                            // is handled like a zero count.
                            int.TryParse(countObject.ToString(), out messageCount);
                            if (messageCount > 0)
                            {
                                // notifications
                                NotificationItem item = new NotificationItem();
                                // The template is a composite format string with the count as {0}:
                                // "{0} items found" with 3 gives "3 items found". Added with
                                // Messages.Add, without the duplicate check.
                                item.Message = string.Format(_messageTemplate, messageCount);
                                item.MessageType = MessageType.Error;
                                item.Monitor = this;
                                RegisteredMonitors.GetServerNotifications(_servers[i].ServerName).Messages.Add(item);
                            }
                            else
                            {
                                // Called only to create the server's group, so a server with
                                // nothing to report is still listed.
                                RegisteredMonitors.GetServerNotifications(_servers[i].ServerName);
                            }
                        }
                        else if (!String.IsNullOrEmpty(errorText))
                        {
                            NotificationItem item = new NotificationItem();
                            item.Message = errorText;
                            item.MessageType = MessageType.ExecutionError;
                            // Execution errors pass through the ProcessErrorItem hook, then
                            // AddItem drops the text if the group already holds it.
                            ProcessErrorItem(item);
                            RegisteredMonitors.GetServerNotifications(_servers[i].ServerName).AddItem(item);
                        }
                        else
                        {
                            RegisteredMonitors.GetServerNotifications(_servers[i].ServerName);
                        }
                    }
                    else
                    {
                        NotificationItem item = new NotificationItem();
                        // Prefixing with MonitorName keeps each monitor's missing-password item
                        // distinct for the same server.
                        item.Message = MonitorName + " - Password required";
                        item.MessageType = MessageType.MissingPassword;
                        item.Monitor = this;
                        RegisteredMonitors.GetServerNotifications(_servers[i].ServerName).AddItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook letting subclasses alter an execution-error item before it is added to the
        /// server's group.
        /// </summary>
        internal virtual void ProcessErrorItem(NotificationItem item)
        {
        }
    }
}
