/*
 * Shows the registered monitors' notification groups in a list window and a tray icon, and mails
 * new notifications. StartRefresh runs RegisteredMonitors.RefreshData on a pool thread; the
 * _refreshing flag lets only one refresh run at a time. Refreshes start on Load, on a five-minute
 * timer and from the menus. AfterRefresh reaches OnAfterRefresh, which marshals UpdateWindow onto
 * the UI thread. UpdateWindow rebuilds the list, sets both icons and the status line, and records
 * mailed messages in _mailed for the life of the form. Closing the window hides it to the tray,
 * and only Exit ends the application.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Zalbemex.Common;
using Zalbemex.Common.Monitoring;
using Zalbemex.Common.SmtpManagement;
using Zalbemex.TrayMonitor.Monitoring;
using Zalbemex.TrayMonitor.Properties;

namespace Zalbemex.TrayMonitor
{
    /// <summary>
    /// The monitor's tray icon and window: the notification groups of the registered monitors
    /// with their messages, refreshed at start, on a timer and on demand, off the UI thread.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Its Visible flag also tells OnFormClosing whether a close should be turned into a hide;
        /// ExitMonitor clears it first.
        /// </summary>
        private NotifyIcon _trayIcon = new NotifyIcon();
        private ListView _list = new ListView();
        private ToolStripStatusLabel _status = new ToolStripStatusLabel();
        private System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Keys are group name, a newline, then message text; the set only grows, so a message
        /// mailed once is never mailed again while the form lives.
        /// </summary>
        private HashSet<string> _mailed = new HashSet<string>();
        /// <summary>
        /// 0 while idle, 1 while a refresh runs; it is only changed through Interlocked, because
        /// the timer, the menus and Load can all call StartRefresh.
        /// </summary>
        private int _refreshing;

        public Form1()
        {
            Text = Const.Caption;
            Size = new Size(760, 420);
            Icon = Resources.database_with_clock;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem monitor = new ToolStripMenuItem("Monitor");
            monitor.DropDownItems.Add("Refresh", Resources.GoLtrHS, delegate { StartRefresh(); });
            monitor.DropDownItems.Add("Exit", Resources.Shutdown_Box_Red_24, delegate { ExitMonitor(); });
            ToolStripMenuItem tools = new ToolStripMenuItem("Tools");
            tools.DropDownItems.Add("SQL Accelerator", null, delegate { Utils.StartEvvaVo(SelectedServer()); });
            tools.DropDownItems.Add("SQL HeartBeat", null, delegate { Utils.StartHeartBeat(SelectedServer()); });
            tools.DropDownItems.Add("SQL Deadlock Detector", null, delegate { Utils.StartDeadlockDetector(SelectedServer()); });
            tools.DropDownItems.Add("Send report", null, delegate { Utils.SendReport(); });
            menu.Items.AddRange(new ToolStripItem[] { monitor, tools });

            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.FullRowSelect = true;
            foreach (string column in new[] { "Server", "Type", "Status", "Message", "Query text" })
                _list.Columns.Add(column, column == "Message" ? 300 : 110);
            // Group header rows carry no Tag, so activating one does nothing.
            _list.ItemActivate += delegate { OpenSelected(); };

            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);
            // The list is added before the strips because WinForms docks the last-added controls
            // first, so the menu and status strip take their edges and the list fills what
            // remains.
            Controls.Add(_list);
            Controls.Add(statusStrip);
            Controls.Add(menu);
            MainMenuStrip = menu;

            ContextMenuStrip trayMenu = new ContextMenuStrip();
            trayMenu.Items.Add("Open", null, delegate { Show(); Activate(); });
            trayMenu.Items.Add("Refresh", Resources.GoLtrHS, delegate { StartRefresh(); });
            trayMenu.Items.Add("Exit", Resources.Shutdown_Box_Red_24, delegate { ExitMonitor(); });
            _trayIcon.ContextMenuStrip = trayMenu;
            _trayIcon.Icon = Resources.database_with_clock;
            _trayIcon.Text = Const.Caption;
            _trayIcon.Visible = true;
            _trayIcon.DoubleClick += delegate { Show(); Activate(); };

            RegisteredMonitors.AfterRefresh += OnAfterRefresh;
            // 5 * 60 * 1000 ms is a refresh every five minutes.
            _timer.Interval = 5 * 60 * 1000;
            _timer.Tick += delegate { StartRefresh(); };
            _timer.Start();
            Load += delegate { StartRefresh(); };
        }

        public ListView Notifications
        {
            get { return _list; }
        }

        public string StatusText
        {
            get { return _status.Text; }
        }

        /// <summary>
        /// Refreshes every monitor on a worker thread; a refresh still running is not doubled.
        /// </summary>
        public void StartRefresh()
        {
            // Exchange returns the previous value. A 1 means a refresh is already running, so this
            // call is dropped rather than queued; a timer tick during a manual refresh does
            // nothing.
            if (Interlocked.Exchange(ref _refreshing, 1) == 1)
                return;
            // The clock icon stays until UpdateWindow swaps in the OK or warning icon.
            _trayIcon.Icon = Resources.database_with_clock;
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    RegisteredMonitors.RefreshData(true);
                }
                finally
                {
                    // Cleared in finally so a throwing RefreshData does not block every later
                    // refresh.
                    Interlocked.Exchange(ref _refreshing, 0);
                }
            });
        }

        private void OnAfterRefresh(object sender, EventArgs e)
        {
            // BeginInvoke needs a window handle, so results arriving before the handle exists or
            // after disposal are not shown; the next refresh redraws everything anyway.
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(new MethodInvoker(UpdateWindow));
        }

        /// <summary>
        /// Lists the groups and their messages, sets the tray icon and the status line, and mails
        /// the messages not mailed before when SMTP is set.
        /// </summary>
        public void UpdateWindow()
        {
            bool error = false;
            List<string> mail = new List<string>();
            _list.BeginUpdate();
            _list.Items.Clear();
            foreach (NotificationGroup group in RegisteredMonitors._notifications.ToArray())
            {
                ListViewItem groupItem = _list.Items.Add(group.GroupName);
                groupItem.Font = new Font(_list.Font, FontStyle.Bold);
                // The group row leaves Type, Status and Query text blank and puts the group's own
                // text under Message.
                groupItem.SubItems.AddRange(new[] { string.Empty, string.Empty, group.Text, string.Empty });
                foreach (NotificationItem message in group.Messages)
                {
                    // The first column repeats the group name, which SelectedServer and
                    // OpenSelected read as the server name.
                    ListViewItem item = _list.Items.Add(group.GroupName);
                    item.SubItems.AddRange(new[] { message.MessageType.ToString(), message.Status, message.Message, message.QueryText });
                    item.Tag = message;
                    // One message flagged Error or ExecutionError is enough to show the warning
                    // icon.
                    error |= (message.MessageType & (MessageType.Error | MessageType.ExecutionError)) != 0;
                    // HashSet.Add returns true only for a new key, so each group and message text
                    // pair enters a mail once, across all refreshes; a changed text counts as new.
                    if (_mailed.Add(group.GroupName + "\n" + message.Message))
                        mail.Add("<p><b>" + group.GroupName + "</b>: " + System.Security.SecurityElement.Escape(message.Message) + "</p>");
                }
            }
            _list.EndUpdate();
            _trayIcon.Icon = error ? Resources.database_warning : Resources.database_ok;
            Icon = _trayIcon.Icon;

            // Running needs at least one monitor and one server; SMTP not configured is OR'd in as
            // a separate flag. With 2 servers and SMTP unset, the line reads "2 server(s) to
            // monitor; SMTP is not set".
            MonitorStatus status = RegisteredMonitors.Monitors.Count > 0 && RegisteredMonitors.Servers.Count > 0 ? MonitorStatus.Running : MonitorStatus.NoMonitoringServers;
            SmtpSettings smtp = Program._settings;
            if (!smtp.IsSet)
                status |= MonitorStatus.SmtpNotConfigured;
            _status.Text = ((status & MonitorStatus.Running) != 0 ? RegisteredMonitors.Servers.Count + " server(s) to monitor" : "No servers to monitor")
                + "; " + ((status & MonitorStatus.SmtpNotConfigured) != 0 ? "SMTP is not set" : "notifications are mailed to " + smtp.Recipients);
            // One mail carries every new notification, sent from a pool thread so the UI does not
            // wait on SMTP; three new messages give the subject "<caption>: 3 new
            // notification(s)".
            if (smtp.IsSet && mail.Count > 0)
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        EmailSender.SendHTMLmail(smtp.Host, smtp.UserName, smtp.Password, smtp.DisplayName, smtp.Recipients,
                            Const.Caption + ": " + mail.Count + " new notification(s)", "<html><body>" + string.Concat(mail.ToArray()) + "</body></html>");
                    }
                    catch (Exception ex)
                    {
                        // The handler runs on the pool thread, so the note goes through
                        // BeginInvoke; the next UpdateWindow overwrites it.
                        BeginInvoke(new MethodInvoker(delegate { _status.Text += "; mail failed: " + ex.Message; }));
                    }
                });
        }

        private string SelectedServer()
        {
            // Returns the first column of the first selected row, which is the group name, or an
            // empty string when nothing is selected.
            return _list.SelectedItems.Count > 0 ? _list.SelectedItems[0].Text : string.Empty;
        }

        /// <summary>
        /// Starts the application of the selected message's monitor for its server.
        /// </summary>
        private void OpenSelected()
        {
            NotificationItem message = _list.SelectedItems.Count > 0 ? _list.SelectedItems[0].Tag as NotificationItem : null;
            if (message != null && message.Monitor != null)
                message.Monitor.StartApplication(_list.SelectedItems[0].Text);
        }

        private void ExitMonitor()
        {
            // Clearing Visible first lets OnFormClosing allow the close that Application.Exit
            // starts, and removes the icon from the tray.
            _trayIcon.Visible = false;
            Application.Exit();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // closing the window leaves the monitor in the tray
            if (e.CloseReason == CloseReason.UserClosing && _trayIcon.Visible)
            {
                // Only a user close with the icon still shown is cancelled; closes for other
                // reasons go through.
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
