using System.Data;
using System.Data.SqlClient;
using Zalbemex.DbTools.Common;

namespace EvvaVo.DbTools.Plugin.Framework
{
    /// <summary>
    /// Abstract base interface for all database access - available to all the plugins
    /// </summary>
    public interface IDatabaseServices
    {
        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <returns></returns>
        string GetConnectionString(RecentConnection conn);        

        /// <summary>
        /// Determines whether [is agent running].
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <returns>
        /// 	<c>true</c> if [is agent running] [the specified conn]; otherwise, <c>false</c>.
        /// </returns>
        bool IsAgentRunning(RecentConnection conn);

        /// <summary>
        /// Executes the SQL and returns dataset.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <param name="sql">Sql command or procedure to be executed</param>
        DataTable ExecuteSql(RecentConnection conn, string sql);

        /// <summary>
        /// Executes the SQL and returns dataset.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <param name="sql">Sql command or procedure to be executed</param>
        /// <param name="paramNames">The param names.</param>
        /// <param name="paramValues">The param values.</param>
        /// <returns></returns>
        DataTable ExecuteSql(RecentConnection conn, string sql, string[] paramNames, object[] paramValues);

        /// <summary>
        /// Executes the specified conn.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <param name="sql">Sql command or procedure to be executed.</param>
        /// <param name="paramNames">The param names.</param>
        /// <param name="paramValues">The param values.</param>
        /// <param name="commandTimeout">Time in seconds to wait for the command to execute.</param>
        /// <returns></returns>
        DataTable ExecuteSql(RecentConnection conn, string sql, string[] paramNames, object[] paramValues, int commandTimeout);

        /// <summary>
        /// Executes the SQL and returns dataset.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <param name="sql">Sql command or procedure to be executed</param>
        DataSet ExecuteSqlDataSet(RecentConnection conn, string sql);

        /// <summary>
        /// Executes the non query.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <param name="sql">Sql command or procedure to be executed</param>
        /// <returns></returns>
        int ExecuteNonQuery(RecentConnection conn, string sql);

        /// <summary>
        /// Executes the reader.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <param name="sql">Sql command or procedure to be executed</param>
        /// <param name="outConn">The out conn.</param>
        /// <returns></returns>
        IDataReader ExecuteReader(RecentConnection conn, string sql, out IDbConnection outConn);
        
        /// <summary>
        /// Executes the reader.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <param name="sql">Sql command or procedure to be executed</param>
        /// <param name="paramNames">The param names.</param>
        /// <param name="paramValues">The param values.</param>
        /// <returns></returns>
        IDataReader ExecuteReader(RecentConnection conn, string sql, out IDbConnection outConn, string[] paramNames, object[] paramValues);

        /// <summary>
        /// Prepares the script deployment.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <param name="schemaName">Name of the schema.</param>
        /// <returns></returns>
        bool PrepareScriptDeployment(RecentConnection conn, string schemaName);

        /// <summary>
        /// Resets the changes from PrepareScriptDeployment
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <param name="schemaName">Name of the schema.</param>
        /// <returns></returns>
        bool UnprepareScriptDeployment(RecentConnection conn, string schemaName);

        /// <summary>
        /// Determines whether [has schema support].
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <returns>
        /// 	<c>true</c> if [has schema support]; otherwise, <c>false</c>.
        /// </returns>
        bool HasSchemaSupport(RecentConnection conn);

        /// <summary>
        /// Each of these queries runs against the server described by the given connection.
        /// </summary>
        int GetServerVersion(RecentConnection conn);
        string[] GetDatabases(RecentConnection conn);
        bool IsDatabaseInUse(RecentConnection conn);
        bool IsSysAdminServerRole(RecentConnection conn);
        bool IsSecurityAdminServerRole(RecentConnection conn);
        bool IsDbOwnerForMsdb(RecentConnection conn);
    }
}
