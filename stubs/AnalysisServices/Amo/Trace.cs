// Stand-in for the AMO client library (Microsoft.AnalysisServices): server traces. A started
// trace opens a second connection on which the server sends its events; each raises OnEvent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Microsoft.AnalysisServices
{
    public delegate void TraceEventHandler(object sender, TraceEventArgs e);

    public class TraceColumnCollection : List<TraceColumn>
    {
    }

    public class TraceEvent
    {
        private TraceColumnCollection _columns = new TraceColumnCollection();

        public TraceEvent(TraceEventClass eventId)
        {
            EventID = eventId;
        }

        public TraceEventClass EventID { get; private set; }

        public TraceColumnCollection Columns
        {
            get { return _columns; }
        }
    }

    public class TraceEventCollection : List<TraceEvent>
    {
        public TraceEvent Add(TraceEventClass eventId)
        {
            TraceEvent traceEvent = new TraceEvent(eventId);
            Add(traceEvent);
            return traceEvent;
        }
    }

    public class TraceCollection : List<Trace>
    {
        private Server _server;

        internal TraceCollection(Server server)
        {
            _server = server;
        }

        public Trace Add(string name, string id)
        {
            Trace trace = new Trace(_server) { Name = name, ID = id };
            Add(trace);
            return trace;
        }

        public Trace Find(string id)
        {
            return Find(t => t.ID == id);
        }

        /// <summary>
        /// Takes the server's trace definitions, keeping the objects of traces already known.
        /// </summary>
        internal void Load(string[] definitions)
        {
            List<Trace> known = new List<Trace>(this);
            Clear();
            foreach (string definition in definitions)
            {
                string id = definition.Split('\t')[0];
                Trace trace = known.Find(t => t.ID == id) ?? new Trace(_server);
                trace.Parse(definition);
                Add(trace);
            }
        }
    }

    public class Trace
    {
        private Server _server;
        private TraceEventCollection _events = new TraceEventCollection();
        private TcpClient _subscription;

        /// <summary>
        /// The only constructor here takes the Server, whereas AMO's Trace also has constructors
        /// taking nothing, a name, or a name and an ID.
        /// </summary>
        public Trace(Server server)
        {
            _server = server;
            StopTime = DateTime.MaxValue;
            Name = ID = LogFileName = string.Empty;
        }

        public event TraceEventHandler OnEvent;

        public string ID { get; set; }
        public string Name { get; set; }
        public string LogFileName { get; set; }
        public long LogFileSize { get; set; }
        public DateTime StopTime { get; set; }
        public bool IsStarted { get; internal set; }

        public TraceEventCollection Events
        {
            get { return _events; }
        }

        /// <summary>
        /// Creates the trace on the server, or changes it there.
        /// </summary>
        public void Update()
        {
            _server.Call("TRACE_UPDATE\n" + Format());
        }

        /// <summary>
        /// Starts the trace and begins receiving its events.
        /// </summary>
        public void Start()
        {
            _server.Call("TRACE_START\n" + ID);
            IsStarted = true;
            if (_subscription != null)
                return;
            _subscription = Wire.Open(_server.DataSource);
            Wire.Write(_subscription.GetStream(), "SUBSCRIBE\n" + ID);
            TcpClient subscription = _subscription;
            new Thread(() => Receive(subscription)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _server.Call("TRACE_STOP\n" + ID);
            IsStarted = false;
            CloseSubscription();
        }

        public void Drop()
        {
            _server.Call("TRACE_DROP\n" + ID);
            _server.Traces.Remove(this);
            IsStarted = false;
            CloseSubscription();
        }

        private void CloseSubscription()
        {
            if (_subscription != null)
                _subscription.Close();
            _subscription = null;
        }

        private void Receive(TcpClient subscription)
        {
            string message;
            try
            {
                // When the event connection ends or is closed, the loop just returns; nothing like
                // the Stopped event that AMO's Trace raises when a trace stops is raised here.
                while ((message = Wire.Read(subscription.GetStream())) != null)
                {
                    TraceEventArgs args = TraceEventArgs.Parse(message);
                    TraceEventHandler handler = OnEvent;
                    if (handler != null)
                        handler(this, args);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// One line: ID, name, log file, its size, stop time, started, then the events with their
        /// columns ("15:0,1,42;16:0,5").
        /// </summary>
        internal string Format()
        {
            string events = string.Join(";", _events.Select(e => (int)e.EventID + ":" + string.Join(",", e.Columns.Select(c => ((int)c).ToString()))));
            return string.Join("\t", ID, Name, LogFileName, LogFileSize.ToString(CultureInfo.InvariantCulture),
                StopTime.ToString("o", CultureInfo.InvariantCulture), IsStarted.ToString(), events);
        }

        internal void Parse(string line)
        {
            string[] f = line.Split('\t');
            ID = f[0];
            Name = f[1];
            LogFileName = f[2];
            LogFileSize = long.Parse(f[3], CultureInfo.InvariantCulture);
            StopTime = DateTime.Parse(f[4], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            IsStarted = bool.Parse(f[5]);
            _events.Clear();
            foreach (string e in f[6].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = e.Split(':');
                TraceEvent traceEvent = _events.Add((TraceEventClass)int.Parse(parts[0]));
                foreach (string c in parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    traceEvent.Columns.Add((TraceColumn)int.Parse(c));
            }
        }
    }

    /// <summary>
    /// One event of a trace: a property per trace column; columns the trace does not hold keep
    /// their default.
    /// </summary>
    public class TraceEventArgs : EventArgs
    {
        public TraceEventArgs()
        {
            EventSubclass = TraceEventSubclass.None;
        }

        /// <summary>
        /// These properties are settable so that Parse can fill them by reflection, and there is no
        /// indexer by TraceColumn; AMO's TraceEventArgs has read-only properties and a string
        /// indexer per column.
        /// </summary>
        public TraceEventClass EventClass { get; set; }
        public TraceEventSubclass EventSubclass { get; set; }
        public DateTime CurrentTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public long Duration { get; set; }
        public long CPUTime { get; set; }
        public long ProgressTotal { get; set; }
        public string ObjectID { get; set; }
        public int ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string ObjectPath { get; set; }
        public int Error { get; set; }
        public int ConnectionID { get; set; }
        public string DatabaseName { get; set; }
        public string NTUserName { get; set; }
        public string NTDomainName { get; set; }
        public int ClientProcessID { get; set; }
        public string ApplicationName { get; set; }
        public string SessionID { get; set; }
        public string NTCanonicalUserName { get; set; }
        public int SPID { get; set; }
        public string TextData { get; set; }
        public string ServerName { get; set; }
        public string RequestParameters { get; set; }

        /// <summary>
        /// Lines of "Column" TAB value, with backslash, tab and newline escaped.
        /// </summary>
        internal static string Format(IDictionary<TraceColumn, object> values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<TraceColumn, object> v in values)
            {
                string text = v.Value is DateTime ? ((DateTime)v.Value).ToString("o", CultureInfo.InvariantCulture)
                    : v.Value is Enum ? ((int)v.Value).ToString() : Convert.ToString(v.Value, CultureInfo.InvariantCulture);
                sb.Append(v.Key).Append('\t').Append(text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n")).Append('\n');
            }
            return sb.ToString();
        }

        internal static TraceEventArgs Parse(string message)
        {
            TraceEventArgs args = new TraceEventArgs();
            foreach (string line in Server.Lines(message))
            {
                int tab = line.IndexOf('\t');
                PropertyInfo property = typeof(TraceEventArgs).GetProperty(line.Substring(0, tab));
                string text = Unescape(line.Substring(tab + 1));
                Type type = property.PropertyType;
                object value = type == typeof(DateTime) ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                    : type.IsEnum ? Enum.ToObject(type, int.Parse(text)) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                property.SetValue(args, value, null);
            }
            return args;
        }

        static string Unescape(string text)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char c = text[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else
                    sb.Append(text[i]);
            }
            return sb.ToString();
        }
    }
}
