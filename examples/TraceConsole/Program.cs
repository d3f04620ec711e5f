// Example: the trace library over an Analysis Services server. It lists the server's databases,
// starts a trace from the Default template (to a log file, or to a repository table on a SQL
// Server), prints the events it receives, then pauses, restarts, stops, lists, saves, loads and
// deletes it. With "background" last, the trace runs in the recorder service.
// Usage: TraceConsole.exe <host:port> <seconds> [<SQL Server data source> <repository database>] [background]
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Tools;

namespace TraceConsole
{
    /// <summary>
    /// Main reads the catalog through AnalysisServicesClient, installs ManagerProvider as
    /// TraceManagers' provider before asking it for this connection's manager, and then drives one
    /// trace through start, pause, restart, stop, save, reload and delete on that manager. The
    /// TraceStartOptions built in Main are the shared state: the trace starts from them, and their
    /// RepositoryConnection decides whether a data adapter is attached and whether Count runs
    /// afterwards. Repository prepares the SQL Server side before the trace starts, and Count later
    /// reads how many rows its table holds.
    /// </summary>
    class ManagerProvider : ITraceManagerProvider
    {
        /// <summary>
        /// Every manager made here is an AnalysisServicesClientTraceManager for the given
        /// connection, with the temporary folder path and the Default schema as its other two
        /// arguments.
        /// </summary>
        public ITraceManager CreateTraceManager(RecentConnection serverConn)
        {
            return new AnalysisServicesClientTraceManager(serverConn, Path.GetTempPath(), SqlAnalysisServicesTraceSchema.Default);
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            // "background" counts only as the last argument; it is cut off so that args[2],
            // args[3] and the Length > 3 test below see only the positional ones, e.g. "srv:2383
            // 30 sqlhost TraceDb background" leaves four.
            bool background = args[args.Length - 1] == "background";
            if (background)
                Array.Resize(ref args, args.Length - 1);
            RecentConnection olap = new RecentConnection { ServerName = args[0] };
            AnalysisServicesClient client = new AnalysisServicesClient(olap, SqlAnalysisServicesTraceSchema.Default);
            foreach (Database database in client.GetDatabases())
            {
                // FillCubes and FillDimensions run on each database before its Cubes and
                // Dimensions lists are joined into the printed line.
                client.FillCubes(database);
                client.FillDimensions(database);
                Console.WriteLine("Database " + database.Name + ": cubes " + string.Join(", ", database.Cubes.ConvertAll(c => c.Name))
                    + "; dimensions " + string.Join(", ", database.Dimensions.ConvertAll(d => d.Name)));
            }

            TraceManagers.TraceManagerProvider = new ManagerProvider();
            ITraceManager manager = TraceManagers.GetTraceManager(olap);
            manager.Load();

            TraceTemplate template = AnalysisServicesTraceTemplates.GetTemplate("Default");
            TraceStartOptions options = new TraceStartOptions();
            options.TraceName = "TraceConsole " + DateTime.Now.ToString("HH:mm:ss");
            options.BackgroundMode = background;
            // Each event gets its own copy of the template's columns, so a later change to one
            // event's list touches neither the other events nor the template.
            foreach (string eventName in template.Events)
                options.TraceEvents.Add(eventName, new List<string>(template.Columns));
            // These eight names are also what CreateTraceDataAdapter receives for a repository
            // trace.
            options.TraceColumns.AddRange(new[] { "EventClass", "EventSubclass", "TextData", "ApplicationName", "NTUserName", "StartTime", "Duration", "CPUTime" });
            // Four positional arguments mean a repository (host, seconds, data source, database);
            // with only two, events go to TraceConsole.trc in the temporary folder.
            if (args.Length > 3)
                options.RepositoryConnection = Repository(args[2], args[3]);
            else
                options.TraceFileName = Path.Combine(Path.GetTempPath(), "TraceConsole.trc");

            ITrace trace = manager.StartNewTrace(options);
            if (options.RepositoryConnection != null)
            {
                DataTable table;
                // The adapter returns its DataTable through the out parameter, and both are
                // attached only after StartNewTrace has returned the trace.
                trace.DataAdapter = WriterHelpers.CreateTraceDataAdapter(options.RepositoryConnection, SqlAnalysisServicesTraceSchema.Default, options.TraceColumns, out table);
                trace.DataTable = table;
            }
            trace.TraceEvent += delegate(object sender, TraceEventArgs e)
            {
                object name, text, application;
                // A missing key leaves its variable null, which string concatenation prints as
                // nothing, so a line can read "  event  from : ".
                e.Data.TryGetValue("EventClassName", out name);
                e.Data.TryGetValue("TextData", out text);
                e.Data.TryGetValue("ApplicationName", out application);
                Console.WriteLine("  event " + name + " from " + application + ": " + text);
            };
            Console.WriteLine("Trace " + trace.ID + " is " + manager.GetTraceState(trace) + "; waiting " + args[1] + " s for events");
            // args[1] is whole seconds, so "30" sleeps 30000 ms while the handler prints; a
            // non-numeric value makes int.Parse throw before the trace is paused.
            Thread.Sleep(int.Parse(args[1]) * 1000);

            manager.PauseTrace(trace);
            Console.WriteLine("Paused: " + manager.GetTraceState(trace));
            manager.StartTrace(trace);
            Console.WriteLine("Restarted: " + manager.GetTraceState(trace));
            manager.StopTrace(trace);
            Console.WriteLine("Stopped: " + manager.GetTraceState(trace) + ", " + trace.RowCount + " events");
            if (options.RepositoryConnection != null)
                Console.WriteLine("Rows in the repository table: " + Count(options.RepositoryConnection));

            foreach (ITrace t in manager.Traces)
                Console.WriteLine("Listed: " + t.ID + " " + t.Name + " " + t.TraceState);
            manager.Save();
            manager.Load();
            // The count is taken after this Load, from the reloaded Traces list.
            Console.WriteLine("Loaded " + manager.Traces.Count + " traces");
            manager.DeleteTrace(trace);
            Console.WriteLine("Deleted; the server now has " + client.GetServerTraces().Count + " traces");
        }

