// Stand-in for an Analysis Services server: the rowsets of XMLA Discover requests, as typed
// tables (XML with their schema).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.AnalysisServices;

namespace AnalysisServicesStandIn
{
    static class Discover
    {
        static readonly string[] ServerState = { "DISCOVER_SESSIONS", "DISCOVER_CONNECTIONS", "DISCOVER_LOCKS", "DISCOVER_OBJECT_ACTIVITY" };

        static XmlDocument Load(string xmla)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmla);
            return doc;
        }

        static string Element(XmlDocument doc, string localName)
        {
            foreach (XmlElement e in doc.GetElementsByTagName("*"))
                if (e.LocalName == localName)
                    return e.InnerText.Trim();
            return null;
        }

        /// <summary>
        /// The statement of an XMLA Execute request.
        /// </summary>
        public static string Statement(string xmla)
        {
            return Element(Load(xmla), "Statement") ?? string.Empty;
        }

        public static string Run(Session session, string xmla)
        {
            XmlDocument doc = Load(xmla);
            string requestType = Element(doc, "RequestType") ?? string.Empty;
            bool serverState = ServerState.Contains(requestType);
            DateTime start = Program.Begin(session, requestType);
            Events.Fire(serverState ? TraceEventClass.ServerStateDiscoverBegin : TraceEventClass.DiscoverBegin, session, -1, requestType, start, null, 0, null);
            System.Diagnostics.Stopwatch work = System.Diagnostics.Stopwatch.StartNew();
            DataTable table;
            lock (State.Lock)
                table = Rowset(requestType, Element(doc, "CATALOG_NAME"), Element(doc, "CUBE_NAME"), session);
            long cpu = work.ElapsedMilliseconds;
            Program.End(session, cpu);
            Events.Fire(serverState ? TraceEventClass.ServerStateDiscoverEnd : TraceEventClass.DiscoverEnd, session, -1, requestType, start, DateTime.Now, cpu, null);
            StringWriter writer = new StringWriter();
            table.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        static DataTable Table(params object[] columns)
        {
            DataTable table = new DataTable("row");
            for (int i = 0; i < columns.Length; i += 2)
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            return table;
        }

        static DataTable Rowset(string requestType, string catalog, string cube, Session current)
        {
            DateTime now = DateTime.Now;
            bool v10 = !State.Version.StartsWith("9.");
            switch (requestType)
            {
                case "DISCOVER_SESSIONS":
                    {
                        DataTable t = Table("SESSION_ID", typeof(string), "SESSION_SPID", typeof(int), "SESSION_CONNECTION_ID", typeof(int),
                            "SESSION_USER_NAME", typeof(string), "SESSION_CURRENT_DATABASE", typeof(string), "SESSION_USED_MEMORY", typeof(long),
                            "SESSION_START_TIME", typeof(DateTime), "SESSION_ELAPSED_TIME_MS", typeof(long), "SESSION_LAST_COMMAND_START_TIME", typeof(DateTime),
                            "SESSION_LAST_COMMAND_END_TIME", typeof(DateTime), "SESSION_LAST_COMMAND_ELAPSED_TIME_MS", typeof(long), "SESSION_IDLE_TIME_MS", typeof(long),
                            "SESSION_CPU_TIME_MS", typeof(long), "SESSION_LAST_COMMAND", typeof(string), "SESSION_LAST_COMMAND_CPU_TIME_MS", typeof(long),
                            "SESSION_STATUS", typeof(int));
                        if (v10)
                            foreach (string c in new[] { "SESSION_READS", "SESSION_WRITES", "SESSION_READ_KB", "SESSION_WRITE_KB" })
                                t.Columns.Add(c, typeof(long));
                        foreach (Session s in State.Sessions)
                        {
                            DataRow r = t.Rows.Add(s.SessionId, s.Spid, s.ConnectionId, s.User, s.Database, s.MemoryKB, s.Start, (long)(now - s.Start).TotalMilliseconds,
                                s.LastCommandStart, s.LastCommandEnd, s.LastCommandElapsedMs, s.Active ? 0L : (long)(now - s.LastCommandEnd).TotalMilliseconds,
                                s.CpuMs, s.LastCommand, s.LastCommandCpuMs, s.Active ? 1 : 0);
                            if (v10)
                            {
                                r["SESSION_READS"] = s.Reads;
                                r["SESSION_WRITES"] = s.Writes;
                                r["SESSION_READ_KB"] = s.ReadKB;
                                r["SESSION_WRITE_KB"] = s.WriteKB;
                            }
                        }
                        return t;
                    }
                case "DISCOVER_CONNECTIONS":
                    {
                        DataTable t = Table("CONNECTION_ID", typeof(int), "CONNECTION_USER_NAME", typeof(string), "CONNECTION_HOST_NAME", typeof(string),
                            "CONNECTION_HOST_APPLICATION", typeof(string), "CONNECTION_START_TIME", typeof(DateTime), "CONNECTION_ELAPSED_TIME_MS", typeof(long),
                            "CONNECTION_LAST_COMMAND_START_TIME", typeof(DateTime), "CONNECTION_LAST_COMMAND_ELAPSED_TIME_MS", typeof(long),
                            "CONNECTION_IDLE_TIME_MS", typeof(long), "CONNECTION_BYTES_SENT", typeof(long), "CONNECTION_BYTES_RECEIVED", typeof(long));
                        foreach (Session s in State.Sessions)
                            t.Rows.Add(s.ConnectionId, s.User, "127.0.0.1", s.Application, s.Start, (long)(now - s.Start).TotalMilliseconds, s.LastCommandStart,
                                s.LastCommandElapsedMs, s.Active ? 0L : (long)(now - s.LastCommandEnd).TotalMilliseconds, s.BytesSent, s.BytesReceived);
                        return t;
                    }
                case "DISCOVER_LOCKS":
                    {
                        DataTable t = Table("SPID", typeof(int), "LOCK_ID", typeof(string), "LOCK_TRANSACTION_ID", typeof(string), "LOCK_OBJECT_ID", typeof(string),
                            "LOCK_STATUS", typeof(int), "LOCK_TYPE", typeof(int), "LOCK_CREATION_TIME", typeof(DateTime), "LOCK_GRANT_TIME", typeof(DateTime));
                        foreach (Lock l in State.Locks)
                            t.Rows.Add(l.Session.Spid, l.Id, l.TransactionId, l.Object.LockObjectId, l.Granted ? 1 : 0, l.Type, l.Created,
                                l.Granted ? (object)l.GrantTime : DBNull.Value);
                        return t;
                    }
                case "DISCOVER_OBJECT_ACTIVITY":
                    {
                        DataTable t = Table("OBJECT_PARENT_PATH", typeof(string), "OBJECT_ID", typeof(string), "OBJECT_CPU_TIME_MS", typeof(long),
                            "OBJECT_READS", typeof(long), "OBJECT_READ_KB", typeof(long), "OBJECT_WRITES", typeof(long), "OBJECT_WRITE_KB", typeof(long),
                            "OBJECT_AGGREGATION_HIT", typeof(long), "OBJECT_AGGREGATION_MISS", typeof(long), "OBJECT_HIT", typeof(long), "OBJECT_MISS", typeof(long));
                        foreach (KeyValuePair<CatalogObject, Activity> p in State.Activity)
                            t.Rows.Add(State.ServerName + "." + p.Key.DatabaseID, p.Key.ID, p.Value.CpuMs, p.Value.Reads, p.Value.ReadKB, p.Value.Writes,
                                p.Value.WriteKB, p.Value.AggregationHit, p.Value.AggregationMiss, p.Value.Hit, p.Value.Miss);
                        return t;
                    }
                case "MDSCHEMA_CUBES":
                case "MDSCHEMA_DIMENSIONS":
                    {
                        bool cubes = requestType == "MDSCHEMA_CUBES";
                        DataTable t = cubes
                            ? Table("CATALOG_NAME", typeof(string), "CUBE_NAME", typeof(string), "CUBE_TYPE", typeof(string), "LAST_DATA_UPDATE", typeof(DateTime))
                            : Table("CATALOG_NAME", typeof(string), "CUBE_NAME", typeof(string), "DIMENSION_NAME", typeof(string), "DIMENSION_UNIQUE_NAME", typeof(string));
                        CatalogObject database = State.FindDatabase(catalog ?? current.Database);
                        if (database == null)
                            throw new InvalidOperationException("The '" + catalog + "' database does not exist on the server.");
                        foreach (CatalogObject c in database.Children.Where(x => x.Kind == "cube"))
                        {
                            if (cube != null && !string.Equals(cube, c.Name, StringComparison.OrdinalIgnoreCase) && !string.Equals(cube, c.ID, StringComparison.OrdinalIgnoreCase))
                                continue;
                            // For MDSCHEMA_DIMENSIONS each cube's rows list every dimension in the
                            // database, not only the dimensions that belong to that cube as in
                            // Analysis Services.
                            if (cubes)
                                t.Rows.Add(database.Name, c.Name, "CUBE", c.LastProcessed);
                            else
                                foreach (CatalogObject d in database.Children.Where(x => x.Kind == "dimension"))
                                    t.Rows.Add(database.Name, c.Name, d.Name, "[" + d.Name + "]");
                        }
                        return t;
                    }
                case "DBSCHEMA_CATALOGS":
                    {
                        DataTable t = Table("CATALOG_NAME", typeof(string));
                        foreach (CatalogObject d in State.Databases)
                            t.Rows.Add(d.Name);
                        return t;
                    }
                case "DISCOVER_PROPERTIES":
                    {
                        DataTable t = Table("PropertyName", typeof(string), "PropertyDescription", typeof(string), "PropertyType", typeof(string), "Value", typeof(string));
                        // Only these three properties are returned, whatever the request asks for;
                        // Analysis Services returns its full property list and filters it by the
                        // requested property names.
                        t.Rows.Add("DbmsVersion", "The version of the server", "string", State.Version);
                        t.Rows.Add("ServerName", "The name of the server", "string", State.ServerName);
                        t.Rows.Add("Catalog", "The session's current database", "string", current.Database);
                        return t;
                    }
                default:
                    // Any request type other than the eight cases above throws, while Analysis
                    // Services answers many more schema rowsets.
                    throw new InvalidOperationException("The '" + requestType + "' request type is not supported.");
            }
        }
    }
}
