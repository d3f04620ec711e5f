using System.Data.SqlClient;
using Zalbemex.DbTools.Common;

namespace EvvaVo.DbTools.Plugin.SqlClientTools
{
    public static class Server
    {
        /// <summary>
        /// A SQL Server connection string for the connection: its login and password, or
        /// integrated security when it has no login.
        /// </summary>
        public static string GetConnectionString(RecentConnection conn)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = conn.ServerName ?? string.Empty;
            if (!string.IsNullOrEmpty(conn.DatabaseName))
                builder.InitialCatalog = conn.DatabaseName;
            builder.IntegratedSecurity = conn.IntegratedSecurity;
            if (!conn.IntegratedSecurity)
            {
                builder.UserID = conn.UserName;
                builder.Password = conn.Password ?? string.Empty;
            }
            return builder.ConnectionString;
        }
    }
}
