/*
 * Turns on SQL Server Service Broker for the given databases over the plugin's connection. It
 * first reads the database's flag from sys.databases and runs ALTER DATABASE only when that flag
 * is off.
 */
using System;
using System.Data;
using EvvaVo.DbTools.Plugin.Framework;

namespace EvvaVo.DbTools.Plugin.SqlClientTools
{
	public class BrokerManager
	{
		const string SQL_IS_MSGBROKER_ENABLED = "select is_broker_enabled from sys.databases where database_id = db_id('%dbname%')";
		const string SQL_ENABLE_MSGBROKER = "ALTER DATABASE [%dbname%] SET ENABLE_BROKER";

		IPlugin _plugin;

		public BrokerManager(IPlugin plugin)
		{
			_plugin = plugin;
		}

		public void InstallBroker(string[] databases)
		{
			for (int i=0; i<databases.Length; i++)
			{
				InstallBroker(databases[i]);
			}
		}

		internal bool IsBrokerEnabled(string dbName)
		{
			// Single quotes are doubled so the name stays inside the string literal, and null
			// becomes empty.
			DataTable dt = _plugin.DatabaseServices.ExecuteSql(_plugin.Connection, SQL_IS_MSGBROKER_ENABLED.Replace("%dbname%",(dbName ?? "").Replace("'", "''")));
			// An unknown name returns no rows, so this indexing throws.
			return (bool)dt.Rows[0][0];
		}

		public void InstallBroker(string dbName)
		{
			if (!IsBrokerEnabled(dbName))
			{
				// Closing brackets are doubled so the name stays inside the bracketed identifier.
				_plugin.DatabaseServices.ExecuteNonQuery(_plugin.Connection, SQL_ENABLE_MSGBROKER.Replace("%dbname%",(dbName ?? "").Replace("]", "]]")));
			}
		}
	}
}
