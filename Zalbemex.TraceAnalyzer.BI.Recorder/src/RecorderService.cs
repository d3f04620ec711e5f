/*
 * Runs as a Windows service that publishes AnalysisServicesTraceServer as a remoting singleton and
 * sets itself as the provider of trace managers. Managers created on the server side are therefore
 * RecorderTraceManager instances, which keep their files in the service's base directory and
 * prefix their trace IDs. OnStart installs the provider before registering the channel and the
 * type, so the first remote call already finds it. OnStop saves all managers before it releases
 * the channel.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common;
using Zalbemex.TraceAnalyzer.BI.Common.ServiceInterop;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.BI.Recorder
{
    /// <summary>
    /// The background trace recorder: serves AnalysisServicesTraceServer over remoting at
    /// tcp://localhost:1978/BITraceService.rem, with server-side trace managers.
    /// </summary>
    public class RecorderService : ServiceBase, ITraceManagerProvider
    {
        private TcpChannel _channel = new TcpChannel(1978);

        public RecorderService()
        {
            ServiceName = "BITraceRecorderService";
        }

        public ITraceManager CreateTraceManager(RecentConnection serverConn)
        {
            // The service's base directory serves as each manager's path.
            return new RecorderTraceManager(serverConn, AppDomain.CurrentDomain.BaseDirectory);
        }

        protected override void OnStart(string[] args)
        {
            TraceManagers.TraceManagerProvider = this;
            ChannelServices.RegisterChannel(_channel, false);
            // In Singleton mode one server object answers every client.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(AnalysisServicesTraceServer), "BITraceService.rem", WellKnownObjectMode.Singleton);
        }

        protected override void OnStop()
        {
            // Saving comes first, while the managers are still reachable.
            TraceManagers.Save();
            // the channel's listener would keep the process running
            ChannelServices.UnregisterChannel(_channel);
        }

        static void Main()
        {
            ServiceBase.Run(new RecorderService());
        }
    }

    /// <summary>
    /// A server-side trace manager whose traces are the recorder's: their ids start with
    /// "longrun_".
    /// </summary>
    public class RecorderTraceManager : AnalysisServicesTraceManagerBase
    {
        public RecorderTraceManager(RecentConnection conn, string path)
            : base(conn, path, SqlAnalysisServicesTraceSchema.Default)
        {
        }

        public override string GetNewTraceId()
        {
            // Example: a base ID of "abc" becomes "longrun_abc".
            return "longrun_" + base.GetNewTraceId();
        }
    }
}
