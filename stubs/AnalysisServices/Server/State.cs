// Stand-in for an Analysis Services server: the state its clients make — sessions, locks,
// object activity, the catalog and the server traces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Microsoft.AnalysisServices;

namespace AnalysisServicesStandIn
{
    class CatalogObject
    {
        public string Kind, ID, Name, DatabaseID;
        public long SizeKB;
        public DateTime LastProcessed = DateTime.Now;
        public List<CatalogObject> Children = new List<CatalogObject>();

        public string LockObjectId
        {
            get { return "<Object><DatabaseID>" + DatabaseID + "</DatabaseID><" + (Kind == "cube" ? "Cube" : "Dimension") + "ID>" + ID + "</" + (Kind == "cube" ? "Cube" : "Dimension") + "ID></Object>"; }
        }
    }

    class Session
    {
        public int ConnectionId, Spid, ClientProcessId;
        public string SessionId = Guid.NewGuid().ToString().ToUpperInvariant();
        public string User, Application, Database, LastCommand = string.Empty;
        public DateTime Start = DateTime.Now, LastCommandStart = DateTime.Now, LastCommandEnd = DateTime.Now;
        public long LastCommandElapsedMs, LastCommandCpuMs, CpuMs, Reads, Writes, ReadKB, WriteKB, MemoryKB, BytesSent, BytesReceived;
        public int CommandCount;
        public bool Active;
    }

    class Lock
    {
        public string Id = Guid.NewGuid().ToString().ToUpperInvariant();
        public string TransactionId = Guid.NewGuid().ToString().ToUpperInvariant();
        public Session Session;
        public CatalogObject Object;
        /// <summary>Analysis Services' lock type bits: 2 read, 4 write.</summary>
        public int Type;
        public bool Granted;
        public DateTime Created = DateTime.Now, GrantTime;
    }

    class Activity
    {
        public long CpuMs, Reads, ReadKB, Writes, WriteKB, AggregationHit, AggregationMiss, Hit, Miss;
    }

    class ServerTrace
    {
        public Trace Definition;
        public List<NetworkStream> Subscribers = new List<NetworkStream>();
    }

    static class State
    {
        public static readonly object Lock = new object();
        /// <summary>
        /// A fixed default version string, replaced only by the second command-line argument, where
        /// Analysis Services reports its own build.
        /// </summary>
        public static string Version = "10.0.1600.22";
        public static string ServerName = Environment.MachineName;
        public static List<CatalogObject> Databases = new List<CatalogObject>();
        public static List<Session> Sessions = new List<Session>();
        public static List<Lock> Locks = new List<Lock>();
        public static Dictionary<CatalogObject, Activity> Activity = new Dictionary<CatalogObject, Activity>();
        /// <summary>Objects whose data, and whose aggregations, were read since they were last processed.</summary>
        public static HashSet<CatalogObject> Cached = new HashSet<CatalogObject>(), AggregationsCached = new HashSet<CatalogObject>();
        public static Dictionary<string, ServerTrace> Traces = new Dictionary<string, ServerTrace>();

        public static void LoadCatalog(string path)
        {
            CatalogObject database = null;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split('\t');
                CatalogObject o = new CatalogObject { Kind = f[0], ID = f[1], Name = f[2], SizeKB = f.Length > 3 ? long.Parse(f[3]) : 64 };
                if (o.Kind == "database")
                    Databases.Add(database = o);
                else
                {
                    o.DatabaseID = database.ID;
                    database.Children.Add(o);
                }
            }
        }

        public static CatalogObject FindDatabase(string nameOrId)
        {
            return Databases.Find(d => string.Equals(d.ID, nameOrId, StringComparison.OrdinalIgnoreCase) || string.Equals(d.Name, nameOrId, StringComparison.OrdinalIgnoreCase));
        }

        public static Activity ActivityOf(CatalogObject o)
        {
            Activity a;
            if (!Activity.TryGetValue(o, out a))
                Activity.Add(o, a = new Activity());
            return a;
        }
    }
}
