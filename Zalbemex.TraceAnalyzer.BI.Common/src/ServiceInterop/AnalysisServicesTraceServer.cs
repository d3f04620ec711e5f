using System;
using System.Collections.Generic;
using Zalbemex.TraceAnalyzer.Common;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Threading;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Collections;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Tools;
using System.Data;
using System.Data.SqlClient;
using Zalbemex.DbTools.Common;
using System.Reflection;

namespace Zalbemex.TraceAnalyzer.BI.Common.ServiceInterop
{
  /// <summary>
  /// Class defining interface for server-side .NET remoting object.
  /// </summary>
  public class AnalysisServicesTraceServer : MarshalByRefObject
  {
    private static string _remoteAppDomainName = "Recorder";

    private bool _serverSide = false;

    private static AnalysisServicesTraceServer _asTraceServer = null;

    private static ITraceSchema _schema = new SqlAnalysisServicesTraceSchema();

    public void Initialize()
    {
      _serverSide = AppDomain.CurrentDomain.FriendlyName.Contains(_remoteAppDomainName);
    }

    /// <summary>
    /// Gets the name of current app domain.
    /// </summary>
    /// <returns></returns>
    public string GetDomainName()
    {
      return AppDomain.CurrentDomain.FriendlyName;
    }

    /// <summary>
    /// Gets the service version for checking if most recent service has been installed.
    /// </summary>
    /// <returns></returns>
    public string GetServiceVersion()
    {
      return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }

    /// <summary>
    /// Gets the traces from central trace managers in the service for access from clients.
    /// </summary>
    /// <param name="olapConnection">The olap connection.</param>
    /// <returns></returns>
    public List<Trace> GetBackgroundTraces(RecentConnection olapConnection)
    {
      Initialize();
      if (_serverSide)
      {
        List<Trace> traces = new List<Trace>();
        ITraceManager manager = TraceManagers.GetTraceManager(olapConnection);
        List<ITrace> list = manager.Traces;
        for (int i = 0; i < list.Count; i++)
        {
          if (list[i].ID.StartsWith("longrun_"))
          {
            traces.Add(list[i] as Trace);
          }


        }
        return traces;
      }

      return new List<Trace>();
    }

    /// <summary>
    /// Starts a new trace on an olap connection.
    /// </summary>
    /// <param name="olapConnection">An olap connection.</param>
    /// <param name="options">Options for trace.</param>
    /// <returns></returns>
    public ITrace StartNewTrace(RecentConnection olapConnection, TraceStartOptions options)
    {
      
      Initialize();
      
      if (_serverSide)
      {
        DataTable table = null;
        SqlDataAdapter adapter = options.RepositoryConnection == null ? null : WriterHelpers.CreateTraceDataAdapter(options.RepositoryConnection, SqlAnalysisServicesTraceSchema.Default, options.TraceColumns, out table);


        ITraceManager manager = TraceManagers.GetTraceManager(olapConnection);
        ITrace trace = manager.StartNewTrace(options);
        if (trace != null)
        {
          trace.TraceEvent+=new TraceEventHandler(trace_TraceEvent);
          trace.DataAdapter = adapter;
          trace.DataTable = table;
        }
        return trace;
      }

      return null;
    }

    private void trace_TraceEvent(object sender, TraceEventArgs e)
    {
      Trace t = (Trace) sender;
      object eventName = "Other";
      string category = "Other";
      if (e.Data.TryGetValue("EventClassName", out eventName))
      {
        category = t.Schema.GetEventCategory(eventName.ToString());
      }

      double count = 1;
      if (t.EventsByCategories.TryGetValue(category, out count))
      {
        count++;
        t.EventsByCategories[category] = count;
      }
      else
      {
        t.EventsByCategories.Add(category, 1);
      }
 
    }

    /// <summary>
    /// Gets the status of a trace.
    /// </summary>
    /// <param name="olapConnection">An OLAP connection.</param>
    /// <param name="traceId">ID of trace.</param>
    /// <returns></returns>
    public TraceState GetTraceState(RecentConnection olapConnection, string traceId)
    {
      Initialize();
      if (_serverSide)
      {
        return TraceManagers.GetTraceManager(olapConnection).GetTraceState(traceId);
      }
      return TraceState.Initialized;
    }

