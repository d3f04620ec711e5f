/*
 * Drives Analysis Services through AMO objects held as plain objects, calling their members by
 * reflection. It loads the assembly once, builds connection strings, copies database, cube and
 * dimension names and IDs into the suite's schema objects, sends XMLA Discover requests, and
 * finds, creates, starts, stops and drops server traces. The server object returned by
 * CreateServerInstance is passed back into every other call. GetTraces and
 * CreateTraceObjectWrapper turn server traces into Trace objects, whose events arrive through an
 * emitted bridge type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;
using System.Xml;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
    /// <summary>
    /// The calls into the Analysis Services client library (AMO), made by reflection so that the
    /// library is needed only at run time.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// The application name of the suite's own connections; the traces drop their events.
        /// </summary>
        public const string ApplicationName = "Zalbemex.TraceAnalyzer";

        /// <summary>
        /// Holds the loaded AMO assembly; it stays null until Amo is first read.
        /// </summary>
        private static Assembly _amo;

        private static Assembly Amo
        {
            get
            {
                // The assembly is loaded by name on first use, so a missing AMO install only shows
                // up as an Assembly.Load exception on the first call that needs it.
                if (_amo == null)
                    _amo = Assembly.Load("Microsoft.AnalysisServices");
                return _amo;
            }
        }

        public static Type TraceEventClassType
        {
            // With throwOnError set to true, a missing type throws instead of returning null.
            get { return Amo.GetType("Microsoft.AnalysisServices.TraceEventClass", true); }
        }

        public static Type TraceColumnType
        {
            get { return Amo.GetType("Microsoft.AnalysisServices.TraceColumn", true); }
        }

        public static object GetTraceEventClassEnum(string name)
        {
            // Enum.Parse matches member names case-sensitively and throws ArgumentException for an
            // unknown name; the result is a boxed AMO enum value.
            return Enum.Parse(TraceEventClassType, name);
        }

        public static object GetTraceColumnEnum(string name)
        {
            return Enum.Parse(TraceColumnType, name);
        }

        private static object Get(object target, string property)
        {
            // A property name the target lacks makes GetProperty return null, so it surfaces here
            // as a NullReferenceException.
            return target.GetType().GetProperty(property).GetValue(target, null);
        }

        private static object Call(object target, string method, params object[] args)
        {
            // The overload is chosen from the runtime types of the arguments, so every argument
            // must be non-null. For example, Find with a string ID selects Find(string).
            // Exceptions from the target come back wrapped in TargetInvocationException.
            Type[] types = Array.ConvertAll(args, a => a.GetType());
            return target.GetType().GetMethod(method, types).Invoke(target, args);
        }

        /// <summary>
        /// A connected AMO Server for the connection's server ("host:port").
        /// </summary>
        public static object CreateServerInstance(RecentConnection connection)
        {
            // The Server type is created with its parameterless constructor.
            object server = Activator.CreateInstance(Amo.GetType("Microsoft.AnalysisServices.Server", true));
            // Example: ServerName "srv" and DatabaseName "Sales" give "Data Source=srv;Application
            // Name=Zalbemex.TraceAnalyzer;Initial Catalog=Sales"; with no database name the
            // Initial Catalog part is left off.
            string connectionString = "Data Source=" + connection.ServerName + ";Application Name=" + ApplicationName;
            if (!string.IsNullOrEmpty(connection.DatabaseName))
                connectionString += ";Initial Catalog=" + connection.DatabaseName;
            try
            {
                Call(server, "Connect", connectionString);
            }
            catch (TargetInvocationException e)
            {
                // The reflection wrapper is removed so callers see AMO's own connection exception.
                throw e.InnerException;
            }
            return server;
        }

        public static List<Database> GetDatabases(object server)
        {
            List<Database> result = new List<Database>();
            // The Databases collection is walked through the non-generic IEnumerable, reading Name
            // and ID from each item.
            foreach (object database in (IEnumerable)Get(server, "Databases"))
                result.Add(new Database((string)Get(database, "Name"), (string)Get(database, "ID")));
            return result;
        }

        private static object FindDatabase(object server, Database database)
        {
            // The database is looked up by its ID, not its name.
            return Call(Get(server, "Databases"), "Find", database.ID);
        }

        public static void FillCubes(object server, Database database)
        {
            // Clearing first makes a repeated call replace the list instead of appending to it.
            database.Cubes.Clear();
            foreach (object cube in (IEnumerable)Get(FindDatabase(server, database), "Cubes"))
                database.Cubes.Add(new Cube((string)Get(cube, "Name"), (string)Get(cube, "ID")));
        }

        public static void FillDimensions(object server, Database database)
        {
            database.Dimensions.Clear();
            foreach (object dimension in (IEnumerable)Get(FindDatabase(server, database), "Dimensions"))
                database.Dimensions.Add(new Dimension((string)Get(dimension, "Name"), (string)Get(dimension, "ID")));
        }

        /// <summary>
        /// Discovers the cubes or dimensions of a database (restricted to a cube when one is
        /// given) or the server properties; the answer is the rowset.
        /// </summary>
        public static XmlReader GetDiscover(object server, string databaseName, string cubeID, DiscoverObjectType objectType)
        {
            // Cube maps to MDSCHEMA_CUBES and Dimension to MDSCHEMA_DIMENSIONS; any other value
            // sends DISCOVER_PROPERTIES.
            string requestType = objectType == DiscoverObjectType.Cube ? "MDSCHEMA_CUBES"
                : objectType == DiscoverObjectType.Dimension ? "MDSCHEMA_DIMENSIONS" : "DISCOVER_PROPERTIES";
            string restrictions = string.Empty;
            // Every type except ServerProperties adds restrictions; an empty name or ID leaves its
            // element out.
            if (objectType != DiscoverObjectType.ServerProperties)
            {
                if (!string.IsNullOrEmpty(databaseName))
                    restrictions += "<CATALOG_NAME>" + SecurityElement.Escape(databaseName) + "</CATALOG_NAME>";
                // SecurityElement.Escape keeps the XML well formed, so databaseName "A&B" becomes
                // "<CATALOG_NAME>A&amp;B</CATALOG_NAME>".
                if (!string.IsNullOrEmpty(cubeID))
                    restrictions += "<CUBE_NAME>" + SecurityElement.Escape(cubeID) + "</CUBE_NAME>";
            }
            // An empty RestrictionList element is still sent when there are no restrictions.
            string xmla = "<Discover xmlns=\"urn:schemas-microsoft-com:xml-analysis\"><RequestType>" + requestType
                + "</RequestType><Restrictions><RestrictionList>" + restrictions + "</RestrictionList></Restrictions><Properties /></Discover>";
            object discover = Enum.Parse(Amo.GetType("Microsoft.AnalysisServices.XmlaRequestType", true), "Discover");
            // This call is invoked directly, so a failure arrives wrapped in
            // TargetInvocationException, unlike in CreateServerInstance. The returned reader
            // belongs to the caller.
            return (XmlReader)server.GetType().GetMethod("SendXmlaRequest").Invoke(server, new object[] { discover, new StringReader(xmla) });
        }

        public static object GetServerTraceObject(object server, string traceId, string traceName)
        {
            // This overload adds the trace when the server does not have it.
            return GetServerTraceObject(server, traceId, traceName, true);
        }

        /// <summary>
        /// The server's trace with this id, added when create is set; null when it has none.
        /// </summary>
        public static object GetServerTraceObject(object server, string traceId, string traceName, bool create)
        {
            object traces = Get(server, "Traces");
            // a lookup reads the server's current traces and their states
            if (!create)
                Call(server, "Refresh");
            object trace = Call(traces, "Find", traceId);
            // A new trace is named after its ID when no name is given, so ("", "t1") calls
            // Add("t1", "t1").
            if (trace == null && create)
                trace = Call(traces, "Add", string.IsNullOrEmpty(traceName) ? traceId : traceName, traceId);
            // The result is null only when create is false and the ID was not found.
            return trace;
        }

        public static ITrace CreateTraceObjectWrapper(object serverTrace)
        {
            // This overload treats the trace as new, so its state is not read from the server.
            return CreateTraceObjectWrapper(serverTrace, true);
        }

        /// <summary>
        /// A Trace for the server trace, whose OnEvent reaches it through the bridge type; a trace
        /// that is not new takes its state from the server.
        /// </summary>
        public static ITrace CreateTraceObjectWrapper(object serverTrace, bool isNew)
        {
            // Name, ID and LogFileName are copied once, when the wrapper is built.
            Trace trace = new Trace((string)Get(serverTrace, "Name"), (string)Get(serverTrace, "ID"));
            trace.LogFileName = (string)Get(serverTrace, "LogFileName");
            if (!isNew)
                trace.TraceState = (bool)Get(serverTrace, "IsStarted") ? TraceState.Active : TraceState.Stopped;
            EventInfo onEvent = serverTrace.GetType().GetEvent("OnEvent");
            // The second parameter of the handler delegate's Invoke gives the event-args type, and
            // the bridge type is built for it so that the handler signature matches OnEvent.
            Type argsType = onEvent.EventHandlerType.GetMethod("Invoke").GetParameters()[1].ParameterType;
            // The bridge receives the Trace through its constructor.
            object bridge = Activator.CreateInstance(AssemblyEmitHelper.GetTraceEventBridgeType(argsType), trace);
            // Events now flow from the server trace to the bridge's OnTraceEvent and on to the
            // Trace. Each call attaches another handler, so wrapping the same server trace twice
            // attaches two bridges.
            onEvent.AddEventHandler(serverTrace, Delegate.CreateDelegate(onEvent.EventHandlerType, bridge, "OnTraceEvent"));
            // Tag keeps the AMO trace reachable from the wrapper.
            trace.Tag = serverTrace;
            return trace;
        }

        public static void StartTrace(object server, string traceId)
        {
            // The lookup refreshes first and creates nothing. An ID the server lacks gives null,
            // and Call then throws a NullReferenceException.
            Call(GetServerTraceObject(server, traceId, string.Empty, false), "Start");
        }

        public static void StopTrace(object server, string traceId)
        {
            Call(GetServerTraceObject(server, traceId, string.Empty, false), "Stop");
        }

        /// <summary>
        /// A paused trace is stopped on the server; starting it again resumes it.
        /// </summary>
        public static void PauseTrace(object server, string traceId)
        {
            // No separate pause exists on the server side.
            StopTrace(server, traceId);
        }

        public static void DeleteTrace(object server, string traceId)
        {
            object trace = GetServerTraceObject(server, traceId, string.Empty, false);
            // Unlike starting and stopping, an ID the server lacks is ignored here.
            if (trace != null)
                Call(trace, "Drop");
        }

        public static List<ITrace> GetTraces(object server)
        {
            // Refresh makes the Traces collection reflect the server's current traces.
            Call(server, "Refresh");
            List<ITrace> result = new List<ITrace>();
            foreach (object trace in (IEnumerable)Get(server, "Traces"))
                result.Add(CreateTraceObjectWrapper(trace, false));
            return result;
        }
    }
}
