using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Runs in an app domain of the tray monitor: starts the program's Main on a thread of its
    /// own, and answers every message box the program shows, keeping its text.
    /// </summary>
    public class TrayAgent : MarshalByRefObject
    {
        static readonly string Program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Zalbemex.TrayMonitor.exe");
        readonly List<string> _messages = new List<string>();
        readonly HashSet<Form> _answered = new HashSet<Form>();
        Thread _main;

        static readonly Lazy<TrayAgent> _running = new Lazy<TrayAgent>(delegate
        {
            TrayAgent agent = InNewDomain();
            agent.Start();
            return agent;
        });

        /// <summary>
        /// The program, started once for the tests: its single-copy mutex lasts as long as the
        /// test process.
        /// </summary>
        public static TrayAgent Running
        {
            get { return _running.Value; }
        }

        public static TrayAgent InNewDomain()
        {
            AppDomain domain = AppDomain.CreateDomain("TrayMonitor" + Guid.NewGuid().ToString("N"), null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            return (TrayAgent)domain.CreateInstanceAndUnwrap(typeof(TrayAgent).Assembly.FullName, typeof(TrayAgent).FullName);
        }

        public TrayAgent()
        {
            Thread watcher = new Thread(AnswerMessageBoxes) { IsBackground = true };
            watcher.Start();
        }

        void AnswerMessageBoxes()
        {
            while (true)
            {
                Thread.Sleep(100);
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text == null || !form.Visible || !_answered.Add(form))
                        continue;
                    lock (_messages)
                        _messages.Add(form.Text + ": " + text.GetValue(form));
                    form.BeginInvoke(new MethodInvoker(form.Close));
                }
            }
        }

        /// <summary>
        /// The message boxes answered so far, as "caption: text".
        /// </summary>
        public string[] Messages()
        {
            lock (_messages)
                return _messages.ToArray();
        }

        public string WaitForMessage(int seconds)
        {
            for (int i = 0; i < seconds * 10 && Messages().Length == 0; i++)
                Thread.Sleep(100);
            return Messages().LastOrDefault();
        }

        /// <summary>
        /// Runs the program's Main on its own thread; gives whether its window came up.
        /// </summary>
        public bool Start()
        {
            _main = new Thread(() => AppDomain.CurrentDomain.ExecuteAssembly(Program)) { IsBackground = true };
            _main.SetApartmentState(ApartmentState.STA);
            _main.Start();
            for (int i = 0; i < 200 && Window == null && _main.IsAlive; i++)
                Thread.Sleep(100);
            return Window != null;
        }

        public Zalbemex.TrayMonitor.Form1 Window
        {
            get { return Application.OpenForms.OfType<Zalbemex.TrayMonitor.Form1>().FirstOrDefault(); }
        }

        /// <summary>
        /// Runs the action on the window's thread and waits for it.
        /// </summary>
        public void OnWindow(Action<Zalbemex.TrayMonitor.Form1> action)
        {
            Zalbemex.TrayMonitor.Form1 window = Window;
            window.Invoke(new MethodInvoker(() => action(window)));
        }

        /// <summary>
        /// Refreshes the monitors from the window's Refresh command and waits for the window to
        /// show the result; gives the window's rows ("server | type | message") and status line.
        /// </summary>
        public string[] RefreshAndRead()
        {
            ManualResetEvent refreshed = new ManualResetEvent(false);
            EventHandler done = delegate { refreshed.Set(); };
            Zalbemex.TrayMonitor.Monitoring.RegisteredMonitors.AfterRefresh += done;
            OnWindow(w => w.StartRefresh());
            refreshed.WaitOne(10000);
            Zalbemex.TrayMonitor.Monitoring.RegisteredMonitors.AfterRefresh -= done;
            List<string> rows = new List<string>();
            OnWindow(w =>
            {
                foreach (ListViewItem item in w.Notifications.Items)
                    rows.Add(item.Text + " | " + item.SubItems[1].Text + " | " + item.SubItems[3].Text);
                rows.Add(w.StatusText);
            });
            return rows.ToArray();
        }

        /// <summary>
        /// The servers the program's monitors hold, read in its own app domain.
        /// </summary>
        public string[] Servers()
        {
            return Zalbemex.TrayMonitor.Monitoring.RegisteredMonitors.Servers.Select(s => s.ServerName).ToArray();
        }

        public void ThrowOnWindow()
        {
            // from a paint of the window, as from any message the window handles
            OnWindow(w =>
            {
                PaintEventHandler broken = null;
                broken = delegate
                {
                    w.Paint -= broken;
                    throw new InvalidOperationException("Something broke");
                };
                w.Paint += broken;
                w.Invalidate();
            });
        }

        /// <summary>
        /// Reads the SMTP settings again, adds a notification for the server and updates the
        /// window, as a refresh that found it would.
        /// </summary>
        public void Notify(string server, string message)
        {
            Type program = typeof(Zalbemex.TrayMonitor.Form1).Assembly.GetType("Zalbemex.TrayMonitor.Program");
            ((Zalbemex.Common.SmtpManagement.SmtpSettings)program.GetField("_settings", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Load();
            OnWindow(w =>
            {
                Zalbemex.TrayMonitor.Monitoring.RegisteredMonitors.GetServerNotifications(server).AddItem(new Zalbemex.TrayMonitor.Monitoring.NotificationItem { Message = message });
                w.UpdateWindow();
            });
        }

        public string Status()
        {
            string status = null;
            OnWindow(w => status = w.StatusText);
            return status;
        }

        public bool IsRunning
        {
            get { return _main != null && _main.IsAlive; }
        }

        /// <summary>
        /// Calls one of the program's launchers (Utils) on the window's thread, as a menu does.
        /// </summary>
        public void Launch(string method)
        {
            Type utils = typeof(Zalbemex.TrayMonitor.Form1).Assembly.GetType("Zalbemex.TrayMonitor.Utils");
            MethodInfo launcher = method == "SendReport" ? utils.GetMethod(method, Type.EmptyTypes) : utils.GetMethod(method);
            object[] args = method == "SendReport" ? null : new object[] { "localhost" };
            Window.BeginInvoke(new MethodInvoker(() => launcher.Invoke(null, args)));
        }
    }
}
