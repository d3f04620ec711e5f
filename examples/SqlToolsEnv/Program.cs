// Example: the host's part for the plugins, as the DbTools host program does it. It loads the
// plugins beside it, opens the first for the server on its command line (default localhost;
// the SQL Server and Analysis Services stand-ins serve it) and shows its window. With database
// names after the server, it runs BrokerManager over the plugin instead and prints each
// database's broker state before and after.
// Usage: SqlToolsEnv.exe [server [database ...]]
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using EvvaVo.DbTools.Plugin.Framework;
using EvvaVo.DbTools.Plugin.SqlClientTools;
using Zalbemex.DbTools.Common;

namespace SqlToolsEnv
{
    public static class Program
    {
        /// <summary>
        /// WinForms needs a single-threaded apartment on the thread that runs its windows.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The server defaults to localhost when there are no arguments.
            RecentConnection connection = new RecentConnection { ServerName = args.Length > 0 ? args[0] : "localhost", UserName = "sa", Password = string.Empty };
            IPlugin plugin = OpenPlugin(connection);
            if (args.Length > 1)
            {
                // Every argument after the server is a database name, so "srv db1 db2" gives a
                // two-element array holding db1 and db2.
                string[] databases = new string[args.Length - 1];
                Array.Copy(args, 1, databases, 0, databases.Length);
                // The after states are printed in finally, so they appear even when InstallBroker
                // throws; the exception still propagates afterwards.
                PrintBrokerStates(plugin, databases, "before");
                try
                {
                    new BrokerManager(plugin).InstallBroker(databases);
                }
                finally
                {
                    PrintBrokerStates(plugin, databases, "after");
                }
                // The broker path ends here without creating any window.
                return;
            }
            Application.EnableVisualStyles();
            Control window = plugin.GetWindow();
            Form form = window as Form;
            // A plugin window that is only a control is docked to fill a new form titled with the
            // plugin's display name.
            if (form == null)
            {
                form = new Form { Text = plugin.DisplayName, Width = 1000, Height = 700 };
                window.Dock = DockStyle.Fill;
                form.Controls.Add(window);
            }
            // The plugin is closed once its form has closed.
            form.FormClosed += delegate { plugin.Close(); };
            Application.Run(form);
        }

        /// <summary>
        /// Loads the plugins beside the host and opens the first for the connection.
        /// </summary>
        public static IPlugin OpenPlugin(RecentConnection connection)
        {
            // Only the first factory found is used, so the order in which the loader finds plugins
            // decides which one opens.
            PluginLoader loader = new PluginLoader("*.dll");
            if (loader.PluginFactories.Count == 0)
                throw new ApplicationException("No plugin found in " + AppDomain.CurrentDomain.BaseDirectory);
            IPlugin plugin = loader.PluginFactories[0].CreatePluginInstance(connection);
            // The plugin is initialized with the same connection it was created for before
            // anything uses it.
            plugin.Init(connection);
            return plugin;
        }

