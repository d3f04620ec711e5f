/*
 * Drives the background trace recorder service end to end. One test takes it through its lifecycle
 * with BITraceRecorderServiceClient and ServiceInstaller. The other runs a background trace
 * through AnalysisServicesClientTraceManager and checks that the running service counts the
 * trace's events and writes them to a repository table or a log file. xUnit builds a new instance
 * for each test and disposes it afterwards, so Dispose runs after every test. Dispose deletes the
 * service if it is installed, then waits until nothing accepts connections on localhost port 1978;
 * the opening assertions of both tests rely on that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common;
using Zalbemex.TraceAnalyzer.BI.Common.ClientTools;
using Zalbemex.TraceAnalyzer.BI.Common.ServiceInterop;
using Zalbemex.TraceAnalyzer.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Tests
{
    /// <summary>
    /// The recorder service, installed, started, stopped and deleted through the helper program
    /// and the service control stand-in.
    /// </summary>
    public class RecorderTests : TraceTestsBase, IDisposable
    {
        public void Dispose()
        {
            if (ServiceInstaller.ServiceIsInstalled("BITraceRecorderService"))
            {
                BITraceRecorderServiceClient.DeleteService();
                // Deletion is only requested, so this waits for the removal to take effect before
                // the port check and before the next test asserts 'Not installed'.
                Until(() => !ServiceInstaller.ServiceIsInstalled("BITraceRecorderService"), 30);
            }
            // the recorder's port is free again once its process has ended
            Until(delegate
            {
                try
                {
                    // A successful connection means something still listens on 1978, so the
                    // condition stays false and polling goes on; the SocketException from a
                    // refused connection is the state wanted.
                    new System.Net.Sockets.TcpClient("localhost", 1978).Close();
                    return false;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    return true;
                }
            }, 30);
        }

        [Fact]
        public void TheHelperInstallsStartsStopsAndDeletesTheService()
        {
            // For an absent service the status text is the literal 'Not installed' and IsRunning
            // is false.
            Assert.Equal("Not installed", BITraceRecorderServiceClient.StatusText);
            Assert.False(BITraceRecorderServiceClient.IsRunning);
            // The service was absent just above, so this checks that StartService installs it as
            // well as starting it.
            BITraceRecorderServiceClient.StartService();
            Assert.True(Until(() => BITraceRecorderServiceClient.IsRunning, 30));
            Assert.Equal(ServiceState.SERVICE_RUNNING, BITraceRecorderServiceClient.Status);
            // Status is the enum value and StatusText its name, so SERVICE_RUNNING reads
            // 'SERVICE_RUNNING'.
            Assert.Equal("SERVICE_RUNNING", BITraceRecorderServiceClient.StatusText);

            BITraceRecorderServiceClient.StopService();
            Assert.True(Until(() => BITraceRecorderServiceClient.Status == ServiceState.SERVICE_STOPPED, 30));
            // Stopping leaves the service installed; removal happens only through DeleteService.
            Assert.True(ServiceInstaller.ServiceIsInstalled("BITraceRecorderService"));
            // stopping a stopped service does nothing
            ServiceInstaller.StopService("BITraceRecorderService");
            // installed: starting it again only starts it
            BITraceRecorderServiceClient.StartService();
            Assert.True(Until(() => BITraceRecorderServiceClient.IsRunning, 30));

            BITraceRecorderServiceClient.DeleteService();
            Assert.True(Until(() => BITraceRecorderServiceClient.StatusText == "Not installed", 30));
        }

        [Fact]
        public void BackgroundTracesGoToTheRunningServiceAndRecordIntoTheRepository()
        {
            // While the service is not running, reaching AnalysisServicesTraceServer.Service
            // throws an exception whose message contains 'Timeout reached'.
            Exception missing = Assert.ThrowsAny<Exception>(() => AnalysisServicesTraceServer.Service);
            Assert.Contains("Timeout reached", missing.Message);

            BITraceRecorderServiceClient.StartService();
            Assert.True(Until(() => BITraceRecorderServiceClient.IsRunning, 30));
            AnalysisServicesClientTraceManager manager = new AnalysisServicesClientTraceManager(Olap, Folder, SqlAnalysisServicesTraceSchema.Default);
            TraceStartOptions options = Options(null, "QueryBegin", "QueryEnd");
            options.BackgroundMode = true;
            options.RepositoryConnection = RepositoryTable();
            // With BackgroundMode set, the trace goes to the running service; its id starts with
            // 'longrun_' and the server lists it among its server-side traces.
            ITrace trace = manager.StartNewTrace(options);
            Assert.StartsWith("longrun_", trace.ID);
            Assert.Single(manager.GetServerSideTraces(), t => t.ID == trace.ID);
            Assert.Equal(TraceState.Active, manager.GetTraceState(trace));

            OtherClientQueries(3);
            // Three queries from another client give six events, a QueryBegin and a QueryEnd each,
            // all counted under the 'Queries Events' category.
            Assert.True(Until(() => manager.GetTraceProperties(trace).RowCount == 6));
            TraceProperties properties = manager.GetTraceProperties(trace);
            Assert.Equal(6.0, properties.EventsByCategories["Queries Events"]);
            // Only five of the six rows are in the repository while the trace runs; StopTrace
            // brings the count to six.
            Assert.True(Until(() => RowsIn(options.RepositoryConnection) == 5));
            // Pausing reports Stopped, and StartTrace on the same trace makes it Active again.
            manager.PauseTrace(trace);
            Assert.Equal(TraceState.Stopped, manager.GetTraceState(trace));
            manager.StartTrace(trace);
            Assert.Equal(TraceState.Active, manager.GetTraceState(trace));
            manager.StopTrace(trace);
            Assert.Equal(6, RowsIn(options.RepositoryConnection));
            Assert.Equal(TraceState.Stopped, manager.GetTraceState(trace));

            manager.DeleteTrace(trace);
            // After DeleteTrace, neither the service's list nor the Analysis Services server has
            // the trace.
            Assert.DoesNotContain(AnalysisServicesTraceServer.Service.GetBackgroundTraces(Olap), t => t.ID == trace.ID);
            Assert.Null(new AnalysisServicesClient(Olap).GetServerTrace(trace.ID));
            // a trace the caller marked deleted answers locally
            trace.TraceState = TraceState.Deleted;
            Assert.Equal(TraceState.Deleted, manager.GetTraceState(trace));
            Assert.Equal(TraceState.Deleted, manager.GetTraceProperties(trace).State);

            // to a log file, without a repository
            TraceStartOptions toFile = Options(Path.Combine(Folder, "background.trc"), "QueryBegin");
            toFile.BackgroundMode = true;
            ITrace fileTrace = manager.StartNewTrace(toFile);
            OtherClientQueries(1);
            // Without a repository the background trace writes to TraceFileName, which is polled
            // until it holds the text of the other client's query.
            Assert.True(Until(() => File.Exists(toFile.TraceFileName) && File.ReadAllText(toFile.TraceFileName).Contains("SELECT {} ON 0 FROM [Sales]")));
            manager.DeleteTrace(fileTrace);
            // the server's error reaches the client
            Assert.Throws<Microsoft.AnalysisServices.AmoException>(() => AnalysisServicesTraceServer.Service.GetBackgroundTraces(new RecentConnection { ServerName = "localhost:1" }));
        }
    }
}
