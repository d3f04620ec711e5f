/*
 * Tests the trace managers: where a new trace is sent, how traces are started, paused, stopped,
 * detached and deleted, and how the list of traces is saved to and loaded from
 * '<ServerName>_Traces.xml' in Folder. It also covers the static TraceManagers registry and the
 * grouping of traces into time ranges. Each test builds its own manager on the shared Olap
 * connection and deletes the traces it started on the server, so later tests begin without them.
 * Trace ids change only once a second, so a test that starts two traces calls NextSecond in
 * between, or the second id could repeat the first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Tools;

namespace Tests
{
    public class TraceManagerTests : TraceTestsBase
    {
        AnalysisServicesTraceManagerBase Manager()
        {
            return new AnalysisServicesTraceManagerBase(Olap, Folder, SqlAnalysisServicesTraceSchema.Default);
        }

        /// <summary>
        /// Sleeps until the next whole second; at 12:00:00.300 it sleeps 700 ms.
        /// </summary>
        static void NextSecond()
        {
            // trace ids are made of the time to the second
            Thread.Sleep(1000 - DateTime.Now.Millisecond);
        }

        [Fact]
        public void StartNewTraceTakesTheRepositoryFirstThenTheFileElseFails()
        {
            AnalysisServicesTraceManagerBase manager = Manager();
            TraceStartOptions options = Options(Path.Combine(Folder, "a.trc"), "QueryBegin");
            options.RepositoryConnection = new RecentConnection { ServerName = StandIns.SqlServer };
            // With both a repository and a file set, the repository wins: the trace keeps the very
            // same RecentConnection object and its LogFileName is empty.
            ITrace toRepository = manager.StartNewTrace(options);
            Assert.Same(options.RepositoryConnection, toRepository.RepositoryConnection);
            Assert.Equal(string.Empty, toRepository.LogFileName);

            NextSecond();
            options.RepositoryConnection = null;
            ITrace toFile = manager.StartNewTrace(options);
            // With the repository cleared the file name is used, and the manager now lists both
            // traces.
            Assert.Equal(options.TraceFileName, toFile.LogFileName);
            Assert.Equal(2, manager.Traces.Count);

            options.TraceFileName = null;
            // With neither a repository nor a file, StartNewTrace throws ApplicationException.
            Assert.Throws<ApplicationException>(() => manager.StartNewTrace(options));
            manager.DeleteTrace(toRepository);
            manager.DeleteTrace(toFile);
        }

        [Fact]
        public void StartStopAndPauseThroughTheManager()
        {
            AnalysisServicesTraceManagerBase manager = Manager();
            ITrace trace = manager.StartNewTrace(Options(Path.Combine(Folder, "b.trc"), "QueryBegin"));
            RecentConnection repository = RepositoryTable();
            DataTable table;
            // Attaching the adapter and table makes rows collect in memory: two rows reach the
            // table while the repository still has none, and StopTrace then writes the two.
            trace.DataAdapter = WriterHelpers.CreateTraceDataAdapter(repository, SqlAnalysisServicesTraceSchema.Default, new List<string> { "EventClass", "TextData" }, out table);
            trace.DataTable = table;

            manager.PauseTrace(trace);
            Assert.Equal(TraceState.Stopped, manager.GetTraceState(trace.ID));
            DateTime started = trace.StartTime;
            // StartTrace by id after a pause resumes the same trace, so StartTime keeps its
            // original value.
            manager.StartTrace(trace.ID);
            Assert.Equal(started, trace.StartTime);
            Assert.Equal(TraceState.Active, manager.GetTraceState(trace));

            OtherClientQueries(2);
            Assert.True(Until(() => table.Rows.Count == 2));
            Assert.Equal(0, RowsIn(repository));
            manager.StopTrace(trace.ID);
            // StopTrace sets EndTime after the start and no later than now.
            Assert.True(trace.EndTime <= DateTime.Now && trace.EndTime > started);
            Assert.Equal(2, RowsIn(repository));
            Assert.Equal(TraceState.Stopped, manager.GetTraceState(trace));
            // An unknown id gives TraceState.None rather than throwing.
            Assert.Equal(TraceState.None, manager.GetTraceState("no such id"));
            manager.DeleteTrace(trace);
        }

        [Fact]
        public void AStateQueryReadsTheServersStateAfterItsStopTime()
        {
            AnalysisServicesTraceManagerBase manager = Manager();
            TraceStartOptions options = Options(Path.Combine(Folder, "g.trc"), "QueryBegin");
            // With EndTime one second ahead the trace reports Active at first; after 1.5 s and one
            // more query the manager reports Stopped, which it reads from the server.
            options.EndTime = DateTime.Now.AddSeconds(1);
            ITrace trace = manager.StartNewTrace(options);
            Assert.Equal(TraceState.Active, manager.GetTraceState(trace));
            Thread.Sleep(1500);
            OtherClientQueries(1);
            Assert.Equal(TraceState.Stopped, manager.GetTraceState(trace));
            manager.DeleteTrace(trace);
        }

        [Fact]
        public void DeletesAndDetachesTracesAndGivesTheirProperties()
        {
            AnalysisServicesTraceManagerBase manager = Manager();
            ITrace kept = manager.StartNewTrace(Options(Path.Combine(Folder, "c.trc"), "QueryBegin", "QueryEnd"));
            kept.TraceEvent += new Zalbemex.TraceAnalyzer.Common.TraceManagement.TraceEventHandler(delegate { });
            OtherClientQueries(1);
            // One query gives a QueryBegin and a QueryEnd, so RowCount reaches 2.
            Assert.True(Until(() => kept.RowCount == 2));
            // Lookup by id ignores case, so the upper-cased id still finds the trace.
            TraceProperties properties = manager.GetTraceProperties(kept.ID.ToUpperInvariant());
            Assert.Equal(kept.ID, properties.ID);
            Assert.Equal(TraceState.Active, properties.State);
            Assert.Equal(2, properties.RowCount);
            Assert.Null(new TraceProperties().ID);
            // An unknown id gives an empty TraceProperties whose ID is null, like a new instance.
            Assert.Null(manager.GetTraceProperties("no such id").ID);

            // DetachTrace removes the trace from the server but keeps it in the manager's list, so
            // the list still holds exactly one trace.
            manager.DetachTrace(kept.ID);
            Assert.Single(manager.Traces);
            Assert.Null(new AnalysisServicesClient(Olap).GetServerTrace(kept.ID));

            // a trace on the server that the manager's list lacks is deleted by its name
            NextSecond();
            AnalysisServicesTraceManagerBase other = Manager();
            ITrace elsewhere = other.StartNewTrace(Options(Path.Combine(Folder, "d.trc"), "QueryBegin"));
            // The name is upper-cased, so this also checks that the lookup by name ignores case.
            manager.DeleteTrace(elsewhere.Name.ToUpperInvariant());
            Assert.Null(new AnalysisServicesClient(Olap).GetServerTrace(elsewhere.ID));
            // and by its id
            NextSecond();
            ITrace byId = other.StartNewTrace(Options(Path.Combine(Folder, "d2.trc"), "QueryBegin"));
            other.DeleteTrace(byId.ID);
            Assert.Null(new AnalysisServicesClient(Olap).GetServerTrace(byId.ID));

            // Deleting the detached trace by object empties the list.
            manager.DeleteTrace(kept);
            Assert.Empty(manager.Traces);
        }

        [Fact]
        public void SaveWritesTheListAndLoadMergesTracesTheServerLacksAsDetached()
        {
            AnalysisServicesTraceManagerBase manager = Manager();
            ITrace gone = manager.StartNewTrace(Options(Path.Combine(Folder, "e.trc"), "QueryBegin"));
            NextSecond();
            ITrace live = manager.StartNewTrace(Options(Path.Combine(Folder, "f.trc"), "QueryBegin"));
            // Save writes '<ServerName>_Traces.xml' in Folder; one trace is then deleted straight
            // on the server, without telling the manager.
            manager.Save();
            Assert.True(File.Exists(Path.Combine(Folder, Olap.ServerName + "_Traces.xml")));
            new AnalysisServicesClient(Olap).DeleteTrace(gone.ID);

            AnalysisServicesTraceManagerBase loaded = Manager();
            // A new manager's Load brings back the trace the server lacks as a DetachedTrace with
            // its saved name, log file and start time, the latter compared through ToString so
            // fractions of a second are ignored; the other trace comes back live.
            loaded.Load();
            ITrace detached = loaded.Traces.Single(t => t.ID == gone.ID);
            Assert.IsType<DetachedTrace>(detached);
            Assert.Equal(gone.Name, detached.Name);
            Assert.Equal(gone.LogFileName, detached.LogFileName);
            Assert.Equal(gone.StartTime.ToString(), detached.StartTime.ToString());
            Assert.IsNotType<DetachedTrace>(loaded.Traces.Single(t => t.ID == live.ID));
            manager.DeleteTrace(live);
        }

        [Fact]
        public void TraceManagersKeepOneManagerPerServerAndSaveThemAll()
        {
            // The Provider decides which manager type TraceManagers creates; a new
            // RecentConnection with the same ServerName and ServerID returns the same instance,
            // and a different server gets a new one.
            TraceManagers.TraceManagerProvider = new Provider(Folder);
            RecentConnection first = new RecentConnection { ServerName = "first", ServerID = "one" };
            ITraceManager manager = TraceManagers.GetTraceManager(first);
            Assert.Same(manager, TraceManagers.GetTraceManager(new RecentConnection { ServerName = "first", ServerID = "one" }));
            Assert.NotSame(manager, TraceManagers.GetTraceManager(new RecentConnection { ServerName = "second", ServerID = "two" }));
            // Save writes one file per registered manager, named after its ServerName; the static
            // registry is cleared afterwards so other tests do not see these managers.
            TraceManagers.Save();
            Assert.True(File.Exists(Path.Combine(Folder, "first_Traces.xml")));
            Assert.True(File.Exists(Path.Combine(Folder, "second_Traces.xml")));
            TraceManagers.InitializedTraceManagers.Clear();
        }

        class Provider : ITraceManagerProvider
        {
            string _folder;

            public Provider(string folder)
            {
                _folder = folder;
            }

            public ITraceManager CreateTraceManager(RecentConnection serverConn)
            {
                // Plain TraceManagerBase instances, rooted in the test's folder.
                return new TraceManagerBase(serverConn, _folder);
            }
        }

        static DetachedTrace Detached(string name, DateTime start, TraceState state = TraceState.Stopped)
        {
            // Uses the name for both constructor arguments and defaults to Stopped, so ranges can
            // be tested without starting traces.
            return new DetachedTrace(name, name) { StartTime = start, TraceState = state };
        }

        [Fact]
        public void TimeRangesPlaceTracesByTheirStartTime()
        {
            TraceManagerBase manager = new TraceManagerBase(Olap, Folder);
            DateTime now = DateTime.Now;
            // One minute after midnight today, 40 and 100 days back, and two a day ahead, of which
            // only one is Starting.
            manager.Traces.AddRange(new[] { Detached("today", now.Date.AddMinutes(1)), Detached("month", now.AddDays(-40)),
                Detached("older", now.AddDays(-100)), Detached("scheduled", now.AddDays(1), TraceState.Starting), Detached("tomorrow", now.AddDays(1)) });
            List<string> titles;
            List<List<ITrace>> lists;
            manager.PrepareTimeRanges(out titles, out lists);

            int weekDays = (int)now.DayOfWeek;
            // On a Wednesday (DayOfWeek 3) the day titles after Today are Tuesday, Monday and
            // Sunday, newest first; on a Sunday there are none before 'Last Week'.
            Assert.Equal(new[] { "Scheduled", "Today" }.Concat(Enumerable.Range(0, weekDays).Select(i => ((DayOfWeek)(weekDays - 1 - i)).ToString()))
                .Concat(new[] { "Last Week", "Two weeks ago", "Three weeks ago", "Month ago", "Older" }), titles);
            Func<string, string[]> namesIn = title => lists[titles.IndexOf(title)].Select(t => t.Name).ToArray();
            // Only the Starting trace goes under Scheduled; the Stopped one dated tomorrow does
            // not.
            Assert.Equal(new[] { "scheduled" }, namesIn("Scheduled"));
            Assert.Equal(new[] { "today" }, namesIn("Today"));
            // 40 days back falls in 'Month ago' and 100 days back in 'Older'.
            Assert.Equal(new[] { "month" }, namesIn("Month ago"));
            Assert.Equal(new[] { "older" }, namesIn("Older"));

            // New ids are built from the time down to the second, with one- or two-digit parts
            // after a four-digit year.
            Assert.Matches(@"^\d{4}_mm\d{1,2}_dd\d{1,2}_hh\d{1,2}_mm\d{1,2}_ss\d{1,2}$", manager.GetNewTraceId());
            Assert.True(manager.Exists("TODAY"));
            // Exists and DeleteTraceByName both match names whatever their case.
            manager.DeleteTraceByName("Today");
            Assert.False(manager.Exists("today"));
            // newest first
            List<ITrace> byStart = manager.GetTracesByStartDate(new DateTime(1980, 1, 1), now.AddDays(2));
            // With 'today' deleted, four traces fall between 1980 and two days ahead; the two
            // dated tomorrow come first, then 'month' before 'older'.
            Assert.Equal(new[] { "month", "older" }, byStart.Skip(2).Select(t => t.Name));
            Assert.Equal(4, byStart.Count);
        }
    }
}
