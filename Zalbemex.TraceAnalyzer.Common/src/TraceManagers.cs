/*
 * Keeps one trace manager per server id for the whole process and saves all of them on request.
 */
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement 
{
    public class TraceManagers
    {
        private static Dictionary<string, ITraceManager> _initializedTraceManagers = new Dictionary<string, ITraceManager>();
        


        public static ITraceManagerProvider TraceManagerProvider;

        /// <summary>
        /// TraceManagerProvider must be set before the first call for a new ServerID. The manager
        /// it creates is cached, so later calls with the same id return that instance even when a
        /// different connection object is passed.
        /// </summary>
        public static ITraceManager GetTraceManager(DbTools.Common.RecentConnection serverConn)
        {
            ITraceManager manager = null;
           if (!_initializedTraceManagers.TryGetValue(serverConn.ServerID, out manager))
            {
                manager = TraceManagerProvider.CreateTraceManager(serverConn);
                _initializedTraceManagers.Add(serverConn.ServerID, manager);
            }
            return manager;
        }

        public static void Save()
        {
            
            // Saves each cached manager in turn; an exception from one of them stops the rest.
            foreach (string serverId in _initializedTraceManagers.Keys)
            {
                _initializedTraceManagers[serverId].Save();
            }
        }


        public static Dictionary<string, ITraceManager> InitializedTraceManagers
        {
            get
            {
                return _initializedTraceManagers;
            }
        }
        
    }
}
