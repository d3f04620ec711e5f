/*
 * Shared setup for the trace tests. Each instance gets its own empty temporary folder and a
 * connection to the Sales DW database. Helpers run queries as a separately named client, build
 * trace start options, and create a uniquely named repository table from the trace schema. Others
 * run scalar SQL against that table, count its rows, and poll a condition until it holds or time
 * runs out.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using Microsoft.AnalysisServices;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Tests
{
    /// <summary>
    /// What the trace tests share: the Analysis Services connection, another client whose
    /// commands give events, trace options and a repository table on the SQL Server stand-in.
    /// </summary>
    public abstract class TraceTestsBase
    {
        protected readonly RecentConnection Olap = new RecentConnection { ServerName = StandIns.AnalysisServices, DatabaseName = "Sales DW" };
        /// <summary>
        /// The GUID in "N" form makes the folder name unique per instance, so tests never share or
        /// collide on trace files.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "trace-tests-" + Guid.NewGuid().ToString("N"));

        protected TraceTestsBase()
        {
            // The folder is created here so that every derived test can write trace files into it
            // straight away.
            Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// Runs queries on the Sales cube as another application.
        /// </summary>
        protected static void OtherClientQueries(int count, string application = "OtherApp")
        {
            Server other = new Server();
            // The Application Name in the connection string tags this client's events, so a trace
            // can tell them apart from the test's own connection.
            other.Connect("Data Source=" + StandIns.AnalysisServices + ";Application Name=" + application + ";Initial Catalog=Sales DW");
            for (int i = 0; i < count; i++)
                other.Execute("SELECT {} ON 0 FROM [Sales]");
            other.Disconnect();
        }

        protected static TraceStartOptions Options(string fileName, params string[] events)
        {
            TraceStartOptions options = new TraceStartOptions();
            options.TraceName = "test " + Guid.NewGuid().ToString("N");
            options.TraceFileName = fileName;
            foreach (string e in events)
                options.TraceEvents.Add(e, new List<string> { "TextData", "ApplicationName", "EventSubclass", "StartTime" });
            options.TraceColumns.AddRange(new[] { "EventClass", "EventSubclass", "TextData", "ApplicationName", "StartTime" });
            return options;
        }

        /// <summary>
        /// A new repository table with the schema's columns.
        /// </summary>
        protected static RecentConnection RepositoryTable()
        {
            // The table name gets a fresh GUID, so each call creates a separate table and rows
            // from different tests never mix.
            RecentConnection repository = new RecentConnection { ServerName = StandIns.SqlServer, UserName = "sa", DatabaseName = "master", TableName = "Trace" + Guid.NewGuid().ToString("N") };
            List<string> columns = new List<string>();
            foreach (ITraceColumnDef column in SqlAnalysisServicesTraceSchema.Default.Columns)
                columns.Add("[" + column.Name + "] " + column.SqlTypeName + " NULL");
            Sql(repository, "CREATE TABLE [dbo].[" + repository.TableName + "] (" + string.Join(", ", columns) + ")");
            return repository;
        }

        protected static object Sql(RecentConnection conn, string sql)
        {
            using (SqlConnection connection = new SqlConnection(EvvaVo.DbTools.Plugin.SqlClientTools.Server.GetConnectionString(conn)))
            {
                connection.Open();
                return new SqlCommand(sql, connection).ExecuteScalar();
            }
        }

        protected static int RowsIn(RecentConnection repository)
        {
            // COUNT(*) comes back as an int, so the cast holds, and an empty table gives 0.
            return (int)Sql(repository, "SELECT COUNT(*) FROM [dbo].[" + repository.TableName + "]");
        }

        /// <summary>
        /// Waits up to the given seconds for the condition.
        /// </summary>
        protected static bool Until(Func<bool> condition, int seconds = 5)
        {
            // With the default 5 seconds this polls up to 50 times at 100 ms each; the final call
            // still counts a condition that turns true on the last sleep, and seconds = 0 gives a
            // single check.
            for (int i = 0; i < seconds * 10 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }
    }
}
