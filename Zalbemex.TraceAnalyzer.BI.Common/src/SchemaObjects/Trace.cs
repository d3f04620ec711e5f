using System;
using System.Collections.Generic;
using Zalbemex.TraceAnalyzer.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using System.Data.SqlClient;
using System.Data;
using Zalbemex.DbTools.Common;
using System.Reflection;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;
using Zalbemex.TraceAnalyzer.BI.Common.ServiceInterop;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
  [Serializable]
  public class Trace : NamedObject, ITrace
  {
    private string _logFileName = string.Empty;
    private bool _started = false;
    private bool _autoRestart = false;
    private DateTime _startTime = Zalbemex.DbTools.Common.Utils.MinTime;
    private DateTime _endTime = DateTime.MaxValue;
    private RecentConnection _conn = null;
    private RecentConnection _tableConn = null;
    [NonSerialized]
    private SqlDataAdapter _adapter = null;
    [NonSerialized]
    private DataTable _table = null;
    private SortedDictionary<string, double> _eventsByCategories = new SortedDictionary<string, double>();

    public event TraceEventHandler TraceEvent;
    public event TraceEventHandler FormatEvent;
    private int _counter = 0;
    private TraceState _traceState = TraceState.Initialized;

    [NonSerialized]
    private ITraceSchema _schema = null;
    private int _rowCount = 0;

    [NonSerialized]
    public object Tag;

    public void OnTraceEvent2Emit(object sender, object e)
    {
      try
      {
        OnTraceEvent(sender, e);
      }
      catch { }
    }
    /// <summary>
    /// Uses events of profiler to record event values into a table in the background for trace analysis.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnTraceEvent(object sender, object e)
    {

      _rowCount++;
      TraceEventArgs args = new TraceEventArgs();

      Type type = e.GetType();


      foreach (PropertyInfo pi in type.GetProperties())
      {
        if (pi.GetIndexParameters().Length <= 0)
        {
          try
          {
            if (pi.PropertyType == typeof(string) || pi.PropertyType.IsValueType)
            {
              object val = pi.GetValue(e, new object[] { });
              string name = pi.Name;
              if (val != null)
              {
                if (val.GetType().IsEnum || !val.GetType().IsValueType)
                {
                  val = val.ToString();
                }
              }
              args.Data.Add(name, val);
            }
          }
          catch { }
        }
      }

      
      // Retrieve internal event class name from columns collection
      // of trace event 
      if (args.Data.ContainsKey("EventClass") && _schema!=null)
      {
        args.Data.Add("EventClassName", args.Data["EventClass"].ToString());
        // objects are boxed enums so ToString()
        foreach (KeyValuePair<object, object> kvp in (_schema.Columns["EventClass"]).LookupList)
        {
          if (string.Compare(kvp.Value.ToString(), args.Data["EventClass"].ToString(),true)==0)
          {
            object eventClass = kvp.Key;
            args.Data["EventClass"] = eventClass;

            if (args.Data.ContainsKey("EventSubclass"))
            {
              ITraceColumnDef def = _schema.Columns["EventSubclass"];
              object eventSubClass = args.Data["EventSubclass"];
              if (def.LookupDictionary.ContainsKey(eventClass))
              {
                foreach (KeyValuePair<object, object> kvp2 in def.LookupDictionary[eventClass])
                {
                  if (string.Compare(kvp2.Value.ToString(), eventSubClass.ToString(),true)==0)
                  {
                    eventSubClass = kvp2.Key;
                    args.Data["EventSubclass"] = eventSubClass;
                  }
                }
              }
              else if (def.LookupList.ContainsKey(eventSubClass))
              {
                args.Data["EventSubclass"] = def.LookupList[eventSubClass];
              }
            }

            break;
          }
        }
      }
      

      
      // not recording entries invoked by the own tools
      object applicationName = string.Empty;
      if (args.Data.TryGetValue("ApplicationName", out applicationName) && applicationName != null && applicationName.ToString().StartsWith("Zalbemex"))
      {
        return;
      }

      if (TraceEvent != null)
      {
        TraceEvent(this, args);
      }

      
      // write row in background
      if (_table != null)
      {
        DataRow row = _table.NewRow();
        foreach (KeyValuePair<string, object> kvp in args.Data)
        {
          try
          {
            if (_table.Columns.Contains(kvp.Key))
            {
              row[kvp.Key] = kvp.Value == null?DBNull.Value:kvp.Value;
            }
          }
          catch { }
        }
        _table.Rows.Add(row);
        _counter++;
        if (_counter > 4)
        {
          _adapter.Update(_table);
          _counter = 0;
          _table.Rows.Clear();
        }
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Trace"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="id">The id.</param>
    public Trace(string name, string id)
      : base(name, id)
    {
    }

    /// <summary>
    /// Gets or sets the name of the log file.
    /// </summary>
    /// <value>The name of the log file.</value>
    public string LogFileName
    {
      get { return _logFileName; }
      set { _logFileName = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [auto restart].
    /// </summary>
    /// <value><c>true</c> if [auto restart]; otherwise, <c>false</c>.</value>
    public bool AutoRestart
    {
      get { return _autoRestart; }
      set { _autoRestart = value; }
    }

    /// <summary>
    /// Gets or sets the server connection.
    /// </summary>
    /// <value>The server connection.</value>
    public RecentConnection ServerConnection
    {
      get { return _conn; }
      set { _conn = value; }
    }

    /// <summary>
    /// Gets or sets the SQL connection.
    /// </summary>
    /// <value>The SQL connection.</value>
    public RecentConnection RepositoryConnection
    {
      get { return _tableConn; }
      set { _tableConn = value; }
    }

    /// <summary>
    /// Gets or sets the data adapter.
    /// </summary>
    /// <value>The data adapter.</value>
    public System.Data.IDataAdapter DataAdapter
    {
      get { return _adapter; }
      set { _adapter = value as SqlDataAdapter; }
    }

    /// <summary>
    /// Gets or sets the data table.
    /// </summary>
    /// <value>The data table.</value>

    public DataTable DataTable
    {
      get { return _table; }
      set { _table = value; }
    }

    public TraceState TraceState
    {
      get { return _traceState; }
      set { _traceState = value; }
    }

    /// <summary>
    /// Gets or sets the start date and time of measuring when a trace analysis
    /// has been run before.
    /// </summary>
    /// <value>The start time.</value>
    public DateTime StartTime
    {
      get { return _startTime; }
      set { _startTime = value; }
    }

    /// <summary>
    /// Gets or sets the end date and time of measuring when a trace analysis
    /// has been run before.
    /// </summary>
    /// <value>The end time.</value>
    public DateTime EndTime
    {
      get { return _endTime; }
      set { _endTime = value; }
    }

    /// <summary>
    /// Gets the trace duration.
    /// </summary>
    /// <value>The duration.</value>
    public TimeSpan Duration
    {
      get
      {
        if (_startTime > Zalbemex.DbTools.Common.Utils.MinTime)
        {
          if (_endTime < DateTime.MaxValue)
          {
            return _endTime.Subtract(_startTime);
          }
          else
          {
            return DateTime.Now.Subtract(_startTime);
          }
        }
        else
        {
          return TimeSpan.Zero;
        }
      }
    }

    /// <summary>
    /// Gets or sets the schema of this trace.
    /// </summary>
    /// <value>The schema.</value>
    public ITraceSchema Schema
    {
      get { return _schema; }
      set { _schema = value; }
    }

    /// <summary>
    /// Gets or sets the number of rows of table in underlying database.
    /// </summary>
    /// <value>The row count.</value>
    public int RowCount
    {
      get
      {
        return this._rowCount;
      }
      set
      {
        this._rowCount = value;
      }
    }

    public int CachedRowCount
    {
      get { return _counter; }
    }

    #region ITrace Members

    public void OnStop()
    {
      if (_table != null && _table.Rows.Count > 0)
      {
        _adapter.Update(_table);
        _table.Rows.Clear();
      }
      _counter = 0;
    }

    #endregion

    public SortedDictionary<string, double> EventsByCategories
    {
      get { return _eventsByCategories; }
    }

  }
}
