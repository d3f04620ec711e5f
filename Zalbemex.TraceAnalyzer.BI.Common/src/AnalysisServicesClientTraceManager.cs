/*
 * Routes each trace operation either to a background recording service or to the base Analysis
 * Services client, choosing by whether the trace ID starts with "longrun_". Listing merges the
 * base server list with the service's background traces. A new trace goes to the service only when
 * the options ask for background mode, and everything else falls through to the base class. Some
 * operations also set StartTime or TraceState after the call, whichever side handled it.
 */
using System;
using System.Collections.Generic;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common.ServiceInterop;
using Zalbemex.TraceAnalyzer.BI.Common.ClientTools;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
	public class AnalysisServicesClientTraceManager : AnalysisServicesTraceManagerBase
	{
		public AnalysisServicesClientTraceManager(RecentConnection conn, string path, ITraceSchema schema)
			: base(conn, path, schema)
		{
		}

		public override List<ITrace> GetServerSideTraces()
		{
			var res = base.GetServerSideTraces();

			// Only the service query is guarded: its failure is logged and the base list is still
			// returned, while an exception from the base call above is not caught here.
			try
			{
				// The service is asked for its traces only while it is installed and running, so a
				// stopped service just yields the base list.
				if (BITraceRecorderServiceClient.IsRunning == true)
				{
					var serviceTraces = AnalysisServicesTraceServer.Service.GetBackgroundTraces(_conn);
					for (int i = 0; i < serviceTraces.Count; i++)
					{
						// the service's own copy replaces the server's entry of the same trace
						res.RemoveAll(t => t.ID == serviceTraces[i].ID);
						res.Add(serviceTraces[i]);
					}
				}
			}
			catch (Exception ex)
			{
				TraceAnalyzer.Common.Logging.LogManager.Instance.WriteFatal("Getting traces list from the service", ex);
			}

			return res;
		}

		public override void StartTrace(ITrace trace)
		{
			if (trace.ID.StartsWith("longrun_"))
			{
				AnalysisServicesTraceServer.Service.StartTrace(_conn, trace.ID);
			}
			else
			{
				base.StartTrace(trace);
			}
			// StartTime is filled in only when it is still at or below the minimum time, so a
			// trace that is started again keeps its first start time.
			if (trace.StartTime <= DbTools.Common.Utils.MinTime)
			{
				trace.StartTime = DateTime.Now;
			}
		}

		/// <summary>
		/// In an interactive session this runs on the worker thread created by the base StopTrace,
		/// so anything it throws reaches the caller through that method.
		/// </summary>
		protected override void DoStopThread(object traceObj)
		{
			ITrace trace = (ITrace)traceObj;
			if (trace.ID.StartsWith("longrun_"))
			{
				AnalysisServicesTraceServer.Service.StopTrace(_conn, trace.ID);
				trace.EndTime = DateTime.Now;
				trace.OnStop();
			}
			else
			{
				base.DoStopThread(traceObj);
			}
		}

		public override void PauseTrace(ITrace trace)
		{
			if (trace.ID.StartsWith("longrun_"))
			{
				AnalysisServicesTraceServer.Service.PauseTrace(_conn, trace.ID);
			}
			else
			{
				base.PauseTrace(trace);
			}
			// Both kinds of trace are marked Stopped once the pause call returns; no separate
			// paused state is set.
			trace.TraceState = TraceState.Stopped;
		}

		public override TraceState GetTraceState(ITrace trace)
		{
			// A trace already marked Deleted is answered locally, without asking the service or
			// the server.
			if (trace.TraceState == TraceState.Deleted)
				return TraceState.Deleted;

			if (trace.ID.StartsWith("longrun_"))
			{
				return AnalysisServicesTraceServer.Service.GetTraceState(_conn, trace.ID);
			}
			else
			{
				return base.GetTraceState(trace);
			}
		}

		public override ITrace StartNewTrace(TraceStartOptions options)
		{
			// Background mode is decided by the options flag, not by the ID prefix; the service is
			// expected to hand back a trace whose ID carries that prefix for later calls to route
			// there.
			if (options.BackgroundMode == true)
			{
                var serviceRef = AnalysisServicesTraceServer.Service;
                if (serviceRef != null)
                {
                    var trace = serviceRef.StartNewTrace(_conn, options);

                    // The service's trace is given this manager's connection and schema and added
                    // to Traces, the same list the base class fills.
                    trace.ServerConnection = _conn;
                    trace.Schema = _client.Schema;
                    Traces.Add(trace);

                    return trace;
                }
                else
                {
                    // With no service reference the caller gets null rather than an exception, so
                    // callers must check the result.
                    return null;
                }
			}
			else
			{
				return base.StartNewTrace(options);
			}
		}

		public override void DeleteTrace(ITrace trace)
		{
			if (trace.ID.StartsWith("longrun_"))
			{
				AnalysisServicesTraceServer.Service.DeleteTrace(_conn, trace.ID);
			}
			else
			{
				base.DeleteTrace(trace);
			}
		}

		public override void DetachTrace(ITrace trace)
		{
			TraceAnalyzer.Common.Logging.LogManager.Instance.WriteInformation("Starting detaching trace: " + trace.ID);
			if (trace.ID.StartsWith("longrun_"))
			{
				TraceAnalyzer.Common.Logging.LogManager.Instance.WriteInformation("Detaching trace from service: " + trace.ID);
				// A service trace is detached through the service's DeleteTrace call, with log
				// entries written before and after it.
				AnalysisServicesTraceServer.Service.DeleteTrace(_conn, trace.ID);
				TraceAnalyzer.Common.Logging.LogManager.Instance.WriteInformation("Detaching trace from service - completed: " + trace.ID);
			}
			else
			{
				TraceAnalyzer.Common.Logging.LogManager.Instance.WriteInformation("Detaching trace locally: " + trace.ID);
				base.DetachTrace(trace);
				TraceAnalyzer.Common.Logging.LogManager.Instance.WriteInformation("Detaching trace locally - completed: " + trace.ID);
			}
		}

		public override TraceProperties GetTraceProperties(ITrace trace)
		{
			if (trace.ID.StartsWith("longrun_"))
			{
				// A deleted service trace is answered from its last known row count, so the
				// service is not asked about a trace it no longer holds.
				if (trace.TraceState == TraceState.Deleted)
				{
					var tp = new TraceProperties();
					tp.State = TraceState.Deleted;
					tp.RowCount = trace.RowCount;
					return tp;
				}

				return AnalysisServicesTraceServer.Service.GetTraceProperties(_conn, trace.ID);
			}
			else
			{
				return base.GetTraceProperties(trace);
			}
		}
	}
}
