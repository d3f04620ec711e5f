// Stand-in for an Analysis Services server: server traces — started, stopped and dropped by
// clients — and the events every session's commands, discovers and queries give them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Microsoft.AnalysisServices;

namespace AnalysisServicesStandIn
{
    static class Events
    {
        public static void Control(string verb, string traceId)
        {
            lock (State.Lock)
            {
                ServerTrace trace;
                if (!State.Traces.TryGetValue(traceId, out trace))
                    throw new InvalidOperationException("The trace with the ID of '" + traceId + "' does not exist on the server.");
                trace.Definition.IsStarted = verb == "TRACE_START";
                if (verb != "TRACE_START")
                    Close(trace);
                if (verb == "TRACE_DROP")
                    State.Traces.Remove(traceId);
            }
        }

        static void Close(ServerTrace trace)
        {
            foreach (NetworkStream subscriber in trace.Subscribers)
                subscriber.Close();
            trace.Subscribers.Clear();
        }

        /// <summary>
        /// Gives the event (subclass -1 for none), with the columns each started trace holds for it, to the trace's
        /// subscribers and its log file.
        /// </summary>
        public static void Fire(TraceEventClass eventClass, Session s, int subclass, string text, DateTime start, DateTime? end, long cpuMs, CatalogObject o)
        {
            lock (State.Lock)
            {
                foreach (ServerTrace trace in State.Traces.Values)
                {
                    Trace definition = trace.Definition;
                    if (definition.IsStarted && definition.StopTime <= DateTime.Now)
                    {
                        definition.IsStarted = false;
                        Close(trace);
                    }
                    TraceEvent traceEvent = definition.IsStarted ? definition.Events.Find(e => e.EventID == eventClass) : null;
                    if (traceEvent == null)
                        continue;
                    Dictionary<TraceColumn, object> values = new Dictionary<TraceColumn, object>();
                    values[TraceColumn.EventClass] = eventClass;
                    foreach (TraceColumn column in traceEvent.Columns)
                    {
                        object value = Value(column, eventClass, s, subclass, text, start, end, cpuMs, o);
                        if (value != null)
                            values[column] = value;
                    }
                    string message = TraceEventArgs.Format(values);
                    foreach (NetworkStream subscriber in trace.Subscribers.ToList())
                    {
                        try
                        {
                            Wire.Write(subscriber, message);
                        }
                        catch (Exception)
                        {
                            trace.Subscribers.Remove(subscriber);
                        }
                    }
                    if (!string.IsNullOrEmpty(definition.LogFileName))
                        File.AppendAllText(definition.LogFileName, message + "\n");
                }
            }
        }

        static object Value(TraceColumn column, TraceEventClass eventClass, Session s, int subclass, string text, DateTime start, DateTime? end, long cpuMs, CatalogObject o)
        {
            switch (column)
            {
                case TraceColumn.EventSubclass: return subclass < 0 ? null : (object)subclass;
                case TraceColumn.CurrentTime: return DateTime.Now;
                case TraceColumn.StartTime: return start;
                case TraceColumn.EndTime: return end;
                case TraceColumn.Duration: return end.HasValue ? (object)(long)(end.Value - start).TotalMilliseconds : null;
                case TraceColumn.CPUTime: return end.HasValue ? (object)cpuMs : null;
                case TraceColumn.ProgressTotal: return o != null ? (object)o.SizeKB : null;
                case TraceColumn.ObjectID: return o != null ? o.ID : null;
                case TraceColumn.ObjectType: return o != null ? (object)(o.Kind == "cube" ? 100010 : 100006) : null;
                case TraceColumn.ObjectName: return o != null ? o.Name : null;
                case TraceColumn.ObjectPath: return o != null ? State.ServerName + "." + o.DatabaseID + "." + o.ID : null;
                case TraceColumn.Error: return eventClass == TraceEventClass.Error ? (object)subclass : null;
                case TraceColumn.ConnectionID: return s.ConnectionId;
                case TraceColumn.DatabaseName: return s.Database;
                case TraceColumn.NTUserName: return s.User;
                // The domain is the server process's own, not the connecting user's, which is what
                // Analysis Services reports.
                case TraceColumn.NTDomainName: return Environment.UserDomainName;
                case TraceColumn.ClientProcessID: return s.ClientProcessId;
                case TraceColumn.ApplicationName: return s.Application;
                case TraceColumn.SessionID: return s.SessionId;
                case TraceColumn.NTCanonicalUserName: return Environment.UserDomainName + "\\" + s.User;
                case TraceColumn.SPID: return s.Spid;
                case TraceColumn.TextData: return text;
                case TraceColumn.ServerName: return State.ServerName;
                default: return null;
            }
        }
    }
}
