/*
 * Describes the OLAP HeartBeat monitoring plugin to the host and makes its instances. Every
 * creation overload ends in the parameterless one, which links the new plugin back to this factory
 * and raises PluginCreated with the plugin as sender. Installation queries report the plugin as
 * installed without touching the server, and licence checks ask LicenseManager for the plugin's
 * codename, the connection argument going unused.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using EvvaVo.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Common.AppSettings;
using Zalbemex.DbTools.Plugins.OLAPHeartBeat.AppSettings;
using Zalbemex.Licensing;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat
{
    /// <summary>
    /// Makes the Monitoring plugin for the host. The plugin installs nothing on the server, so it
    /// always counts as installed; its licence is the licence server's to grant.
    /// </summary>
    public class PluginFactory : IPluginFactory
    {
        private static readonly Guid _pluginId = new Guid("5E0B7C9A-3D44-4C1B-9E7A-0C8D2F6A1B43");
        /// <summary>
        /// The same list is returned by CustomPluginCommands each time, so commands added to it
        /// stay; it starts empty.
        /// </summary>
        private List<UICommand> _commands = new List<UICommand>();

        public event EventHandler PluginCreated;

        public Guid PluginId { get { return _pluginId; } }
        public string PluginCodename { get { return "OLAPHeartBeat"; } }
        public string PluginName { get { return "OLAP HeartBeat"; } }
        public string FileCommandNameOpenFile { get { return string.Empty; } }
        public string ServerCommandName { get { return "Monitoring"; } }
        public string ServerCommandNameInstall { get { return string.Empty; } }
        public string ServerCommandNameOpen { get { return "Open Monitoring"; } }
        public string DatabaseCommandName { get { return string.Empty; } }
        public string SettingsSectionName { get { return "OLAPHeartBeat"; } }
        /// <summary>
        /// The shared default settings instance, the same one OptionsForm edits and saves.
        /// </summary>
        public ApplicationSettingsBase Settings { get { return HeartBeatSettings.Default; } }
        public ISettingsUserControl SettingsControl { get { return null; } }
        /// <summary>
        /// Each read makes a new blank bitmap of the stated size, so every caller gets its own
        /// image.
        /// </summary>
        public Image PluginImage24x24 { get { return new Bitmap(24, 24); } }
        public Image PluginImage16x16 { get { return new Bitmap(16, 16); } }
        public Image PluginImage16x16NoPrivileges { get { return new Bitmap(16, 16); } }
        public Icon MainIcon { get { return null; } }
        public List<UICommand> CustomPluginCommands { get { return _commands; } }

        public IPlugin CreatePluginInstance()
        {
            Plugin plugin = new Plugin();
            // Set before the event, so handlers already see the plugin linked to its factory.
            plugin.PluginFactory = this;
            // Raised only when there are subscribers; the sender is the new plugin, not the
            // factory.
            if (PluginCreated != null)
                PluginCreated(plugin, EventArgs.Empty);
            return plugin;
        }

        public IPlugin CreatePluginInstance(RecentConnection connection)
        {
            // The connection is ignored; instances don't depend on it.
            return CreatePluginInstance();
        }

        public IPlugin CreatePluginInstance(RecentConnection connection, bool silentMode)
        {
            return CreatePluginInstance();
        }

        public IPlugin CreatePluginInstanceFromFile()
        {
            return CreatePluginInstance();
        }

        public bool IsPluginInstalled(RecentConnection conn)
        {
            // No server-side parts exist, so any connection counts as installed.
            return true;
        }

        public PluginInstalledStatus IsPluginInstalledWithPrivileges(RecentConnection conn)
        {
            return PluginInstalledStatus.Installed;
        }

        public List<IPlugin> GetInstalledInstances(RecentConnection conn)
        {
            // A new empty list on each call: no instances are ever reported.
            return new List<IPlugin>();
        }

        /// <summary>
        /// Valid only when the licence server holds a licence for the plugin.
        /// </summary>
        public bool CheckLicense(RecentConnection conn)
        {
            // A licence counts as valid when a property under the codename exists at all, whatever
            // its value.
            return LicenseManager.GetProperty(null, PluginCodename) != null;
        }

        public LicenseInfo CheckLicenseWithFullResult(RecentConnection conn, bool reload, bool disableUI)
        {
            // DisableUI stays as set after this call, so it also governs later licence checks.
            LicenseManager.DisableUI = disableUI;
            // With reload, the licence data is loaded again before the lookup below.
            if (reload)
                LicenseManager.Initialize(false);
            // The as cast gives null both when no licence exists and when the stored property
            // isn't a LicenseInfo.
            return LicenseManager.GetProperty(null, PluginCodename) as LicenseInfo;
        }

        public void ConfirmLicense(RecentConnection conn)
        {
            // Confirming is the same check, throwing when no licence is found.
            VerifyLicense(conn);
        }

        public void VerifyLicense(RecentConnection conn)
        {
            if (!CheckLicense(conn))
                throw new ApplicationException(PluginName + " has no valid licence.");
        }
    }
}
