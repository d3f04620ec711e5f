/*
 * Checks AnalysisServicesClient against the server reached through Olap. One test lists databases,
 * fills their cubes and dimensions and reads discover rowsets, which Rowset turns into DataTables.
 * The other two create server traces: one follows a trace's state through pause, start, stop and
 * delete, and reads the stored definition back through a second Server connection; the other
 * builds a trace that keeps a repository connection. Each trace id gets a fresh Guid suffix, so
 * traces left on the server by other runs cannot clash, and each trace test deletes the traces it
 * created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Server = Microsoft.AnalysisServices.Server;
using Xunit;
using Zalbemex.TraceAnalyzer.BI.Common;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Tests
{
    public class AnalysisServicesClientTests : TraceTestsBase
    {
        /// <summary>
        /// Loads the XML that a discover call returns into a new DataTable through ReadXml, so the
        /// tests can count rows and read columns by name.
        /// </summary>
        static DataTable Rowset(System.Xml.XmlReader reader)
        {
            DataTable table = new DataTable();
            table.ReadXml(reader);
            return table;
        }

        [Fact]
        public void ListsDatabasesWithCubesAndDimensionsAndDiscoversThem()
        {
            AnalysisServicesClient client = new AnalysisServicesClient(Olap);
            // Single throws if "Sales DW" is missing or listed twice, so this line also checks
            // that the database appears exactly once.
            Database sales = client.GetDatabases().Single(d => d.ID == "Sales DW");
            client.FillCubes(sales);
            client.FillDimensions(sales);
            // Assert.Equal on sequences compares order as well as content, so the cubes and
            // dimensions must come back in exactly this order.
            Assert.Equal(new[] { "Sales", "Inventory" }, sales.Cubes.Select(c => c.Name));
            Assert.Equal(new[] { "Customer", "Product", "Date" }, sales.Dimensions.Select(d => d.Name));

            Assert.Equal("Sales", Rowset(client.GetDiscover("Sales")).Rows.Cast<DataRow>().Single()["CUBE_NAME"]);
            // Asks for the dimensions of the Inventory cube and expects one row for each of its
            // three dimensions.
            Assert.Equal(3, Rowset(client.GetDiscover("Inventory", DiscoverObjectType.Dimension)).Rows.Count);
            // With no object name and the ServerProperties type, the rowset describes the server
            // itself; DbmsVersion must match the version string exactly.
            DataTable properties = Rowset(client.GetDiscover(null, DiscoverObjectType.ServerProperties));
            Assert.Contains(properties.Rows.Cast<DataRow>(), r => (string)r["PropertyName"] == "DbmsVersion" && (string)r["Value"] == "10.0.1600.22");
        }

        [Fact]
        public void ServerTraceTakesTheOptionsEventsAndColumnsAndReportsItsState()
        {
            AnalysisServicesClient client = new AnalysisServicesClient(Olap, SqlAnalysisServicesTraceSchema.Default);
            string logFile = Path.Combine(Folder, "now.trc");
            // NoSuchEvent and NoSuchColumn are asked for on purpose: the check below expects only
            // QueryBegin and QueryEnd on the server, so unknown names are dropped rather than
            // making creation fail.
            TraceStartOptions options = Options(logFile, "QueryBegin", "NoSuchEvent", "QueryEnd");
            options.TraceEvents["QueryBegin"].Add("NoSuchColumn");
            string id = "now" + Guid.NewGuid().ToString("N");

            ITrace trace = client.CreateServerTrace(id, logFile, options);
            Assert.Equal(TraceState.Active, trace.TraceState);
            Assert.Same(Olap, trace.ServerConnection);
            // A separate connection with its own Application Name reads the trace as the server
            // stores it, not as the client object remembers it.
            Server view = new Server();
            view.Connect("Data Source=" + StandIns.AnalysisServices + ";Application Name=View");
            Microsoft.AnalysisServices.Trace serverTrace = view.Traces.Find(id);
            Assert.Equal(new[] { "QueryBegin", "QueryEnd" }, serverTrace.Events.Select(e => e.EventID.ToString()));
            Assert.Equal(4, serverTrace.Events[0].Columns.Count);
            Assert.Equal(logFile, serverTrace.LogFileName);

            OtherClientQueries(1);
            // Until takes the condition as a lambda, so the file is tested afresh on each try
            // rather than read once.
            Assert.True(Until(() => File.Exists(logFile) && File.ReadAllText(logFile).Contains("SELECT {} ON 0 FROM [Sales]")));
            Assert.Equal(TraceState.Active, client.GetTraceState(id));
            client.PauseTrace(id);
            // A paused trace reads as Stopped, so GetTraceState cannot tell pausing apart from
            // stopping.
            Assert.Equal(TraceState.Stopped, client.GetTraceState(id));
            client.StartTrace(id);
            client.StopTrace(id);
            Assert.Equal(TraceState.Stopped, client.GetTraceState(id));

            TraceStartOptions later = Options(Path.Combine(Folder, "later.trc"), "QueryBegin");
            // A start time one hour ahead makes creation report Starting, while the server reports
            // the trace as Stopped until that time comes.
            later.StartTime = DateTime.Now.AddHours(1);
            string laterId = "later" + Guid.NewGuid().ToString("N");
            Assert.Equal(TraceState.Starting, client.CreateServerTrace(laterId, later.TraceFileName, later).TraceState);
            Assert.Equal(TraceState.Stopped, client.GetTraceState(laterId));
            // Subset rather than Equal, because other traces may already exist on the server.
            Assert.Subset(new HashSet<string>(client.GetServerTraces().Select(t => t.ID)), new HashSet<string> { id, laterId });

            client.DeleteTrace(id);
            // After deletion the state becomes Unknown and GetServerTrace gives null instead of
            // throwing.
            Assert.Equal(TraceState.Unknown, client.GetTraceState(id));
            Assert.Null(client.GetServerTrace(id));
            client.DeleteTrace(laterId);
        }

        [Fact]
        public void ServerTraceForARepositoryKeepsTheConnectionAndNoLogFile()
        {
            AnalysisServicesClient client = new AnalysisServicesClient(Olap, SqlAnalysisServicesTraceSchema.Default);
            Zalbemex.DbTools.Common.RecentConnection repository = new Zalbemex.DbTools.Common.RecentConnection { ServerName = StandIns.SqlServer };
            string id = "repo" + Guid.NewGuid().ToString("N");
            // The options carry no file name; the server trace then reports an empty LogFileName,
            // not null, and the trace keeps the very repository object it was given.
            ITrace trace = client.CreateServerTrace(id, repository, Options(null, "QueryBegin"));
            Assert.Same(repository, trace.RepositoryConnection);
            Assert.Equal(string.Empty, client.GetServerTrace(id).LogFileName);
            client.DeleteTrace(id);
        }
    }
}
