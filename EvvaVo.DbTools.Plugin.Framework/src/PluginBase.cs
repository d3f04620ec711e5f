using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Zalbemex.DbTools.Common;
using System.Data.SqlClient;

namespace EvvaVo.DbTools.Plugin.Framework
{
    /// <summary>
    /// Abstract base class for plugins
    /// </summary>
    public abstract class PluginBase : IPlugin
    {

        #region private member fields...
        private IDatabaseServices _dbServices;
        private IApplicationServices _appServices;
        private RecentConnection _connection;
        private SqlConnection _sqlConn = null;
        private IPluginFactory _factory;
        private List<Exception> _exceptions = new List<Exception>();
        private List<Exception> _nonCriticalExceptions = new List<Exception>();        
        private Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private List<UICommand> _customCommands = new List<UICommand>();
        private string _fileName = string.Empty; 

        public event EventHandler Connected;
        #endregion

        public abstract Control GetWindow();
        public abstract Control GetServerInformationalPanel();        
        public abstract void DeinstallUI(bool showWarning, bool showErrors);

        public virtual bool CanClose(bool confirm)
        {
            return true;
        }
        public virtual bool Activated()
        {
            return true;
        }
        public virtual PluginTypes PluginType
        {
            get
            {
                return PluginTypes.ServerAnalysis;
            }
        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public virtual void Init()
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="conn">The conn.</param>
        public virtual void Init(RecentConnection conn)
        {
            // Goes through the Connection setter, so Init opens a native connection and raises
            // Connected.
            Connection = conn;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public virtual void Close()
        {
            // Only closes the native connection and never disposes it; it stays null if no
            // connection was ever set.
            if (_sqlConn != null)
            {
                _sqlConn.Close();
            }
        }      

        /// <summary>
        /// Gets or sets the connection; setting it opens the native connection.
        /// </summary>
        /// <value>The connection.</value>
        public RecentConnection Connection
        {
            get 
            {
                return _connection;
            }
            // Each assignment closes the previous SqlConnection and opens a new one.
            set
            {
                _connection = value;
                if (_sqlConn != null)
                    _sqlConn.Close();
                // A null value is passed on to GetConnectionString as is, and a failed Open throws
                // before Connected or OnConnected run.
                _sqlConn = new SqlConnection(DatabaseServices.GetConnectionString(_connection));
                _sqlConn.Open();
                // Subscribers are notified before the OnConnected override runs.
                if (Connected != null)
                {
                    Connected(this, EventArgs.Empty);
                }
                OnConnected();
            }
        }

        /// <summary>
        /// Gets the name of the file if plugin hosting XML data.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is data XML.
        /// </summary>
        /// <value><c>true</c> if this instance is data XML; otherwise, <c>false</c>.</value>
        public bool IsDataXML
        {
            // A null FileName also counts as XML data, because only the empty string compares
            // equal.
            get { return FileName != string.Empty; }
        }

        /// <summary>
        /// After connecting to preserve resources.
        /// </summary>
        /// <value>Native Connection.</value>
        public IDbConnection NativeConnection
        {
            get
            {
                // Null until a connection has been set, even though a previous native connection
                // may still exist.
                if (_connection == null)
                {
                    return null;
                }
                return _sqlConn;
            }
        }

        /// <summary>
        /// Gets the factory.
        /// </summary>
        /// <value>The factory.</value>
        public IPluginFactory PluginFactory
        {
            get { return _factory; }
            set { _factory = value; }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public virtual string DisplayName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Called when [connected].
        /// </summary>
        protected virtual void OnConnected()
        {
        }

        /// <summary>
        /// Resolved lazily on first use and cached; throws if the host assembly has no
        /// implementation.
        /// </summary>
        public virtual IDatabaseServices DatabaseServices
        {
            get
            {
                if (_dbServices == null)
                {
                    // Uses the static locator class, qualified in full because this property has
                    // the same name as that class.
                    _dbServices = (IDatabaseServices)
                        global::EvvaVo.DbTools.Plugin.Framework.ApplicationServices.GetService(typeof(IDatabaseServices));

                    if (_dbServices == null)
                    {
                        throw new ApplicationException(
                            "IDatabaseServices interface not imlpemented by host environment.");
                    }
                }
                return _dbServices;
            }
        }

        public IApplicationServices ApplicationServices
        {
            get
            {
                if (_appServices == null)
                {
                    _appServices = (IApplicationServices)
                        global::EvvaVo.DbTools.Plugin.Framework.ApplicationServices.GetService(typeof(IApplicationServices));

                    if (_appServices == null)
                    {
                        throw new ApplicationException(
                            "IApplicationServices interface not imlpemented by host environment.");
                    }
                }
                return _appServices;
            }
        }

        /// <summary>
        /// Gets the exceptions.
        /// </summary>
        /// <value>The exceptions.</value>
        public List<Exception> Exceptions
        {
            get 
            {
                return _exceptions;
            }
        }

        /// <summary>
        /// Gets the non-critical exceptions.
        /// </summary>
        /// <value>The non critical exceptions.</value>
        public List<Exception> NonCriticalExceptions
        {
            get
            {
                return _nonCriticalExceptions;
            }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public Dictionary<string, object> Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Shows the modal.
        /// </summary>
        public virtual void ShowModal()
        {
        }

        /// <summary>
        /// Determines whether [is sys admin server role].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is sys admin server role]; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsSysAdminServerRole()
        {
            // Uses the current Connection, so it needs one to have been set first.
            return DatabaseServices.IsSysAdminServerRole(Connection);
        }

        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public virtual void SetData(string name, object value)
        {
        }

        /// <summary>
        /// Gets the custom commands.
        /// </summary>
        /// <value>The custom commands.</value>
        public virtual List<UICommand> CustomCommands
        {
            get
            {
                return _customCommands;
            }
        }

        /// <summary>
        /// Sends the report.
        /// </summary>
        public virtual void SendReport()
        {
        }

    }
}
