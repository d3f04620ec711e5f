/*
 * Checks how trace events reach subscribers and the repository, and how schema lookups, templates
 * and the WriterHelpers output behave. The first test starts a trace on the Analysis Services
 * connection and attaches a SqlDataAdapter and DataTable from WriterHelpers. It subscribes to
 * TraceEvent and compares the dictionaries it receives with the rows that land in the repository
 * table. The remaining tests start no trace. They look up templates, column definitions and event
 * classes, and inspect the INSERT command, the table columns and the start record that
 * WriterHelpers builds.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Tools;

namespace Tests
{
    public class TraceEventTests : TraceTestsBase
    {
        [Fact]
        public void AStartedTraceGivesTheServersEventsWithIdsToSubscribersAndTheRepository()
        {
            AnalysisServicesTraceManagerBase manager = new AnalysisServicesTraceManagerBase(Olap, Folder, SqlAnalysisServicesTraceSchema.Default);
            ITrace trace = manager.StartNewTrace(Options(Path.Combine(Folder, "events.trc"), "QueryBegin"));
            RecentConnection repository = RepositoryTable();
            DataTable table;
            // Only EventClass, EventSubclass, TextData and ApplicationName go to the repository,
            // yet subscribers still receive EventClassName, which is not in this list.
            trace.DataAdapter = WriterHelpers.CreateTraceDataAdapter(repository, SqlAnalysisServicesTraceSchema.Default, new List<string> { "EventClass", "EventSubclass", "TextData", "ApplicationName" }, out table);
            trace.DataTable = table;
            List<Dictionary<string, object>> received = new List<Dictionary<string, object>>();
            // The lock guards the list against events delivered concurrently.
            trace.TraceEvent += delegate(object sender, TraceEventArgs e) { lock (received) received.Add(e.Data); };

            // Two queries sent under the tool's own application name and six from the default
            // application make eight QueryBegin events, but only six arrive, all from 'OtherApp',
            // so the tool's own queries are left out.
            OtherClientQueries(2, "Zalbemex.OwnTool");
            OtherClientQueries(6);
            Assert.True(Until(() => received.Count == 6));
            Assert.All(received, e => Assert.Equal("OtherApp", e["ApplicationName"]));
            // EventClass arrives as the number 9, with its lookup name 'QueryBegin' under
            // EventClassName and subclass 0.
            Assert.Equal(9, received[0]["EventClass"]);
            Assert.Equal("QueryBegin", received[0]["EventClassName"]);
            Assert.Equal(0, received[0]["EventSubclass"]);
            // rows reach the repository every five events, the rest when the trace stops
            Assert.True(Until(() => RowsIn(repository) == 5));
            manager.StopTrace(trace);
            Assert.Equal(6, RowsIn(repository));
            // Sql reads back the EventClass stored in the table, so the repository holds the same
            // 9 that subscribers saw.
            Assert.Equal(9, Sql(repository, "SELECT EventClass FROM [dbo].[" + repository.TableName + "]"));
            manager.DeleteTrace(trace);
        }

        [Fact]
        public void TemplatesAreFoundByNameWhateverTheCase()
        {
            // Template names and event names match whatever their case: 'DEFAULT' finds a template
            // and 'sessioninitialize' finds an event in it.
            Assert.True(AnalysisServicesTraceTemplates.GetTemplate("DEFAULT").HasEvent("sessioninitialize"));
            TraceTemplate minimal = AnalysisServicesTraceTemplates.GetTemplate("minimal");
            Assert.True(minimal.HasColumn("TextData"));
            Assert.False(minimal.HasColumn("NTDomainName"));
            Assert.False(minimal.HasEvent("SessionInitialize"));
            // An unknown template name returns null rather than throwing.
            Assert.Null(AnalysisServicesTraceTemplates.GetTemplate("Full"));
            // A null entry in Columns must not make HasColumn(null) true; the null is removed
            // again afterwards so later lookups see the list unchanged.
            minimal.Columns.Add(null);
            Assert.False(minimal.HasColumn(null));
            minimal.Columns.Remove(null);
        }

        [Fact]
        public void SchemaLookupsAndCollectionsFollowTheirRules()
        {
            ITraceColumnDef eventClass = SqlAnalysisServicesTraceSchema.Default.Columns["eventclass"];
            // GetValueByLookup maps an event name to its number regardless of case and spacing, so
            // 'command begin' gives 15 and 'Trace Start' gives 65534; a number that matches no
            // entry gives null.
            Assert.Equal(10, eventClass.GetValueByLookup("QueryEnd"));
            Assert.Equal(65534, eventClass.GetValueByLookup("Trace Start"));
            Assert.Equal(15, eventClass.GetValueByLookup("command begin"));
            Assert.Null(eventClass.GetValueByLookup(12345));
            Assert.Equal("EventClass", eventClass.HeaderText);
            // ToString returns HeaderText; HeaderText is set back to null because Default hands
            // out the same column objects each time, as the Assert.Same below shows.
            eventClass.HeaderText = "Event";
            Assert.Equal("Event", eventClass.ToString());
            eventClass.HeaderText = null;
            // The enum indexer returns the same definition as the name indexer, and an unknown
            // name returns null.
            Assert.Same(eventClass, SqlAnalysisServicesTraceSchema.Default.Columns[TraceColumn.EventClass]);
            Assert.Null(SqlAnalysisServicesTraceSchema.Default.Columns["NoSuchColumn"]);
            Assert.Equal("Query Processing", SqlAnalysisServicesTraceSchema.Default.GetEventCategory("GetDataFromCache"));
            // Events the schema does not know fall into the 'Other' category.
            Assert.Equal("Other", SqlAnalysisServicesTraceSchema.Default.GetEventCategory("NoSuchEvent"));

            EventClassCollection classes = new EventClassCollection();
            classes.Add(10, "first", "");
            // A second Add with id 10 does not replace the first: FindByID(10) still gives
            // 'first', and a missing id gives null.
            classes.Add(10, "second", "");
            Assert.Equal("first", classes.FindByID(10).EventClassName);
            Assert.Null(classes.FindByID(11));
        }

        [Fact]
        public void WriterHelpersInsertTheListedColumnsAndBinaryDataAndMakeTheStartRecord()
        {
            RecentConnection repository = new RecentConnection { ServerName = StandIns.SqlServer, TableName = "T" };
            DataTable table;
            System.Data.SqlClient.SqlDataAdapter adapter = WriterHelpers.CreateTraceDataAdapter(repository, SqlAnalysisServicesTraceSchema.Default,
                new List<string> { "EventClass", "TextData", "RowNumber" }, out table);
            // RowNumber is dropped from the listed columns and BinaryData is appended last, so
            // three names in become [EventClass], [TextData], [BinaryData] under [dbo].[T].
            Assert.Equal("INSERT [dbo].[T] ([EventClass], [TextData], [BinaryData]) VALUES (@EventClass, @TextData, @BinaryData)", adapter.InsertCommand.CommandText);
            adapter = WriterHelpers.CreateTraceDataAdapter(repository, SqlAnalysisServicesTraceSchema.Default,
                new List<string> { "EventClass", "RowNumber", "TextData" }, out table);
            // Putting RowNumber in the middle gives the same command, and the DataTable gets the
            // same three columns in that order, with BinaryData typed as byte[].
            Assert.Equal("INSERT [dbo].[T] ([EventClass], [TextData], [BinaryData]) VALUES (@EventClass, @TextData, @BinaryData)", adapter.InsertCommand.CommandText);
            Assert.Equal(new[] { "EventClass", "TextData", "BinaryData" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(byte[]), table.Columns["BinaryData"].DataType);

            // The start record carries EventClass 65534, the number 'Trace Start' looks up to, and
            // a BinaryData header that holds the server name as UTF-16 text.
            DataRow start = WriterHelpers.CreateTraceStartRecord(table, SqlAnalysisServicesTraceSchema.Default, "srv01", SqlTraceVersion.SqlServer2008);
            Assert.Equal(65534, start["EventClass"]);
            byte[] header = (byte[])start["BinaryData"];
            Assert.Equal(10, header[390]);
            Assert.Contains("srv01", System.Text.Encoding.Unicode.GetString(header));
            // Byte 390 of the header is 10 for SqlServer2008 and 8 for SqlServer2000.
            Assert.Equal(8, ((byte[])WriterHelpers.CreateTraceStartRecord(table, SqlAnalysisServicesTraceSchema.Default, "srv01", SqlTraceVersion.SqlServer2000)["BinaryData"])[390]);
        }
    }
}