    /// <summary>
    /// Gets the properties of a trace (duration, row count).
    /// </summary>
    /// <param name="olapConnection">An OLAP connection.</param>
    /// <param name="traceId">ID of trace.</param>
    /// <returns></returns>
    public TraceProperties GetTraceProperties(RecentConnection olapConnection, string traceId)
    {
      Initialize();
      if (_serverSide)
      {
        return TraceManagers.GetTraceManager(olapConnection).GetTraceProperties(traceId);
      }

      return new TraceProperties();
    }

    /// <summary>
    /// Starts a trace.
    /// </summary>
    /// <param name="olapConnection">An OLAP connection.</param>
    /// <param name="traceId">ID of trace.</param>
    public void StartTrace(RecentConnection olapConnection, string traceId)
    {
      Initialize();
      if (_serverSide)
      {
        TraceManagers.GetTraceManager(olapConnection).StartTrace(traceId);
      }
    }

    /// <summary>
    /// Stops a trace.
    /// </summary>
    /// <param name="olapConnection">An OLAP connection.</param>
    /// <param name="traceId">ID of trace.</param>
    public void StopTrace(RecentConnection olapConnection, string traceId)
    {
      Initialize();
      if (_serverSide)
      {
        TraceManagers.GetTraceManager(olapConnection).StopTrace(traceId);
      }
    }

    /// <summary>
    /// Pauses a trace.
    /// </summary>
    /// <param name="olapConnection">An OLAP connection.</param>
    /// <param name="traceId">ID of trace.</param>
    public void PauseTrace(RecentConnection olapConnection, string traceId)
    {
      Initialize();
      if (_serverSide)
      {
        TraceManagers.GetTraceManager(olapConnection).PauseTrace(traceId);
      }
    }

    /// <summary>
    /// Deletes a trace.
    /// </summary>
    /// <param name="olapConnection">An OLAP connection.</param>
    /// <param name="traceId">ID of trace.</param>
    public void DeleteTrace(RecentConnection olapConnection, string traceId)
    {
      Initialize();
      if (_serverSide)
      {
        TraceManagers.GetTraceManager(olapConnection).DeleteTrace(traceId);
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is server side.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is server side; otherwise, <c>false</c>.
    /// </value>
    public bool IsServerSide
    {
      get { return _serverSide; }
    }


    /// <summary>
    /// Gets the AnalysisServicesTraceService instance.
    /// </summary>
    public static AnalysisServicesTraceServer Service
    {
      get
      {
        if (_asTraceServer != null)
        {
          return _asTraceServer;
        }

        int maxRegisterWaitTime = 20000;

        BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
        BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
        serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
        IDictionary props = new Hashtable();
        props["port"] = 0;
        string guid = Guid.NewGuid().ToString();
        props["name"] = guid;
        props["typeFilterLevel"] = TypeFilterLevel.Low;
        TcpChannel channel = new TcpChannel(props, clientProvider, serverProvider);

        ChannelServices.RegisterChannel(channel, false);
        string url = "tcp://localhost:{0}/BITraceService.rem";
        url = string.Format(url, 1978);

        object remoteObject = Activator.GetObject(typeof(AnalysisServicesTraceServer), url);
        AnalysisServicesTraceServer server = remoteObject as AnalysisServicesTraceServer;
        
        bool available = false;
        try
        {
          if (server.GetDomainName().Contains(_remoteAppDomainName))
          {
            available = true;
          }
        }
        catch { }
        DateTime waitStart = DateTime.Now;
        while (!available)
        {
          Thread.Sleep(300);
          remoteObject = Activator.GetObject(typeof(AnalysisServicesTraceServer), url);
          server = remoteObject as AnalysisServicesTraceServer;
          try
          {
            available = server.GetDomainName().Contains(_remoteAppDomainName);
          }
          catch { }

          if (available)
          {
            break;
          }

          DateTime waitNow = DateTime.Now;
          TimeSpan ts = new TimeSpan(waitNow.Ticks - waitStart.Ticks);
          if (ts.TotalMilliseconds > maxRegisterWaitTime)
          {
            ChannelServices.UnregisterChannel(channel);
            throw new Exception("Timeout reached while trying to access trace recorder service. Make sure that BITraceRecorderService is running.");
          }


        }


        string remoteVersion = server.GetServiceVersion();
        string localVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        if (string.Compare(remoteVersion, localVersion, true) != 0)
        {
          ChannelServices.UnregisterChannel(channel);
          throw new ApplicationException("BITraceRecorderService Windows Service exists but has different version. Make sure you installed all updates correctly. Restart Windows if the service is running during installation.");
        }

        _asTraceServer = server;

        return server;




      } //get
    }




  }

}
