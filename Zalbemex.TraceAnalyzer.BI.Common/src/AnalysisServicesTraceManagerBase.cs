/*
 * Wraps an AnalysisServicesClient built from the connection and schema and maps each trace-manager
 * operation onto client calls by trace ID. New traces are added to the inherited Traces list.
 * Stopping runs on a separate thread behind a progress dialog in interactive sessions and inline
 * otherwise, with the stop itself in the overridable DoStopThread. State and properties are
 * refreshed from the server into the Trace object before they are read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common.ServiceInterop;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.Forms;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
	public class AnalysisServicesTraceManagerBase : TraceManagerBase
	{
		protected RecentConnection _conn;
		protected AnalysisServicesClient _client;
		protected AnalysisServicesTraceServer _server;

		public AnalysisServicesTraceManagerBase(RecentConnection conn, string path, ITraceSchema schema)
			: base(conn, path)
		{
			_conn = conn;
			_client = new AnalysisServicesClient(_conn, schema);
		}

		public override List<ITrace> GetServerSideTraces()
		{
			return _client.GetServerTraces();
		}

		public override void StartTrace(ITrace trace)
		{
			_client.StartTrace(trace.ID);
			if (trace.StartTime <= DbTools.Common.Utils.MinTime)
			{
				trace.StartTime = DateTime.Now;
			}
		}

		public override void StopTrace(ITrace trace)
		{
			if (System.Environment.UserInteractive == true)
			{
				// The server's error is kept and thrown here once the dialog closes, as it is
				// when the stop runs inline.
				Exception error = null;
				Thread thread = new Thread(delegate(object t) { try { DoStopThread(t); } catch (Exception ex) { error = ex; } });
				thread.Start(trace);

				var form = new ProgressForm("Stopping the trace...", thread);
				form.ShowDialogWithDelay();
				if (error != null)
					throw error;
			}
			else
			{
				DoStopThread(trace);
			}
		}

		protected virtual void DoStopThread(Object traceObj)
		{
			ITrace trace = (ITrace)traceObj;
			_client.StopTrace(trace.ID);
			// EndTime is stamped only after the client stop returns, and OnStop runs last so its
			// handlers see the final end time.
			trace.EndTime = DateTime.Now;
			trace.OnStop();
		}

		public override void PauseTrace(ITrace trace)
		{
			_client.PauseTrace(trace.ID);
			trace.TraceState = TraceState.Stopped;
		}

		public override TraceState GetTraceState(ITrace trace)
		{
			// Only Trace instances can be refreshed by the client; any other ITrace gets
			// UnknownState without a server call.
			Trace analysisTrace = trace as Trace;
			if (analysisTrace != null)
			{
				_client.UpdateTraceInformation(analysisTrace);
				return analysisTrace.TraceState;
			}
			return TraceState.UnknownState;
		}

		public override ITrace StartNewTrace(TraceStartOptions options)
		{
			// A repository connection wins over a file name: options with both set write to the
			// repository, and each branch takes a fresh ID from GetNewTraceId.
			if (options.RepositoryConnection != null)
			{
				string id = GetNewTraceId();
				ITrace trace = _client.CreateServerTrace(id, options.RepositoryConnection, options);
				Traces.Add(trace);

				return trace;
			}
			else if (string.IsNullOrEmpty(options.TraceFileName) == false)
			{
				string id = GetNewTraceId();
				ITrace trace = _client.CreateServerTrace(id, options.TraceFileName, options);
				Traces.Add(trace);

				return trace;
			}
			else
			{
				// With neither a repository connection nor a non-empty file name no trace is
				// created, and the caller gets an ApplicationException.
				throw new ApplicationException("Can not start trace: neither trace table or file specified.");
			}
		}

		public override void DeleteTrace(ITrace trace)
		{
			// The local removal runs first, and the server is asked to delete only Trace instances
			// whose state is not already Deleted.
			base.DeleteTrace(trace);
			if (trace is Trace && trace.TraceState != TraceState.Deleted)
			{
				_client.DeleteTrace(trace.ID);
			}
		}

		public override void DeleteTrace(string traceName)
		{
			base.DeleteTrace(traceName);

			//get server-side traces, they might not be listed in Traces[], for exampple, if app. was restarted
			var serverTraces = _client.GetServerTraces();
			for (int i = 0; i < serverTraces.Count; i++)
			{
				// Names and IDs are compared case-insensitively, and only the first match is deleted.
				if (string.Compare(serverTraces[i].Name, traceName, true) == 0 || string.Compare(serverTraces[i].ID, traceName, true) == 0)
				{
					// The call is virtual, so a subclass override handles the matched server
					// trace, including service traces in the client manager.
					DeleteTrace(serverTraces[i]);
					break;
				}
			}
		}

		public override void DetachTrace(ITrace trace)
		{
			// Detaching removes the trace locally through the base class and then deletes it on
			// the server.
			base.DetachTrace(trace);
			_client.DeleteTrace(trace.ID);
		}

		public override TraceProperties GetTraceProperties(ITrace trace)
		{
			var tp = new TraceProperties();
			tp.ID = trace.ID;
			var analysisTrace = trace as Trace;

			// Assumes the trace is a Trace; any other ITrace leaves analysisTrace null and fails when
			// EventsByCategories is read.
			_client.UpdateTraceInformation(analysisTrace);
			// State and row count are read after the refresh above, so they reflect the server's
			// current values.
			tp.State = trace.TraceState;
			tp.RowCount = trace.RowCount;
			tp.EventsByCategories = analysisTrace.EventsByCategories;

			return tp;
		}
	}
}