        /// <summary>
        /// Makes the repository database and its trace table, with the schema's columns.
        /// </summary>
        static RecentConnection Repository(string dataSource, string database)
        {
            // Ticks gives a new table name on every run, so tables from earlier runs are left in
            // place and never reused.
            RecentConnection repository = new RecentConnection { ServerName = dataSource, UserName = "sa", DatabaseName = database, TableName = "Trace_" + DateTime.Now.Ticks };
            List<string> columns = new List<string>();
            foreach (ITraceColumnDef column in SqlAnalysisServicesTraceSchema.Default.Columns)
                columns.Add("[" + column.Name + "] " + column.SqlTypeName + " NULL");
            // The first connection goes to master because the repository database may not exist
            // yet.
            using (SqlConnection connection = new SqlConnection("Data Source=" + dataSource + ";User ID=sa;Password=;Initial Catalog=master"))
            {
                connection.Open();
                List<string> databases = new List<string>();
                using (SqlDataReader reader = new SqlCommand("select name from sys.databases", connection).ExecuteReader())
                    while (reader.Read())
                        databases.Add(reader.GetString(0));
                // The database is created only when sys.databases does not list it; doubling ]
                // keeps a name such as a]b inside the brackets as [a]]b].
                if (!databases.Contains(database))
                    new SqlCommand("CREATE DATABASE [" + database.Replace("]", "]]") + "]", connection).ExecuteNonQuery();
                // Switching the open connection makes CREATE TABLE land in the repository
                // database.
                connection.ChangeDatabase(database);
                new SqlCommand("CREATE TABLE [dbo].[" + repository.TableName + "] (" + string.Join(", ", columns) + ")", connection).ExecuteNonQuery();
            }
            return repository;
        }

        static int Count(RecentConnection repository)
        {
            using (SqlConnection connection = new SqlConnection(EvvaVo.DbTools.Plugin.SqlClientTools.Server.GetConnectionString(repository)))
            {
                connection.Open();
                return (int)new SqlCommand("SELECT COUNT(*) FROM [dbo].[" + repository.TableName + "]", connection).ExecuteScalar();
            }
        }
    }
}
