/*
 * Declares the trace contract shared by the trace managers: identity, run state, time window, row
 * count, log file, connections, schema and data binding, and an event raised for each trace event.
 * DetachedTrace implements it for traces kept only in the saved list. Such a trace starts stopped
 * with an open-ended end time, and its schema, adapter and table are left out of serialization.
 */
using System;
using System.Data;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement
{
    public delegate void TraceEventHandler(object sender, TraceEventArgs e);

    public enum TraceState
    {
        None,
        Initialized,
        Active,
        Starting,
        Stopped,
        Deleted,
        Unknown,
        UnknownState,
        /// <summary>
        /// Scheduled is an alias with the same value as Starting, so the two compare equal and
        /// either name may be printed for that value.
        /// </summary>
        Scheduled = Starting,
    }

    /// <summary>
    /// A trace as the trace managers and their callers see it.
    /// </summary>
    public interface ITrace
    {
        string ID { get; }
        string Name { get; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        TraceState TraceState { get; set; }
        int RowCount { get; set; }
        string LogFileName { get; set; }
        RecentConnection ServerConnection { get; set; }
        RecentConnection RepositoryConnection { get; set; }
        ITraceSchema Schema { get; set; }
        IDataAdapter DataAdapter { get; set; }
        DataTable DataTable { get; set; }
        event TraceEventHandler TraceEvent;

        /// <summary>
        /// Writes what the trace still holds once it has stopped.
        /// </summary>
        void OnStop();
    }

    /// <summary>
    /// A trace known only from the saved list: the server no longer reports it.
    /// </summary>
    [Serializable]
    public class DetachedTrace : ITrace
    {
        private string _name;
        private string _id;

        public DetachedTrace(string name, string id)
        {
            _name = name;
            _id = id;
            TraceState = TraceState.Stopped;
            // MaxValue stands for "no end time".
            EndTime = DateTime.MaxValue;
        }

        public event TraceEventHandler TraceEvent;

        public string ID { get { return _id; } }
        public string Name { get { return _name; } }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TraceState TraceState { get; set; }
        public int RowCount { get; set; }
        public string LogFileName { get; set; }
        public RecentConnection ServerConnection { get; set; }
        public RecentConnection RepositoryConnection { get; set; }
        /// <summary>
        /// The field: target puts NonSerialized on the generated backing field, since the attribute
        /// applies only to fields; after deserialization these three properties are null.
        /// </summary>
        [field: NonSerialized]
        public ITraceSchema Schema { get; set; }
        [field: NonSerialized]
        public IDataAdapter DataAdapter { get; set; }
        [field: NonSerialized]
        public DataTable DataTable { get; set; }

        /// <summary>
        /// A detached trace holds nothing, so there is nothing to write.
        /// </summary>
        public void OnStop()
        {
        }
    }
}
