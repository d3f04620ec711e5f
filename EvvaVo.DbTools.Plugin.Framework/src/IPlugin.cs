using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalbemex.DbTools.Common;
using System.Data;
using System.Data.SqlClient;

namespace EvvaVo.DbTools.Plugin.Framework
{
    /// <summary>
    /// Base plugin interface
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Displayed name for plugin
        /// </summary>
        string DisplayName
        {
            get;
        }

        /// <summary>
        /// Typically the first method called after instance creation
        /// </summary>
        void Init();
        
        /// <summary>
        /// Inits the specified connection.
        /// </summary>
        /// <param name="connection">Connection to the server.</param>
        void Init(RecentConnection connection);

        /// <summary>
        /// Determines whether the specified conn is activated.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the specified conn is activated; otherwise, <c>false</c>.
        /// </returns>
        bool Activated();

        /// <summary>
        /// Typically the last method called
        /// </summary>
        void Close();

        /// <summary>
        /// Gets the window to be embedded into host
        /// </summary>
        /// <returns></returns>
        Control GetWindow();

        /// <summary>
        /// Returns the type for plugin
        /// </summary>
        PluginTypes PluginType
        {
            get;
        }

        /// <summary>
        /// Initializes the plugin with the server connection object
        /// </summary>
        RecentConnection Connection
        {
            get; set;
        }

        /// <summary>
        /// Gets the name of the file if plugin hosting XML data.
        /// </summary>
        /// <value>The name of the file.</value>
        string FileName
        {
            get; set;
        }

        /// <summary>
        /// Gets the native connection. Should be used after plugin is connected.
        /// </summary>
        /// <value>The native connection.</value>
        IDbConnection NativeConnection
        {
            get;
        }

        /// <summary>
        /// Occurs when [connected].
        /// </summary>
        event EventHandler Connected;

        /// <summary>
        /// Returns the factory
        /// </summary>
        IPluginFactory PluginFactory
        {
            get;
        }

        /// <summary>
        /// Determines whether the specified confirm can close.
        /// </summary>
        /// <param name="confirm">if set to <c>true</c> [confirm].</param>
        /// <returns>
        /// 	<c>true</c> if can close; otherwise, <c>false</c>.
        /// </returns>
        bool CanClose(bool confirm);
        
        /// <summary>
        /// Gets the server informational panel
        /// </summary>
        /// <returns></returns>
        Control GetServerInformationalPanel();                

        /// <summary>
        /// Uninstalls the plugin from SQL Server
        /// </summary>
        /// <param name="showWarning">if set to <c>true</c> [show warning].</param>
        /// <param name="showErrors">if set to <c>true</c> [show errors].</param>
        void DeinstallUI(bool showWarning, bool showErrors);

        /// <summary>
        /// Gets the database services.
        /// </summary>
        /// <value>The database services.</value>
        IDatabaseServices DatabaseServices
        {
            get;
        }

        /// <summary>
        /// Gets the application services.
        /// </summary>
        /// <value>The application services.</value>
        IApplicationServices ApplicationServices
        {
            get;
        }

        /// <summary>
        /// Gets the exceptions.
        /// </summary>
        /// <value>The exceptions.</value>
        List<Exception> Exceptions
        {
            get;
        }

        /// <summary>
        /// Gets the non-critical exceptions.
        /// </summary>
        /// <value>The non critical exceptions.</value>
        List<Exception> NonCriticalExceptions
        {
            get;
        }

        Dictionary<string, object> Parameters
        {
            get;
        }

        void ShowModal();

        /// <summary>
        /// Determines whether [is sys admin server role].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is sys admin server role]; otherwise, <c>false</c>.
        /// </returns>
        bool IsSysAdminServerRole();

        void SetData(string name, object value);

        /// <summary>
        /// Gets the custom commands.
        /// </summary>
        /// <value>The custom commands.</value>
        List<UICommand> CustomCommands
        {
            get;
        }

        void SendReport();

    }

}
