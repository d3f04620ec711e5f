/*
 * Serializable set of settings taken by StartNewTrace: the trace name and file name, the requested
 * events and columns, background mode, a repository connection, a time window and a row limit.
 */
using System;
using System.Collections.Generic;
using Zalbemex.DbTools.Common;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement 
{
    /// <summary>
    /// Serializing an instance also serializes every field, including the RepositoryConnection
    /// object and both collections.
    /// </summary>
    [Serializable]
    public class TraceStartOptions
    {
        /// <summary>
        /// Starts as an empty dictionary; the setter replaces it outright and accepts null.
        /// </summary>
        private Dictionary<string, List<string>> _traceEvents = new Dictionary<string, List<string>>();
        private List<string> _traceColumns = new List<string>();
        private string _traceName = string.Empty;
        private string _traceFileName = string.Empty;
        private bool _backgroundMode = false;
        private DbTools.Common.RecentConnection _conn = null;
        /// <summary>
        /// The row limit starts at 0 and both times at Utils.MinTime; the setters store values
        /// without checks.
        /// </summary>
        private int _maxRowCount = 0;
        private DateTime _startTime = Utils.MinTime;
        private DateTime _endTime = Utils.MinTime;
        

        public Dictionary<string, List<string>> TraceEvents
        {
            get { return _traceEvents; }
            set { _traceEvents = value; }
        }

        public List<string> TraceColumns
        {
            get { return _traceColumns; }
            set { _traceColumns = value; }
        }
        
        public string TraceName
        {
            get { return _traceName; }
            set { _traceName = value; }
        }

        public bool BackgroundMode
        {
            get { return _backgroundMode; }
            set { _backgroundMode = value; }
        }

        public string TraceFileName
        {
            get { return _traceFileName; }
            set { _traceFileName = value; }
        }

        public DbTools.Common.RecentConnection RepositoryConnection
        {
            get { return _conn; }
            set { _conn = value; }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        public int MaxRowCount
        {
            get { return _maxRowCount; }
            set { _maxRowCount = value; }
        }
    }
}
