using System.Data.SqlClient;
using Zalbemex.DbTools.Common;

namespace EvvaVo.DbTools.Plugin.SqlClientTools
{
    /// <summary>
    /// Runs monitor scripts on a server.
    /// </summary>
    public class SqlServerServices
    {
        /// <summary>
        /// Puts the script's namespace in place of its %namespace% marks.
        /// </summary>
        public string PrepareScript(RecentConnection conn, string script, string scriptNamespace)
        {
            return script.Replace("%namespace%", scriptNamespace ?? string.Empty);
        }

        public object ExecuteScalar(RecentConnection conn, string sql)
        {
            using (SqlConnection connection = new SqlConnection(Server.GetConnectionString(conn)))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
