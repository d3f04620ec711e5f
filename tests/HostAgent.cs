using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvvaVo.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Common;

namespace Tests
{
    /// <summary>
    /// Runs in the host's app domain: opens the plugin as the host does and drives its window.
    /// </summary>
    public class HostAgent : MarshalByRefObject
    {
        public IPlugin Plugin;
        public Form Window;

        public static object Field(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return field.GetValue(target);
                PropertyInfo property = t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (property != null)
                    return property.GetValue(target, null);
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }

        public string[] FactoryTypes()
        {
            return new PluginLoader("*.dll").PluginFactories.ConvertAll(f => f.GetType().FullName).ToArray();
        }

        public string[] ServiceTypes()
        {
            object first = ApplicationServices.GetService(typeof(IDatabaseServices));
            object second = ApplicationServices.GetService(typeof(IDatabaseServices));
            return new[] { first.GetType().FullName, ReferenceEquals(first, second).ToString(), ApplicationServices.GetService(typeof(IApplicationServices)).GetType().FullName };
        }

        /// <summary>
        /// Opens the plugin for localhost with the login, as the host does, and shows its window;
        /// gives whether Connected was raised, the native connection's state, the sysadmin check
        /// and the window's caption.
        /// </summary>
        public string[] Open(string login)
        {
            RecentConnection connection = new RecentConnection { ServerName = "localhost", UserName = login };
            Plugin = new PluginLoader("*.dll").PluginFactories[0].CreatePluginInstance(connection);
            bool connected = false;
            Plugin.Connected += delegate { connected = true; };
            Plugin.Init(connection);
            Window = (Form)Plugin.GetWindow();
            // the tests tick the statistics themselves
            ((System.Windows.Forms.Timer)Field(Window, "timerGetOnlineStatistics")).Enabled = false;
            Window.Show();
            Application.DoEvents();
            return new[] { connected.ToString(), Plugin.NativeConnection.State.ToString(), Plugin.IsSysAdminServerRole().ToString(), Window.Text };
        }

        public string CaptionWithoutConnection()
        {
            IPlugin plugin = new PluginLoader("*.dll").PluginFactories[0].CreatePluginInstance();
            plugin.Init();
            return plugin.GetWindow().Text;
        }

        /// <summary>
        /// One tick of the statistics timer, waited for until the charts are refreshed.
        /// </summary>
        public void Tick()
        {
            System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)Field(Window, "timerGetOnlineStatistics");
            timer.Enabled = false;
            Window.GetType().GetMethod("timerGetOnlineStatistics_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Window, new object[] { null, null });
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!timer.Enabled && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            timer.Enabled = false;
        }

        /// <summary>
        /// The plugin's points: CPU %, reads and writes KB/s, memory, hits and misses.
        /// </summary>
        public double[][] Points()
        {
            List<double[]> points = new List<double[]>();
            foreach (object p in (System.Collections.IEnumerable)Field(Plugin, "SeriesData"))
                points.Add(Array.ConvertAll(new[] { "CPU", "Reads", "Writes", "Memory", "Hits", "Misses" }, n => Convert.ToDouble(Field(p, n))));
            return points.ToArray();
        }

        /// <summary>
        /// The application names of the per-session rows.
        /// </summary>
        public string[] Applications()
        {
            List<string> names = new List<string>();
            foreach (System.Data.DataRow row in ((System.Data.DataTable)Field(Plugin, "Data")).Rows)
                if (!names.Contains((string)row["ApplicationName"]))
                    names.Add((string)row["ApplicationName"]);
            return names.ToArray();
        }

        /// <summary>
        /// Each chart (null where there is none): its series as "name:points", then its titles.
        /// </summary>
        public string[][] Charts()
        {
            object container = Field(Window, "_chartsContainer");
            Dundas.Charting.WinControl.Chart[] charts = (Dundas.Charting.WinControl.Chart[])container.GetType().GetMethod("GetCharts").Invoke(container, null);
            return Array.ConvertAll(charts, chart => chart == null ? null
                : chart.Series.ConvertAll(x => x.Name + ":" + ((List<double>)Field(x, "XValues")).Count)
                    .Concat(chart.Titles.ConvertAll(t => "title:" + t.Text.Trim())).ToArray());
        }

        public bool Visible(string control)
        {
            object item = Field(Window, control);
            return item is ToolStripItem ? ((ToolStripItem)item).Visible : ((Control)item).Visible;
        }

        public void Click(string item)
        {
            ((ToolStripItem)Field(Window, item)).PerformClick();
            Application.DoEvents();
        }

        public bool Checked(string button)
        {
            return (bool)Field(Field(Window, button), "Checked");
        }

        /// <summary>
        /// Sets this domain's local time zone (TZ), as a machine in that zone has it; null goes
        /// back to the machine's own.
        /// </summary>
        public void UseZone(string zone)
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }

        /// <summary>
        /// Hours from the newest time on the chart's series to the local time now.
        /// </summary>
        public double HoursBehind(int chart)
        {
            object container = Field(Window, "_chartsContainer");
            Dundas.Charting.WinControl.Chart[] charts = (Dundas.Charting.WinControl.Chart[])container.GetType().GetMethod("GetCharts").Invoke(container, null);
            double newest = charts[chart].Series.SelectMany(s => (List<double>)Field(s, "XValues")).Max();
            return (DateTime.Now - DateTime.FromOADate(newest)).TotalHours;
        }

        public void SetHistory(int seconds)
        {
            Zalbemex.DbTools.Plugins.OLAPHeartBeat.AppSettings.HeartBeatSettings.Default.HistoryOnlineGraphics = seconds;
        }

