/*
 * Declares the per-server trace manager. It covers the list of known traces with save and load,
 * server-side queries, ID creation, lifecycle actions by ID or by object, lookups by name or start
 * date, and grouping into time ranges. ITraceManagerProvider lets the host choose the manager
 * class; the recorder service sets itself as that provider.
 */
using System;
using System.Collections.Generic;
using Zalbemex.DbTools.Common;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement
{
    /// <summary>
    /// Keeps the traces of one server.
    /// </summary>
    public interface ITraceManager
    {
        List<ITrace> Traces { get; }
        void Save();
        void Load();
        List<ITrace> GetServerSideTraces();
        string GetNewTraceId();
        ITrace StartNewTrace(TraceStartOptions options);
        void StartTrace(string traceId);
        void StartTrace(ITrace trace);
        void StopTrace(string traceId);
        void StopTrace(ITrace trace);
        void PauseTrace(string traceId);
        void PauseTrace(ITrace trace);
        TraceState GetTraceState(string traceId);
        TraceState GetTraceState(ITrace trace);
        void DeleteTrace(string traceId);
        void DeleteTrace(ITrace trace);
        void DeleteTraceByName(string traceName);
        void DetachTrace(string traceId);
        void DetachTrace(ITrace trace);
        bool Exists(string traceName);
        List<ITrace> GetTracesByStartDate(DateTime startTime, DateTime endTime);
        void PrepareTimeRanges(out List<string> rangeTitle, out List<List<ITrace>> tracesListCollection);
        TraceProperties GetTraceProperties(string traceId);
        TraceProperties GetTraceProperties(ITrace trace);
    }

    /// <summary>
    /// Makes the trace manager of a server.
    /// </summary>
    public interface ITraceManagerProvider
    {
        /// <summary>
        /// This is called with the server's connection, and RecorderService answers with a
        /// RecorderTraceManager rooted in its base directory.
        /// </summary>
        ITraceManager CreateTraceManager(RecentConnection serverConn);
    }
}
