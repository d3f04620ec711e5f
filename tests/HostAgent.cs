using System;
using System.Collections.Generic;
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

        public void Close()
        {
            Window.Close();
            Plugin.Close();
        }
    }
}
