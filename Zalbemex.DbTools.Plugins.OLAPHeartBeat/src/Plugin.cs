/*
 * Polls XMLA discover rowsets for connections, locks, sessions and, on version 10 or later, object
 * activity into cached tables. From the change in each session's cumulative counters between polls
 * it derives CPU percent and read/write rates, and keeps them in a time-windowed row table and a
 * list of per-poll totals. Init(connection) must create the server object before any poll.
 * ResetOnlineStatistics drops the caches, and GetSpidInfo flattens one SPID's rows from those same
 * tables into name/value pairs.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using EvvaVo.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Common;
using System.Data;
using Zalbemex.DbTools.Plugins.OLAPHeartBeat.Data;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat
{
    public class Plugin : EvvaVo.DbTools.Plugin.Framework.PluginBase
    {
        static List<string> _measurementColumns;
        private Dictionary<string, double> _aggregations = new Dictionary<string, double>();
        private DataTable _heartBeatData = new DataTable();
        /// <summary>
        /// Last cumulative CPU, read and write counters per SPID, used as the baseline for the next
        /// poll's deltas.
        /// </summary>
        private Dictionary<int, SessionData> _collectedSessionData = new Dictionary<int, SessionData>();
        /// <summary>
        /// One entry per poll in time order, which the trimming loop in ReadOnlineStatistics relies
        /// on.
        /// </summary>
        private List<TimePointData> _seriesData = new List<TimePointData>();

        DateTime _lastCheckTime = DateTime.MinValue;
        private PluginControl _instance;
        bool _seriesInitialized;
        /// <summary>
        /// Stays 9 until OnConnected reads the server version, and decides whether version-10
        /// columns and rowsets are read.
        /// </summary>
        internal int _ssasVersion = 9;

        DataTable _sessions;
        DataTable _connections;
        DataTable _locks;
        DataTable _objectActivity;
        internal object _serverObject;
        internal ManualResetEvent _resetEvent = new ManualResetEvent(true);
        private OLAPServices _olapServices = new OLAPServices();

        static Plugin()
        {
            _measurementColumns = new List<string>();
            _measurementColumns.Add("waittime");
        }

        #region PluginBase Members
        public Plugin()
        {
        }

        protected override void OnConnected()
        {
            base.OnConnected();
            // Read on every connect, so the version-specific branches in ReadOnlineStatistics
            // follow the current server.
            _ssasVersion = OLAPServices.GetVersion(this.Connection);

            if (this.PluginControlInstance == null) return;
            // A fresh connection moves the control off the status page onto the chart page.
            if (this.PluginControlInstance.SelectedPage == PluginPage.Status)
                this.PluginControlInstance.SelectedPage = PluginPage.Chart;
        }

        public override bool Activated()
        {
            return true;
        }

        public override Control GetServerInformationalPanel()
        {
            return null;
        }

        public override bool CanClose(bool confirm)
        {
            return true;
        }

        public override void Close()
        {
            base.Close();
        }

        public override string DisplayName
        {
            get { return "Monitoring"; }
        }

        public override void Init()
        {
            this.PluginControlInstance = new PluginControl(this);
        }

        public override void Init(RecentConnection connection)
        {
            base.Init(connection);
            // Unlike the parameterless Init, this overload also builds the server object that
            // every discover call in ReadOnlineStatistics passes along.
            this.PluginControlInstance = new PluginControl(this);
            _serverObject = OLAPServices.CreateServerInstance(connection);
        }

        public override Control GetWindow()
        {
            return this.PluginControlInstance;
        }

        public override PluginTypes PluginType
        {
            get { return PluginTypes.External; }
        }

        public override void DeinstallUI(bool showWarning, bool showErrors)
        {
        }
        #endregion

        /// <summary>
        /// Synchronized locks on this instance, so polls never overlap each other or GetSpidInfo.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void ReadOnlineStatistics()
        {
            // Columns are created once, on the first poll, in the order that Rows.Add below relies
            // on.
            if (_heartBeatData.Columns.Count == 0)
            {
                _heartBeatData.Columns.Add("Time", typeof(DateTime));
                _heartBeatData.Columns.Add("LocalTime", typeof(DateTime));
                _heartBeatData.Columns.Add("SPID", typeof(int));
                _heartBeatData.Columns.Add("ApplicationName", typeof(string));
                _heartBeatData.Columns.Add("CPU", typeof(double));
                _heartBeatData.Columns.Add("Reads", typeof(double));
                _heartBeatData.Columns.Add("Writes", typeof(double));
                _heartBeatData.Columns.Add("Memory", typeof(double));
            }

            // This method and GetSpidInfo are synchronized on the plugin, so the shared tables are
            // not refilled while it reads them. The event starts signaled.
            WaitHandle.WaitAll(new WaitHandle[] { _resetEvent });

            // The first poll creates each table, and later polls pass the existing instance back
            // in, so references handed out by the properties stay the same object.
            if (_connections == null)
                _connections = OLAPServices.GetDiscoverToTable(_serverObject, XmlaQueries.DISCOVER_CONNECTIONS);
            else
                OLAPServices.GetDiscoverToTable(_serverObject, XmlaQueries.DISCOVER_CONNECTIONS, _connections);

            if (_locks == null )
                _locks = OLAPServices.GetDiscoverToTable(_serverObject, XmlaQueries.DISCOVER_LOCKS);
            else
                OLAPServices.GetDiscoverToTable(_serverObject, XmlaQueries.DISCOVER_LOCKS, _locks);
            // Runs straight after the lock rowset arrives, so the decoded column matches the
            // current rows.
            ProcessLocksTable();

            if (_sessions == null )
                _sessions = OLAPServices.GetDiscoverToTable(_serverObject, XmlaQueries.DISCOVER_SESSIONS);
            else
                OLAPServices.GetDiscoverToTable(_serverObject, XmlaQueries.DISCOVER_SESSIONS, _sessions);
            if (_ssasVersion >= 10)
            {

                if (_objectActivity == null)
                    _objectActivity = OLAPServices.GetDiscoverToTable(_serverObject, XmlaQueries.DISCOVER_OBJECT_ACTIVITY);
                else
                    OLAPServices.GetDiscoverToTable(_serverObject, XmlaQueries.DISCOVER_OBJECT_ACTIVITY, _objectActivity);
            }

            // Local time is only stored for display; all age and rate arithmetic uses the UTC
            // value.
            DateTime dtLocal = DateTime.Now;
            DateTime dtCollected = dtLocal.ToUniversalTime();

            int secondsData = AppSettings.HeartBeatSettings.Default.HistoryOnlineGraphics;
            // Rows are appended in time order, so removal stops at the first row still inside the
            // HistoryOnlineGraphics window, counted in seconds.
            while (_heartBeatData.Rows.Count > 0)
            {
                DateTime dt = (DateTime)_heartBeatData.Rows[0]["Time"];

                if (dtCollected.Subtract(dt).TotalSeconds > secondsData)
                {
                    _heartBeatData.Rows.RemoveAt(0);
                }
                else break;
            }
            while (_seriesData.Count > 0)
            {
                DateTime dt = _seriesData[0].Time;
                if (dtCollected.Subtract(dt).TotalSeconds > secondsData)
                {
                    _seriesData.RemoveAt(0);
                }
                else break;
            }

            TimePointData timeData = new TimePointData(dtCollected, dtLocal, 0,0);

            // Hits and misses are plain sums of the cache and aggregation counters across all
            // object-activity rows; they stay 0 below version 10.
            if (_objectActivity != null)
            {
                for (int i = 0; i < _objectActivity.Rows.Count; i++)
                {
                    int objHit = Convert.ToInt32(_objectActivity.Rows[i]["OBJECT_HIT"]);
                    int objMiss = Convert.ToInt32(_objectActivity.Rows[i]["OBJECT_MISS"]);

                    int objAggHit = Convert.ToInt32(_objectActivity.Rows[i]["OBJECT_AGGREGATION_HIT"]);
                    int objAggMiss = Convert.ToInt32(_objectActivity.Rows[i]["OBJECT_AGGREGATION_MISS"]);
                    timeData.Hits += objHit + objAggHit;
                    timeData.Misses += objMiss + objAggMiss;
                }
            }

            for (int i = 0; i < _sessions.Rows.Count; i++)
            {
                int spid = (int)_sessions.Rows[i]["SESSION_SPID"];
                int cid = (int)_sessions.Rows[i]["SESSION_CONNECTION_ID"];

                string appName = "Unknown";
                bool isMonitoredSession = false;

                // Sessions whose connection id has no match, or whose host application trims to
                // "OLAPHeartBeat", are left out of every total.
                for (int j = 0; j < _connections.Rows.Count; j++)
                {
                    int connId = (int)_connections.Rows[j]["CONNECTION_ID"];
                    if (connId == cid)
                    {
                        string app = ((string)_connections.Rows[j]["CONNECTION_HOST_APPLICATION"]);
                        if (app.Trim() == "OLAPHeartBeat")
                        {
                            isMonitoredSession = false;
                            break;
                        }
                        appName = app;
                        isMonitoredSession = true;
                        break;
                    }
                }

                if (isMonitoredSession)
                {
                    double cpu = 0;
                    double readCount = 0;
                    double writeCount = 0;
                    double readsPerSec = 0;
                    double writesPerSec = 0;
                    double memory = 0;
                    double cpuPercentage = 0;
                    // Rates need at least two earlier time points. Because the first poll after a
                    // reset reads no counters, the second only records a baseline and the third is
                    // the first to produce rates.
                    bool hitData = _seriesData.Count > 1;

                    SessionData sData = null;

                    _collectedSessionData.TryGetValue(spid, out sData);
                    if (sData == null)
                    {
                        sData = new SessionData(spid);
                        _collectedSessionData.Add(spid, sData);
                        // A session new to this pass has no baseline yet: it records one first.
                        hitData = false;
                    }


                    // On the first poll after a reset the counters are not read, so the baseline
                    // stored below is 0.
                    if (isMonitoredSession && _lastCheckTime > DateTime.MinValue)
                    {

                        cpu = Convert.ToDouble(_sessions.Rows[i]["SESSION_CPU_TIME_MS"]);
                        if (hitData)
                        {
                            double cpu0 = sData.CPU;
                            double cpuVariation = cpu - cpu0;
                            TimeSpan period = dtCollected.Subtract(_lastCheckTime);
                            // The delta is in milliseconds of CPU over the wall-clock period. For
                            // example, 5000 to 6500 ms over 3 s gives 100 * 1500 / 3000 = 50%.
                            cpuPercentage = 100 * (cpuVariation) / (period.TotalSeconds * 1000);
                        }


                        if (_ssasVersion >= 10)
                        {
                            readCount = Convert.ToDouble(_sessions.Rows[i]["SESSION_READ_KB"]);
                            writeCount = Convert.ToDouble(_sessions.Rows[i]["SESSION_WRITE_KB"]);
                            memory = Convert.ToDouble(_sessions.Rows[i]["SESSION_USED_MEMORY"]);

                            if (hitData)
                            {
                                double reads0 = sData.Reads;
                                double readsVariation = readCount - reads0;
                                TimeSpan period = dtCollected.Subtract(_lastCheckTime);
                                // Read and write deltas are in KB, so these are KB per second;
                                // memory is added as the raw current value, not as a rate.
                                readsPerSec = readsVariation / period.TotalSeconds;

                                double writes0 = sData.Writes;
                                double writesVariation = writeCount - writes0;
                                period = dtCollected.Subtract(_lastCheckTime);
                                writesPerSec = writesVariation / period.TotalSeconds;

                                timeData.Reads += readsPerSec;
                                timeData.Writes += writesPerSec;
                                timeData.Memory += memory;
                            }
                        }
                    }

                    // Clamped to 0–100 per session; a counter that goes down, such as after a
                    // session restart, would otherwise give a negative rate.
                    if (cpuPercentage < 0) cpuPercentage = 0;
                    if (cpuPercentage > 100) cpuPercentage = 100;
                    timeData.CPU += cpuPercentage;


                    // Saved on every pass, including baseline passes, so the next poll always
                    // subtracts the latest reading.
                    sData.CPU = cpu;
                    sData.Reads = readCount;
                    sData.Writes = writeCount;

                    if (hitData)
                    {

                        this._heartBeatData.Rows.Add(dtCollected, dtLocal, spid, appName, cpuPercentage, readsPerSec,
                            writesPerSec, memory);
                    }

                }
            }

            // The sum across sessions is capped too, since several sessions at up to 100% each
            // could go past it.
            if (timeData.CPU > 100) timeData.CPU = 100;
            // Added after the session loop, so the next poll's hitData counts this point.
            _seriesData.Add(timeData);
            _lastCheckTime = dtCollected;
        }
        /// <summary>
        /// True when the UTC time given is more than 20 seconds older than now.
        /// </summary>
        private bool IsOld(DateTime dt)
        {
            DateTime dtNow = DateTime.Now;
            TimeSpan diff = dtNow.ToUniversalTime().Subtract(dt);

            return diff.TotalSeconds > 20;
        }

        /// <summary>
        /// Nulling the tables makes the next poll create new ones. Clearing _lastCheckTime and the
        /// series restarts the baseline sequence described at hitData.
        /// </summary>
        internal void ResetOnlineStatistics()
        {
            _sessions = null;
            _connections = null;
            _locks = null;
            _objectActivity = null;

            _seriesData.Clear();
            _lastCheckTime = DateTime.MinValue;
            _heartBeatData.Clear();
        }

        internal OLAPServices OLAPServices
        {
            get { return _olapServices; }
        }

        internal PluginControl PluginControlInstance
        {
            get { return _instance; }
            set { _instance = value; }
        }

        internal void CheckLicense()
        {
        }

        internal DataTable Data
        {
            get
            {
                return this._heartBeatData;
            }
        }

        #region Needed by PluginControl

        internal DataTable Connections
        {
            get { return _connections; }
        }

        internal DataTable Sessions
        {
            get { return _sessions; }
        }

        internal DataTable Locks
        {
            get { return _locks; }
        }
        internal List<TimePointData> SeriesData
        {
            get
            {
                return _seriesData;
            }
        }

        internal bool IsSeriesInitialized
        {
            get
            {
                return _seriesInitialized;
            }
        }

        /// <summary>
        /// Returns name/value pairs prefixed "Session.", "Connection." and "Locks.", with the
        /// table's own column prefix stripped. The event is reset for the duration, and the method
        /// is synchronized with ReadOnlineStatistics, which waits until it ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal List<KeyValuePair<string, string>> GetSpidInfo(int spid)
        {
            // Reset for the whole method, and set again only at its end.
            _resetEvent.Reset();

            List<KeyValuePair<string, string>> retVal = new List<KeyValuePair<string, string>>();
            string connectionID = string.Empty;
            if (Sessions != null)
            {
                // The filter is built from the SPID's integer text, so it matches the numeric
                // column exactly.
                DataRow[] rows = this.Sessions.Select("SESSION_SPID = " + spid.ToString());
                if (rows.Length > 0)
                {
                    for (int i = 0; i < Sessions.Columns.Count; i++)
                    {
                        string column = Sessions.Columns[i].ColumnName;
                        string data = rows[0][i].ToString();
                        if (column == "SESSION_CONNECTION_ID")
                        {
                            connectionID = data;
                        }
                        if (column.StartsWith("SESSION_"))
                        {
                            column = column.Substring("SESSION_".Length);
                        }
                        retVal.Add(new KeyValuePair<string, string>("Session." + column, data));
                    }
                }
            }
            // The connection id comes from the session row above, so without a matching session no
            // connection pairs are returned.
            if (_connections != null && !string.IsNullOrEmpty(connectionID))
            {
                DataRow[] rows = this.Connections.Select("CONNECTION_ID = " + connectionID);
                if (rows.Length > 0)
                {
                    for (int i = 0; i < Connections.Columns.Count; i++)
                    {
                        string column = Connections.Columns[i].ColumnName;
                        if (column.StartsWith("CONNECTION_"))
                        {
                            column = column.Substring("CONNECTION_".Length);
                        }
                        string data = rows[0][i].ToString();
                        retVal.Add(new KeyValuePair<string, string>("Connection." + column, data));
                    }
                }
            }
            if (_locks != null && AppSettings.HeartBeatSettings.Default.ShowLocks)
            {
                DataRow[] rows = this.Locks.Select("SPID = " + spid.ToString());

                if (rows.Length > 0)
                {
                    for (int k = 0; k < rows.Length; k++)
                    {
                        string lockPrefix = "";
                        // With several locks, each key carries a "Lock n)" prefix counted from 1,
                        // e.g. "Locks.Lock 2)TYPE"; a single lock gets no prefix.
                        if (rows.Length > 1) lockPrefix = "Lock " + ( k +1).ToString() + ")";

                        for (int i = 0; i < Locks.Columns.Count; i++)
                        {

                            string column = Locks.Columns[i].ColumnName;
                            // Columns without the prefix, such as "DECODED LOCK TYPE", keep their
                            // full name.
                            if (column.StartsWith("LOCK_"))
                            {
                                column = column.Substring("LOCK_".Length);
                            }
                            string data = rows[k][i].ToString();
                            retVal.Add(new KeyValuePair<string, string>("Locks." + lockPrefix + column, data));

                        }
                    }
                }
            }
            _resetEvent.Set();
            return retVal;
        }
        #endregion

        private void ProcessLocksTable()
        {
            if (_locks != null)
            {
                // The column is added once and then rewritten on every poll, because the same
                // table instance is reused.
                if (!_locks.Columns.Contains("DECODED LOCK TYPE"))
                    _locks.Columns.Add("DECODED LOCK TYPE");

                for (int i = 0; i < _locks.Rows.Count; i++)
                {
                    // Expects LOCK_TYPE to hold a boxed int; the cast throws otherwise.
                    _locks.Rows[i]["DECODED LOCK TYPE"] = LockTypeDecoder.GetLockTypeAsString((int)_locks.Rows[i]["LOCK_TYPE"]);
                }
            }
        }
    }
}
