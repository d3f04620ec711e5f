using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalbemex.DbTools.Common;

namespace EvvaVo.DbTools.Plugin.Framework
{
    /// <summary>
    /// Abstract base services, that host application must implement
    /// </summary>
    public interface IApplicationServices
    {
        /// <summary>
        /// Connects to the server. In case of failure should
        /// return null;
        /// </summary>
        /// <returns></returns>
        RecentConnection ConnectToTheServer();

        /// <summary>
        /// Connects to the server.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        RecentConnection ConnectToTheServer(RecentConnection connection);

        /// <summary>
        /// Connects to the database.
        /// </summary>
        /// <returns></returns>
        RecentConnection ConnectToDatabase();
        
        /// <summary>
        /// Opens the plugin
        /// </summary>
        /// <param name="pluginId">The plugin id.</param>
        /// <param name="conn">Connection</param>
        /// <returns></returns>
        IPlugin OpenPlugin(Guid pluginId, RecentConnection conn);
        
        /// <summary>
        /// Closes the plugin.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="confirm">if set to <c>true</c> [confirm].</param>
        void ClosePlugin(IPlugin plugin, bool confirm);

        /// <summary>
        /// Shows the exception dialog.
        /// </summary>
        /// <param name="exceptions">The exceptions.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="statusText">The status.</param>
        void ShowExceptionDialog(List<Exception> exceptions, string caption, string statusText);

        /// <summary>
        /// Gets the progress form.
        /// </summary>
        /// <value>The progress form.</value>
        IProgressDialog ProgressForm { get; }        

        /// <summary>
        /// Refreshes the plugins.
        /// </summary>
        void RefreshPlugins();

        /// <summary>
        /// Gets the plugin factories.
        /// </summary>
        /// <value>The plugin factories.</value>
        List<IPluginFactory> PluginFactories { get; }

        /// <summary>
        /// Logs the fatal exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        void LOG_WriteFatal(Exception ex); 

        /// <summary>
        /// Shows Form <paramref name="form"/> as MDI child
        /// </summary>
        /// <param name="form">Window to be shown</param>
        /// <param name="formRibbon">Top form with Ribbon (if is possible)</param>
        void ShowAsMdiChild(Form form, Control formRibbon);
    }
}
