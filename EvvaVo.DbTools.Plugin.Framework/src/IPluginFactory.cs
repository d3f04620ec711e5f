using System;
using System.Collections.Generic;
using Zalbemex.DbTools.Common;
using System.Drawing;
using System.Configuration;
using Zalbemex.DbTools.Common.AppSettings;

namespace EvvaVo.DbTools.Plugin.Framework
{
    /// <summary>
    /// Factory for plugins. One factory for all plugin instances. 
    /// </summary>
    public interface IPluginFactory
    {
        /// <summary>
        /// Gets the plugin id.
        /// </summary>
        /// <value>The plugin id.</value>
        Guid PluginId
        {
            get;                        
        }

        /// <summary>
        /// Gets the plugin codename.
        /// </summary>
        /// <value>The plugin codename.</value>
        string PluginCodename
        {
            get;
        }

        string FileCommandNameOpenFile
        {
            get;
        }

        string ServerCommandName
        {
            get;
        }

        string ServerCommandNameInstall
        {
            get;
        }

        string ServerCommandNameOpen
        {
            get;
        }

        string DatabaseCommandName
        {
            get;
        }        

        /// <summary>
        /// Creates the plugin instance.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>Created plugin instance</returns>
        IPlugin CreatePluginInstance(RecentConnection connection);

        /// <summary>
        /// Creates the plugin instance.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="silentMode">if set to <c>true</c> [silent mode].</param>
        /// <returns></returns>
        IPlugin CreatePluginInstance(RecentConnection connection, bool silentMode);

        /// <summary>
        /// Creates the plugin instance.
        /// </summary>
        /// <returns></returns>
        IPlugin CreatePluginInstance();

        /// <summary>
        /// Creates the plugin instance from file.
        /// </summary>
        /// <returns></returns>
        IPlugin CreatePluginInstanceFromFile();
        
        /// <summary>
        /// Occurs when [plugin created].
        /// </summary>
        event EventHandler PluginCreated;

        /// <summary>
        /// Gets the plugin image24 x24.
        /// </summary>
        /// <value>The plugin image24 x24.</value>
        Image PluginImage24x24
        {
            get;
        }

        /// <summary>
        /// Gets the plugin image16 x16.
        /// </summary>
        /// <value>The plugin image16 x16.</value>
        Image PluginImage16x16
        {
            get;
        }

        /// <summary>
        /// Gets the plugin image16 x16 no privileges.
        /// </summary>
        /// <value>The plugin image16 x16 no privileges.</value>
        Image PluginImage16x16NoPrivileges
        {
            get;
        }

        /// <summary>
        /// Gets the name of the settings section.
        /// </summary>
        /// <value>The name of the settings section.</value>
        string SettingsSectionName
        {
            get;
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        ApplicationSettingsBase Settings
        {
            get;
        }               

        /// <summary>
        /// Gets the settings control.
        /// </summary>
        /// <value>The settings control.</value>
        ISettingsUserControl SettingsControl
        {
            get;
        }        

        /// <summary>
        /// Reports only whether the plugin is installed; the next overload also reports missing
        /// privileges.
        /// </summary>
        bool IsPluginInstalled(RecentConnection conn);
        PluginInstalledStatus IsPluginInstalledWithPrivileges(RecentConnection conn);

        /// <summary>
        /// Full license check result; reload and disableUI are left to the implementation to
        /// interpret.
        /// </summary>
        Zalbemex.Licensing.LicenseInfo CheckLicenseWithFullResult(RecentConnection conn, bool reload, bool disableUI);

        /// <summary>
        /// Determines whether [is valid license] [the specified conn].
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <returns>
        /// 	<c>true</c> if [is valid license] [the specified conn]; otherwise, <c>false</c>.
        /// </returns>
        bool CheckLicense(RecentConnection conn);

        /// <summary>
        /// Gets the main icon.
        /// </summary>
        /// <value>The main icon.</value>
        Icon MainIcon
        {
            get;
        }

        /// <summary>
        /// Gets the name of the plugin.
        /// </summary>
        /// <value>The name of the plugin.</value>
        string PluginName
        {
            get;
        }

        void ConfirmLicense(RecentConnection conn);
        void VerifyLicense(RecentConnection conn);
        /// <summary>
        /// Gets the installed instances.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <returns></returns>
        List<IPlugin> GetInstalledInstances(RecentConnection conn);

        /// <summary>
        /// Gets the custom plugin commands.
        /// </summary>
        /// <value>The custom plugin commands.</value>
        List<UICommand> CustomPluginCommands
        {
            get;
        }

    }
}
