/*
 * Turns the request table fetched through the licensing library into per-server notification
 * groups. RefreshData lets the base class reload the server list, checks the instance identity,
 * then reads each row once: it adds a detail item, adds an Information item only for activity
 * newer than the server's saved time, and counts statuses. A second pass writes those counts into
 * each group's Text. Exceptions propagate to RegisteredMonitors.RefreshData, which records them as
 * an "Error" group.
 */
using System;
using System.Collections.Generic;
using Zalbemex.Common.Monitoring;

namespace Zalbemex.TrayMonitor.Monitoring
{
    /// <summary>
    /// Monitors new/errored requests
    /// </summary>
    class RequestsMonitor : ServerMonitor
    {
        /// <summary>
        /// Create requests monitor
        /// </summary>
        public RequestsMonitor()
            : base(String.Empty, Zalbemex.Common.Const.CommonRegPathDBA + "\\RecentServers", String.Empty)
        {
        }
        /// <summary>
        /// Check for new/errored requests
        /// </summary>
        public override void RefreshData()
        {
            // The constructor passes an empty script name, so this base call only reloads Servers
            // from the registry path and runs no SQL checks.
            base.RefreshData();

            object identity = Zalbemex.Licensing.LicenseManager.GetProperty(null, "_IDENTITY");

            // A null identity or either of these two values stops the refresh before any group is
            // built.
            if (identity == null || identity.ToString() == "{GUID}" || identity.ToString() == Guid.Empty.ToString())
                throw new ApplicationException("Run SQL Accelerator before using EvvaVo Monitor");

            // The stored identity is copied only while the instance identity is still empty, so a
            // value set earlier is kept.
            if (Zalbemex.Licensing.LicenseManager.InstanceIdentity.Equals(Guid.Empty))
                Zalbemex.Licensing.LicenseManager.InstanceIdentity = new Guid(identity.ToString());

            Zalbemex.Licensing.LicenseManager.GetUploadsInternal("EVVAVO_QUERIES");
            System.Data.DataTable dt = Zalbemex.Licensing.LicenseManager.UploadsDataSet.Tables["Requests"];

            // The table reports failure by carrying an "Error" column; the first cell of the first
            // row becomes the exception message.
            if (dt.Columns.IndexOf("Error") >= 0 && dt.Rows.Count > 0)
                throw new ApplicationException((string)dt.Rows[0][0]);

            Dictionary<string, Dictionary<string, int>> statuses = new Dictionary<string, Dictionary<string, int>>();

            foreach (System.Data.DataRow row in dt.Rows)
            {
                string status = row.IsNull("Status") ? "Unknown status" : (string)row["Status"];
                string serverName = (string)row["ServerName"];
                ServerMonitorData data = ServerMonitorDataProvider.GetServerMonitorData(serverName);
                Dictionary<string, int> serverStatuses = null;
                if (!statuses.TryGetValue(serverName, out serverStatuses))
                {
                    serverStatuses = new Dictionary<string, int>();
                    statuses.Add(serverName, serverStatuses);
                }

                // Counts rows per status for each server; rows with statuses New, New, Done on one
                // server give New: 2, Done: 1.
                int oldCount = 1;
                if (serverStatuses.TryGetValue(status, out oldCount))
                    serverStatuses[status] = oldCount + 1;
                else
                    serverStatuses.Add(status, 1);

                // last activity
                DateTime lastActivity = Zalbemex.DbTools.Common.Utils.MinTime;
                object lastActivityValue = row["LastActivity"];
                if (lastActivityValue != null && lastActivityValue != DBNull.Value)
                    lastActivity = (DateTime)lastActivityValue;

                // status
                if (lastActivity > data.LastRequestsMonitoringServerTime.AddSeconds(1))
                {
                    // notifications
                    NotificationItem item = new NotificationItem();
                    // Reached only when the row's activity is more than one second past the time
                    // saved for its server. The saved time then moves to this row's activity and
                    // is persisted at once, so rows are handled in table order: with a saved 10:00
                    // and rows at 10:05 then 10:02, only the first notifies. AddItem drops a
                    // message already in the group, ignoring case.
                    item.Message = (string)row["StatusInfo"];
                    item.QueryText = (string)row["Text"];
                    item.MessageType = MessageType.Information;
                    item.Monitor = this;
                    RegisteredMonitors.GetServerNotifications(serverName).AddItem(item);
                    data.LastRequestsMonitoringServerTime = lastActivity;
                    ServerMonitorDataProvider.Save();
                }

                // Every row, notified or not, also gets a QueryDetails item carrying its status,
                // added with Messages.Add, so repeated texts are all kept.
                NotificationItem messageItem = new NotificationItem();
                messageItem.Message = (string)row["StatusInfo"];
                messageItem.QueryText = (string)row["Text"];
                messageItem.Status = status;
                messageItem.MessageType = MessageType.QueryDetails;
                messageItem.Monitor = this;
                RegisteredMonitors.GetServerNotifications(serverName).Messages.Add(messageItem);
                
            }

            // status for servers
            foreach (KeyValuePair<string, Dictionary<string, int>> kvp in statuses)
            {
                string serverName = kvp.Key;
                // Counts are joined in the dictionary's enumeration order, giving Text such as
                // "Total: 3; New: 2, Done: 1".
                Dictionary<string,int>.Enumerator countEnum = kvp.Value.GetEnumerator();
                int totalCount = 0;
                string countByStatus = string.Empty;
                while (countEnum.MoveNext())
                {
                    string statusName = countEnum.Current.Key;
                    int count = countEnum.Current.Value;
                    totalCount += count;
                    if (!String.IsNullOrEmpty(countByStatus))
                        countByStatus += ", ";
                    countByStatus += statusName + ": " + count.ToString();
                }

                RegisteredMonitors
                    .GetServerNotifications(serverName)
                    .Text =
                    "Total: " + totalCount.ToString() +
                    "; " + countByStatus;
            }
        }
    }
}