        static void PrintBrokerStates(IPlugin plugin, string[] databases, string when)
        {
            foreach (string database in databases)
            {
                // The name goes in as a parameter; db_id gives NULL for an unknown name, no row
                // matches, and the line reads "no such database".
                DataTable state = plugin.DatabaseServices.ExecuteSql(plugin.Connection,
                    "select is_broker_enabled from sys.databases where database_id = db_id(@name)", new[] { "@name" }, new object[] { database });
                // is_broker_enabled is a bit column, which SqlClient returns as a bool, so the
                // direct cast holds.
                Console.WriteLine(database + " " + when + ": " + (state.Rows.Count == 0 ? "no such database" : "broker " + ((bool)state.Rows[0][0] ? "enabled" : "disabled")));
            }
        }
    }

    /// <summary>
    /// The host's application services; only what the plugins reach works.
    /// </summary>
    public class HostApplicationServices : IApplicationServices
    {
        public RecentConnection ConnectToTheServer() { throw new NotImplementedException(); }
        public RecentConnection ConnectToTheServer(RecentConnection connection) { throw new NotImplementedException(); }
        public RecentConnection ConnectToDatabase() { throw new NotImplementedException(); }
        public IPlugin OpenPlugin(Guid pluginId, RecentConnection conn) { throw new NotImplementedException(); }
        public void ClosePlugin(IPlugin plugin, bool confirm) { plugin.Close(); }
        /// <summary>
        /// Callers asking for a progress dialog get null.
        /// </summary>
        public IProgressDialog ProgressForm { get { return null; } }
        public void RefreshPlugins() { }
        /// <summary>
        /// Each read creates a new PluginLoader and scans the folder again.
        /// </summary>
        public List<IPluginFactory> PluginFactories { get { return new PluginLoader("*.dll").PluginFactories; } }
        public void LOG_WriteFatal(Exception ex) { Console.Error.WriteLine(ex); }
        /// <summary>
        /// The form is shown as an ordinary top-level window, and the ribbon control is not used.
        /// </summary>
        public void ShowAsMdiChild(Form form, Control formRibbon) { form.Show(); }

        public void ShowExceptionDialog(List<Exception> exceptions, string caption, string statusText)
        {
            // The status text comes first, then each exception's message on its own line.
            MessageBox.Show(statusText + Environment.NewLine + string.Join(Environment.NewLine, exceptions.ConvertAll(e => e.Message)), caption);
        }
    }

    /// <summary>
    /// The host's database services over SqlClient, against the connection's server.
    /// </summary>
    public class HostDatabaseServices : IDatabaseServices
    {
        public string GetConnectionString(RecentConnection conn)
        {
            return Server.GetConnectionString(conn);
        }

        public DataTable ExecuteSql(RecentConnection conn, string sql)
        {
            // No parameters and a 30-second timeout.
            return ExecuteSql(conn, sql, new string[0], new object[0], 30);
        }

        public DataTable ExecuteSql(RecentConnection conn, string sql, string[] paramNames, object[] paramValues)
        {
            return ExecuteSql(conn, sql, paramNames, paramValues, 30);
        }

        public DataTable ExecuteSql(RecentConnection conn, string sql, string[] paramNames, object[] paramValues, int commandTimeout)
        {
            using (SqlConnection connection = new SqlConnection(GetConnectionString(conn)))
            using (SqlCommand command = new SqlCommand(sql, connection) { CommandTimeout = commandTimeout })
            {
                // Names and values are paired by index, so paramValues must be at least as long as
                // paramNames; AddWithValue infers each parameter's type from its value.
                for (int i = 0; i < paramNames.Length; i++)
                    command.Parameters.AddWithValue(paramNames[i], paramValues[i]);
                DataTable table = new DataTable();
                // Fill opens and closes the still closed connection itself, so no explicit Open is
                // needed here, unlike in ExecuteNonQuery.
                new SqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        public int ExecuteNonQuery(RecentConnection conn, string sql)
        {
            using (SqlConnection connection = new SqlConnection(GetConnectionString(conn)))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                // Returns the rows affected, under SqlCommand's default 30-second timeout since
                // none is set.
                return command.ExecuteNonQuery();
            }
        }

        public bool IsSysAdminServerRole(RecentConnection conn)
        {
            // IS_SRVROLEMEMBER gives 1 for a member, so any other result counts as not sysadmin.
            return Convert.ToInt32(ExecuteSql(conn, "select IS_SRVROLEMEMBER('sysadmin')").Rows[0][0]) == 1;
        }

        public bool IsSecurityAdminServerRole(RecentConnection conn)
        {
            return Convert.ToInt32(ExecuteSql(conn, "select IS_SRVROLEMEMBER('securityadmin')").Rows[0][0]) == 1;
        }

        public string[] GetDatabases(RecentConnection conn)
        {
            List<string> names = new List<string>();
            // Names come back in whatever order the server returns them, since the query has no
            // ORDER BY.
            foreach (DataRow row in ExecuteSql(conn, "select name from sys.databases").Rows)
                names.Add((string)row[0]);
            return names.ToArray();
        }

        public bool IsAgentRunning(RecentConnection conn) { throw new NotImplementedException(); }
        public DataSet ExecuteSqlDataSet(RecentConnection conn, string sql) { throw new NotImplementedException(); }
        public IDataReader ExecuteReader(RecentConnection conn, string sql, out IDbConnection outConn) { throw new NotImplementedException(); }
        public IDataReader ExecuteReader(RecentConnection conn, string sql, out IDbConnection outConn, string[] paramNames, object[] paramValues) { throw new NotImplementedException(); }
        public bool PrepareScriptDeployment(RecentConnection conn, string schemaName) { throw new NotImplementedException(); }
        public bool UnprepareScriptDeployment(RecentConnection conn, string schemaName) { throw new NotImplementedException(); }
        public bool HasSchemaSupport(RecentConnection conn) { throw new NotImplementedException(); }
        public int GetServerVersion(RecentConnection conn) { throw new NotImplementedException(); }
        public bool IsDatabaseInUse(RecentConnection conn) { throw new NotImplementedException(); }
        public bool IsDbOwnerForMsdb(RecentConnection conn) { throw new NotImplementedException(); }
    }
}