        /// <summary>
        /// A value along a path of fields and properties from the window, such as
        /// "splitContainer1.Panel1Collapsed".
        /// </summary>
        public string Get(string path)
        {
            object value = Window;
            foreach (string name in path.Split('.'))
                value = Field(value, name);
            return Convert.ToString(value);
        }

        object Sessions
        {
            get { return Field(Window, "_onlineStatControl"); }
        }

        System.Collections.IDictionary Bubbles
        {
            get { return (System.Collections.IDictionary)Field(Sessions, "_spidToProcesses"); }
        }

        public int[] Spids()
        {
            return Bubbles.Keys.Cast<int>().ToArray();
        }

        public float[] Center(int spid)
        {
            object bubble = Bubbles[spid];
            return new[] { (float)Field(bubble, "CenterX"), (float)Field(bubble, "CenterY") };
        }

        /// <summary>
        /// Presses the mouse on the bubble's centre, moves it by (dx, dy) and releases it.
        /// </summary>
        public void Drag(int spid, int dx, int dy)
        {
            float[] c = Center(spid);
            foreach (string handler in new[] { "MouseDown", "MouseMove", "MouseUp" })
            {
                int offset = handler == "MouseDown" ? 0 : 1;
                Sessions.GetType().GetMethod("OnlineStatControl_" + handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Sessions,
                    new object[] { Sessions, new MouseEventArgs(MouseButtons.Left, 1, (int)c[0] + dx * offset, (int)c[1] + dy * offset, 0) });
            }
        }

        public int RedPixels()
        {
            Control sessions = (Control)Sessions;
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(sessions.Width, sessions.Height))
            {
                sessions.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, sessions.Width, sessions.Height));
                int red = 0;
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        System.Drawing.Color c = bitmap.GetPixel(x, y);
                        if (c.R > 200 && c.G < 60 && c.B < 60)
                            red++;
                    }
                return red;
            }
        }

        /// <summary>
        /// The session's tooltip, as the sessions view fills it: each group with its items.
        /// </summary>
        public string[] Tooltip(int spid)
        {
            Zalbemex.DbTools.Plugins.OLAPHeartBeat.AppSettings.HeartBeatSettings.Default.ShowLocks = true;
            List<KeyValuePair<string, string>> items = (List<KeyValuePair<string, string>>)Plugin.GetType()
                .GetMethod("GetSpidInfo", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Plugin, new object[] { spid });
            Zalbemex.DbTools.Plugins.OLAPHeartBeat.Forms.ToolTipForm form = new Zalbemex.DbTools.Plugins.OLAPHeartBeat.Forms.ToolTipForm((PluginBase)Plugin);
            form.UpdateInformationTree(spid, items);
            List<string> lines = new List<string>();
            foreach (TreeNode group in form.Tree.Nodes)
                foreach (TreeNode item in group.Nodes)
                    lines.Add(group.Text + "/" + item.Text);
            return lines.ToArray();
        }

        /// <summary>
        /// Clicks the caption button (0 maximize, 2 close) of a chart, or of the sessions view
        /// when chart is -1.
        /// </summary>
        public void Caption(int chart, int imageIndex)
        {
            object container = Field(Window, "_chartsContainer");
            Control owner = chart < 0 ? (Control)Field(Window, "roundedContainerCtrl1") : ((Control[])container.GetType().GetMethod("GetCharts").Invoke(container, null))[chart];
            owner.Controls.OfType<Button>().First(b => b.ImageIndex == imageIndex && b.Width == 15).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Types the refresh interval, sets ShowSmiles in the options form, presses OK and reads them
        /// back from a new settings object.
        /// </summary>
        public string[] SaveOptions(string refresh, bool smiles)
        {
            using (Zalbemex.DbTools.Plugins.OLAPHeartBeat.Forms.OptionsForm form = new Zalbemex.DbTools.Plugins.OLAPHeartBeat.Forms.OptionsForm())
            {
                form.Show();
                // typed, as a user does
                form.Controls["RefreshOnlineGraphics"].Text = refresh;
                ((CheckBox)form.Controls["ShowSmiles"]).Checked = smiles;
                form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            }
            Zalbemex.DbTools.Plugins.OLAPHeartBeat.AppSettings.HeartBeatSettings read = new Zalbemex.DbTools.Plugins.OLAPHeartBeat.AppSettings.HeartBeatSettings();
            return new[] { read.RefreshOnlineGraphics.ToString(), read.ShowSmiles.ToString() };
        }

        /// <summary>
        /// Closes and disposes the window, connects the plugin again and gives whether the
        /// closed window asked for a new caption.
        /// </summary>
        public bool CloseAndReconnect()
        {
            bool updated = false;
            ((EvvaVo.DbTools.Controls.PluginControlBaseCtrl)Window).CaptionUpdateRequired += delegate { updated = true; };
            Window.Close();
            Window.Dispose();
            ((PluginBase)Plugin).Connection = ((PluginBase)Plugin).Connection;
            Plugin.Close();
            return updated;
        }

        /// <summary>
        /// One tick whose load the Stop button interrupts, or that ends while the window is disabled
        /// as a modal dialog leaves it; gives whether the timer runs once the load has ended.
        /// </summary>
        public bool LoadEnds(bool pressStop)
        {
            Window.GetType().GetMethod("timerGetOnlineStatistics_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Window, new object[] { null, null });
            if (pressStop) Click("btnStop");
            else Window.Enabled = false;
            Thread load = (Thread)Field(Window, "_thread");
            while (load.IsAlive)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Application.DoEvents();
            Window.Enabled = true;
            return ((System.Windows.Forms.Timer)Field(Window, "timerGetOnlineStatistics")).Enabled;
        }

        public void Close()
        {
            Window.Close();
            Plugin.Close();
        }
    }
}
