// Stand-in for an Analysis Services server: listens on 127.0.0.1 (port from the command line,
// default 2383) for the stand-in AMO client library. Usage:
//   AnalysisServicesServer.exe [port] [version] [catalog file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AnalysisServices;

namespace AnalysisServicesStandIn
{
    static class Program
    {
        static int _lastConnectionId;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2383;
            if (args.Length > 1)
                State.Version = args[1];
            State.LoadCatalog(args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.txt"));
            // Only the loopback address is bound, so only clients on the same machine can connect,
            // where Analysis Services accepts connections on its network addresses.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Analysis Services stand-in " + State.Version + " listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            Session session = null;
            try
            {
                string request;
                while ((request = Wire.Read(stream)) != null)
                {
                    string[] lines = request.Split(new[] { '\n' }, 2);
                    string verb = lines[0], body = lines.Length > 1 ? lines[1] : string.Empty;
                    if (verb == "SUBSCRIBE")
                    {
                        Subscribe(body, stream);
                        return;
                    }
                    string answer;
                    try
                    {
                        if (verb == "HELLO")
                            answer = Hello(body, out session);
                        else if (session == null)
                            throw new InvalidOperationException("The connection has no session.");
                        else
                        {
                            session.BytesReceived += request.Length;
                            answer = Handle(session, verb, body);
                            session.BytesSent += answer.Length;
                        }
                        answer = "OK\n" + answer;
                    }
                    catch (Exception e)
                    {
                        answer = "ERROR\n" + e.Message;
                    }
                    Wire.Write(stream, answer);
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                client.Close();
                if (session != null)
                {
                    lock (State.Lock)
                    {
                        State.Sessions.Remove(session);
                        State.Locks.RemoveAll(l => l.Session == session);
                        Monitor.PulseAll(State.Lock);
                    }
                    Events.Fire(TraceEventClass.AuditLogout, session, -1, null, DateTime.Now, DateTime.Now, 0, null);
                }
            }
        }

        static string Hello(string body, out Session session)
        {
            string[] f = body.Split('\n');
            // The application and user are taken as the client sends them in HELLO, with no
            // authentication; Analysis Services takes the user from the authenticated Windows
            // identity.
            session = new Session { Application = f[0], User = f[1] };
            int clientPid;
            int.TryParse(f.Length > 3 ? f[3] : "0", out clientPid);
            session.ClientProcessId = clientPid;
            lock (State.Lock)
            {
                CatalogObject database = f[2].Length > 0 ? State.FindDatabase(f[2]) : State.Databases.FirstOrDefault();
                if (database == null)
                    throw new InvalidOperationException("The '" + f[2] + "' database does not exist on the server.");
                session.Database = database.Name;
                session.ConnectionId = session.Spid = Interlocked.Increment(ref _lastConnectionId);
                State.Sessions.Add(session);
            }
            Events.Fire(TraceEventClass.AuditLogin, session, -1, null, DateTime.Now, null, 0, null);
            return State.Version;
        }

        static string Handle(Session session, string verb, string body)
        {
            switch (verb)
            {
                case "CATALOG":
                    lock (State.Lock)
                        return string.Join("\n", State.Databases.SelectMany(d => new[] { "database\t" + d.ID + "\t" + d.Name }
                            .Concat(d.Children.Select(c => c.Kind + "\t" + c.ID + "\t" + c.Name))));
                case "TRACES":
                    lock (State.Lock)
                        return string.Join("\n", State.Traces.Values.Select(t => t.Definition.Format()));
                case "TRACE_UPDATE":
                    lock (State.Lock)
                    {
                        Trace definition = new Trace(null);
                        definition.Parse(body);
                        ServerTrace trace;
                        if (!State.Traces.TryGetValue(definition.ID, out trace))
                            State.Traces.Add(definition.ID, trace = new ServerTrace());
                        definition.IsStarted = trace.Definition != null && trace.Definition.IsStarted;
                        trace.Definition = definition;
                        return string.Empty;
                    }
                case "TRACE_START":
                case "TRACE_STOP":
                case "TRACE_DROP":
                    Events.Control(verb, body);
                    return string.Empty;
                case "XMLA":
                    string[] parts = body.Split(new[] { '\n' }, 2);
                    // For Execute only the text of a Statement element is run, so XMLA commands
                    // sent as XML elements with no statement fail the syntax check in Command,
                    // which Analysis Services would execute.
                    return parts[0] == "Discover" ? Discover.Run(session, parts[1]) : Command(session, Discover.Statement(parts[1]));
                case "EXECUTE":
                    return Command(session, body);
                default:
                    throw new InvalidOperationException("Unknown request " + verb + ".");
            }
        }

        /// <summary>
        /// PROCESS object [milliseconds] holds a write lock on the object while it runs; SELECT ...
        /// FROM [cube] reads the cube's data, from the cache when it was read before.
        /// </summary>
        static string Command(Session session, string command)
        {
            Match process = Regex.Match(command.Trim(), @"^PROCESS\s+\[?([^\]]+?)\]?(?:\s+(\d+))?$", RegexOptions.IgnoreCase);
            Match query = Regex.Match(command.Trim(), @"^SELECT\b.*\bFROM\s+\[([^\]]+)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Any statement other than PROCESS and SELECT ... FROM [cube] is rejected here, while
            // Analysis Services parses full MDX statements and XMLA commands.
            if (!process.Success && !query.Success)
                throw new InvalidOperationException("The syntax for '" + command.Trim().Split(' ')[0] + "' is incorrect. The stand-in runs PROCESS <object> [milliseconds] and SELECT ... FROM [cube].");
            CatalogObject target;
            lock (State.Lock)
            {
                CatalogObject database = State.FindDatabase(session.Database);
                string name = (process.Success ? process : query).Groups[1].Value;
                target = database.Children.Find(c => (query.Success ? c.Kind == "cube" : true)
                    && (string.Equals(c.ID, name, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)));
                if (target == null)
                    throw new InvalidOperationException("The '" + name + "' " + (query.Success ? "cube" : "object") + " was not found in the '" + session.Database + "' database.");
            }
            System.Diagnostics.Stopwatch work = System.Diagnostics.Stopwatch.StartNew();
            TimeSpan idle = TimeSpan.Zero;
            DateTime start = Begin(session, command);
            TraceEventClass beginEvent = process.Success ? TraceEventClass.CommandBegin : TraceEventClass.QueryBegin;
            int subclass = process.Success ? 4 : 0;
            Events.Fire(beginEvent, session, subclass, command, start, null, 0, null);
            Lock held = new Lock { Session = session, Object = target, Type = process.Success ? 4 : 2 };
            string answer;
            lock (State.Lock)
            {
                State.Locks.Add(held);
                System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
                // a write lock waits for every other lock on the object, a read lock for writers
                while (State.Locks.Any(l => l != held && l.Granted && l.Object == target && (held.Type == 4 || l.Type == 4)))
                    Monitor.Wait(State.Lock);
                idle += waited.Elapsed;
                held.Granted = true;
                held.GrantTime = DateTime.Now;
            }
            try
            {
                if (process.Success)
                {
                    Events.Fire(TraceEventClass.ProgressReportBegin, session, 4, "Processing " + target.Name, DateTime.Now, null, 0, target);
                    int milliseconds = process.Groups[2].Success ? int.Parse(process.Groups[2].Value) : 0;
                    // Processing only waits the given number of milliseconds and reads no source
                    // data, unlike Analysis Services processing.
                    Thread.Sleep(milliseconds);
                    idle += TimeSpan.FromMilliseconds(milliseconds);
                    lock (State.Lock)
                    {
                        State.Cached.Remove(target);
                        State.AggregationsCached.Remove(target);
                        Activity a = State.ActivityOf(target);
                        a.Writes++;
                        a.WriteKB += target.SizeKB;
                        session.Writes++;
                        session.WriteKB += target.SizeKB;
                        target.LastProcessed = DateTime.Now;
                    }
                    Events.Fire(TraceEventClass.ProgressReportEnd, session, 4, "Processed " + target.Name, DateTime.Now, DateTime.Now, 0, target);
                    answer = "Processed " + target.Name + ".";
                }
                else
                {
                    Events.Fire(TraceEventClass.QueryCubeBegin, session, -1, null, DateTime.Now, null, 0, target);
                    bool hit, aggregationHit;
                    lock (State.Lock)
                    {
                        Activity a = State.ActivityOf(target);
                        hit = !State.Cached.Add(target);
                        aggregationHit = !State.AggregationsCached.Add(target);
                        if (hit) a.Hit++; else a.Miss++;
                        if (aggregationHit) a.AggregationHit++; else a.AggregationMiss++;
                        if (!hit)
                        {
                            a.Reads++;
                            a.ReadKB += target.SizeKB;
                            session.Reads++;
                            session.ReadKB += target.SizeKB;
                            session.MemoryKB += target.SizeKB;
                        }
                    }
                    Events.Fire(TraceEventClass.QuerySubcube, session, hit ? 1 : 2, null, DateTime.Now, DateTime.Now, 0, target);
                    if (hit)
                        Events.Fire(TraceEventClass.GetDataFromCache, session, 1, null, DateTime.Now, DateTime.Now, 0, target);
                    if (aggregationHit)
                        Events.Fire(TraceEventClass.GetDataFromAggregation, session, -1, null, DateTime.Now, DateTime.Now, 0, target);
                    Events.Fire(TraceEventClass.QueryCubeEnd, session, -1, null, DateTime.Now, DateTime.Now, 0, target);
                    answer = target.Name + ": " + (hit ? "read from the cache" : "read " + target.SizeKB + " KB") + ".";
                }
            }
            finally
            {
                lock (State.Lock)
                {
                    State.Locks.Remove(held);
                    Monitor.PulseAll(State.Lock);
                }
            }
            // CPU time is wall time less the lock wait and the processing sleep, not time measured
            // on the processor as Analysis Services reports it.
            long cpu = (long)(work.Elapsed - idle).TotalMilliseconds;
            lock (State.Lock)
                State.ActivityOf(target).CpuMs += cpu;
            End(session, cpu);
            Events.Fire(process.Success ? TraceEventClass.CommandEnd : TraceEventClass.QueryEnd, session, subclass, command, start, DateTime.Now, cpu, null);
            return answer;
        }

        public static DateTime Begin(Session session, string command)
        {
            lock (State.Lock)
            {
                session.Active = true;
                session.LastCommand = command;
                session.LastCommandStart = DateTime.Now;
                session.CommandCount++;
                return session.LastCommandStart;
            }
        }

        public static void End(Session session, long cpuMs)
        {
            lock (State.Lock)
            {
                session.Active = false;
                session.LastCommandEnd = DateTime.Now;
                session.LastCommandElapsedMs = (long)(session.LastCommandEnd - session.LastCommandStart).TotalMilliseconds;
                session.LastCommandCpuMs = cpuMs;
                session.CpuMs += cpuMs;
            }
        }

        static void Subscribe(string traceId, NetworkStream stream)
        {
            lock (State.Lock)
            {
                ServerTrace trace;
                if (!State.Traces.TryGetValue(traceId, out trace))
                    return;
                trace.Subscribers.Add(stream);
            }
            // held open until the client or the trace's stop closes it
            while (Wire.Read(stream) != null)
            {
            }
        }
    }
}
