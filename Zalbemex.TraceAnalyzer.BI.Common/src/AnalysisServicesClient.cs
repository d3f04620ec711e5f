/*
 * Wraps a server object that Tools creates from a RecentConnection, and exposes that server's
 * databases, cubes and dimensions along with its server-side traces. Metadata calls pass straight
 * to Tools helpers. The trace methods create, look up, start, stop, pause and delete traces by ID,
 * reaching the untyped server object through reflection. Every trace handed back as an ITrace
 * carries this client's connection and schema, so the schema given to the second constructor (null
 * with the first) goes with each trace.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Xml;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
    /// <summary>
    /// Analysis Services client
    /// </summary>
    public class AnalysisServicesClient
    {
        private RecentConnection _connection;
        /// <summary>
        /// Held as a plain object, so its members are reached by reflection; a member name it lacks
        /// fails only at run time.
        /// </summary>
        private object _server;
        /// <summary>
        /// Stays null when the one-argument constructor is used, and is copied onto every ITrace
        /// this client returns.
        /// </summary>
        private ITraceSchema _schema;

        public AnalysisServicesClient(RecentConnection connection)
        {
            _connection = connection;
            _server = Tools.CreateServerInstance(connection);
        }

        public AnalysisServicesClient(RecentConnection connection, ITraceSchema schema)
        {
            _connection = connection;
            _server = Tools.CreateServerInstance(connection);
            _schema = schema;
        }

        public RecentConnection Connection { get { return _connection; } }
        public ITraceSchema Schema { get { return _schema; } }

        /// <summary>
        /// Only a Refresh overload taking no parameters is matched and invoked on the server
        /// object.
        /// </summary>
        public void Refresh() { _server.GetType().GetMethod("Refresh", System.Type.EmptyTypes).Invoke(_server, null); }


        #region -- AMO/XMLA objects -------
        public void FillCubes(Database database)
        {
            Tools.FillCubes(_server, database);
        }

       

        public void FillDimensions(Database database)
        {
            Tools.FillDimensions(_server, database);
        }

        public List<Database> GetDatabases()
        {
            return Tools.GetDatabases(_server);
        }



        /// <summary>
        /// Uses DiscoverObjectType.Cube and, like the overload below, always the database named by
        /// the connection, not a caller-chosen one.
        /// </summary>
        public XmlReader GetDiscover(string cubeID)
        {
            return Tools.GetDiscover(_server, _connection.DatabaseName, cubeID, DiscoverObjectType.Cube);
        }

        public XmlReader GetDiscover(string cubeID, DiscoverObjectType objType)
        {
            return Tools.GetDiscover(_server, _connection.DatabaseName, cubeID, objType);
        }
        #endregion

        #region -- Server trace handling ----

        /// <summary>
        /// traceLocation picks the output. A string sets the server trace's log file, and a
        /// RecentConnection becomes the trace's RepositoryConnection. Any other type, or an empty
        /// string, sets neither.
        /// </summary>
        public ITrace CreateServerTrace(string traceId, object traceLocation, TraceStartOptions options)
        {
            string repositoryName = string.Empty;

            if (traceLocation is string) repositoryName = traceLocation.ToString();

            string traceName = options.TraceName;

            object serverTrace = Tools.GetServerTraceObject(_server, traceId, traceName);
            Type traceType = serverTrace.GetType();

            if (!string.IsNullOrEmpty(repositoryName))
            {
                traceType.GetProperty("LogFileName").SetValue(serverTrace, repositoryName, null);
                // The log file size of 10 is set only together with a log file name.
                traceType.GetProperty("LogFileSize").SetValue(serverTrace, 10, null);
            }

            // An EndTime no later than Utils.MinTime means no stop time was given, so StopTime
            // keeps whatever value the server object already has.
            if (options.EndTime > Utils.MinTime)
            {
                traceType.GetProperty("StopTime").SetValue(serverTrace, options.EndTime, null);
            }

            PropertyInfo piTraceEvents = traceType.GetProperty("Events");

            object oTraceEvents = piTraceEvents.GetValue(serverTrace, null);
            Type traceEventsType = oTraceEvents.GetType();
            // Resolves the Add overload that takes Tools.TraceEventClassType, so each event key
            // must map to that enum through GetTraceEventClassEnum.
            MethodInfo miTraceEvent = traceEventsType.GetMethod("Add", new Type[] { Tools.TraceEventClassType });

            // add all events & columns (from options)
            foreach (KeyValuePair<string, List<string>> item in options.TraceEvents)
            {

                // Each event is added inside its own try block. An unknown event name or a
                // rejected Add skips that event and all of its columns without any error, and the
                // loop moves on to the next event.
                try
                {
                    object traceEvent = miTraceEvent.Invoke(oTraceEvents, new object[] { Tools.GetTraceEventClassEnum(item.Key) });
                    object traceColumns = traceEvent.GetType().GetProperty("Columns").GetValue(traceEvent, null);
                    Type traceColumnsType = traceColumns.GetType();
                    MethodInfo miTraceColumns = traceColumnsType.GetMethod("Add", new Type[] { Tools.TraceColumnType });

                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        string columnId = item.Value[i];

                        try
                        {
                            object column = null;

                            try
                            {
                                // A column ID that cannot be converted leaves column null and is
                                // skipped. A failed Add on one column does not stop the remaining
                                // columns.
                                column = Tools.GetTraceColumnEnum(columnId);
                            }
                            catch { }

                            if (column != null)
                            {
                                miTraceColumns.Invoke(traceColumns, new object[] { column });
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }

            // update server info
            traceType.GetMethod("Update", new Type[] { }).Invoke(serverTrace, null);

            // create state sensing object & start trace (if needed)
            ITrace traceObject = Tools.CreateTraceObjectWrapper(serverTrace);

            // A start time at or before now starts the trace at once. For example, a start time
            // five minutes ahead only sets the state to Starting, and this method never calls
            // StartTrace for it.
            if (options.StartTime <= DateTime.Now)
            {
                // start now
                traceObject.StartTime = DateTime.Now;
                traceObject.TraceState = TraceState.Active;

                Tools.StartTrace(_server, traceId);
            }
            else
            {
                // start later
                traceObject.StartTime = options.StartTime;
                traceObject.TraceState = TraceState.Starting;
            }


            // Set after the start decision, so both branches get the connection and schema.
            traceObject.ServerConnection = _connection;
            traceObject.Schema = _schema;

            // now see if we should create a local copy
            if (traceLocation is RecentConnection)
            {
                traceObject.RepositoryConnection = (RecentConnection)traceLocation;
            }

            return traceObject;
        }

        public ITrace GetServerTrace(string traceId)
        {
            // Returns null when the server holds no trace with this ID, instead of building a
            // wrapper.
            object serverObject = Tools.GetServerTraceObject(_server, traceId, string.Empty, false);
            if (serverObject == null) return null;

            ITrace traceObject = Tools.CreateTraceObjectWrapper(serverObject, false);
            traceObject.ServerConnection = _connection;
            traceObject.Schema = _schema;

            return traceObject;
        }

        public void StartTrace(string traceId)
        {
            Tools.StartTrace(_server, traceId);
        }

        public void StopTrace(string traceId)
        {
            Tools.StopTrace(_server, traceId);
        }

        public void PauseTrace(string traceId)
        {
            Tools.PauseTrace(_server, traceId);
        }

        /// <summary>
        /// Sets the state in this order: a started trace becomes Active; a trace not started whose
        /// StartTime is still ahead becomes Starting; any other found trace becomes Stopped; a
        /// trace the server lacks becomes Unknown.
        /// </summary>
        public void UpdateTraceInformation(Trace trace)
        {
            object serverObject = Tools.GetServerTraceObject(_server, trace.ID, trace.Name, false);

            if (serverObject != null)
            {
                // Reads the reflected IsStarted property and casts it to bool; this assumes the
                // property exists and returns a bool.
                bool isStarted = (bool)serverObject.GetType().GetProperty("IsStarted").GetValue(serverObject, null);
                if (isStarted)
                {
                    trace.TraceState = TraceState.Active;
                    return;
                }

                // haven't reach the starting time yet, and ain't started?!
                if (trace.StartTime > DateTime.Now)
                {
                    trace.TraceState = TraceState.Starting;
                    return;
                }

                trace.TraceState = TraceState.Stopped;
                return;
            }

            trace.TraceState = TraceState.Unknown;
        }

        /// <summary>
        /// Unlike UpdateTraceInformation, it has no StartTime to check, so a trace waiting for a
        /// future start reports Stopped, never Starting.
        /// </summary>
        public TraceState GetTraceState(string id)
        {
            object serverObject = Tools.GetServerTraceObject(_server, id, string.Empty, false);
            if (serverObject != null)
            {
                bool isStarted = (bool)serverObject.GetType().GetProperty("IsStarted").GetValue(serverObject, null);
                return (isStarted) ? TraceState.Active : TraceState.Stopped;
            }
            return TraceState.Unknown;
        }

        public List<ITrace> GetServerTraces()
        {
            // Each trace listed by Tools is stamped below with this client's connection and
            // schema, matching the traces that CreateServerTrace and GetServerTrace return.
            List<ITrace> traceObjects = Tools.GetTraces(_server);

            for (int i = 0; i < traceObjects.Count; i++)
            {
                traceObjects[i].ServerConnection = _connection;
                traceObjects[i].Schema = _schema; 
            }

            return traceObjects;
        }

        public void DeleteTrace(string traceId)
        {
            // Passes the ID to Tools along with the server object.
            Tools.DeleteTrace(_server, traceId);
        }
        #endregion
    }
}
