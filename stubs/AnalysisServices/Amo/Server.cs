// Stand-in for the AMO client library (Microsoft.AnalysisServices): the server object, which
// connects to the stand-in Analysis Services server and sends it requests.
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Xml;

namespace Microsoft.AnalysisServices
{
    [Serializable]
    public class AmoException : Exception
    {
        public AmoException(string message) : base(message)
        {
        }

        protected AmoException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    public class Server : IDisposable
    {
        private TcpClient _client;
        private Stream _stream;
        private DatabaseCollection _databases = new DatabaseCollection();
        private TraceCollection _traces;

        public Server()
        {
            _traces = new TraceCollection(this);
        }

        public DatabaseCollection Databases
        {
            get { return _databases; }
        }

        public TraceCollection Traces
        {
            get { return _traces; }
        }

        public string Version { get; private set; }

        public string ConnectionString { get; private set; }

        internal string DataSource { get; private set; }

        public bool Connected
        {
            get { return _client != null; }
        }

        /// <summary>
        /// Connects with a connection string holding Data Source (host:port), Application Name,
        /// and optionally Initial Catalog and User ID.
        /// </summary>
        public void Connect(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            ConnectionString = connectionString;
            DataSource = Value(builder, "Data Source");
            try
            {
                // Data Source must be a host or host:port here; a named instance or an HTTP
                // address, both of which AMO accepts, is not understood.
                _client = Wire.Open(DataSource);
            }
            catch (SocketException e)
            {
                // A failed connection comes out as a plain AmoException carrying the socket
                // message, whereas AMO reports it as ConnectionException, a subclass of
                // AmoException.
                throw new AmoException("A connection cannot be made to " + DataSource + ": " + e.Message);
            }
            _stream = _client.GetStream();
            string user = Value(builder, "User ID");
            Version = Call("HELLO\n" + Value(builder, "Application Name") + "\n" + (user.Length > 0 ? user : Environment.UserName) + "\n"
                + Value(builder, "Initial Catalog") + "\n" + Process.GetCurrentProcess().Id);
            Refresh();
        }

        static string Value(DbConnectionStringBuilder builder, string key)
        {
            object value;
            return builder.TryGetValue(key, out value) ? value.ToString() : string.Empty;
        }

        public void Disconnect()
        {
            if (_client != null)
                _client.Close();
            _client = null;
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Reloads the databases (with their cubes and dimensions) and the traces from the server.
        /// </summary>
        public void Refresh()
        {
            _databases.Clear();
            Database database = null;
            foreach (string line in Lines(Call("CATALOG")))
            {
                string[] f = line.Split('\t');
                if (f[0] == "database")
                    _databases.Add(database = new Database { ID = f[1], Name = f[2] });
                else if (f[0] == "cube")
                    database.Cubes.Add(new Cube { ID = f[1], Name = f[2] });
                else
                    database.Dimensions.Add(new Dimension { ID = f[1], Name = f[2] });
            }
            _traces.Load(Lines(Call("TRACES")));
        }

        /// <summary>
        /// Sends an XMLA request; a Discover answers with its rowset (a typed table in XML with its
        /// schema).
        /// </summary>
        public XmlReader SendXmlaRequest(XmlaRequestType requestType, TextReader xmla)
        {
            return XmlReader.Create(new StringReader(Call("XMLA\n" + requestType + "\n" + xmla.ReadToEnd())));
        }

        /// <summary>
        /// Runs a command in this connection's session and gives back the server's answer.
        /// </summary>
        public string Execute(string command)
        {
            // Returns the answer text and throws AmoException when the server does not answer OK;
            // AMO's Execute returns an XmlaResultCollection and reports server errors inside it
            // instead of throwing.
            return Call("EXECUTE\n" + command);
        }

        internal string Call(string request)
        {
            if (_stream == null)
                throw new AmoException("The server is not connected.");
            string answer;
            lock (this)
            {
                Wire.Write(_stream, request);
                answer = Wire.Read(_stream);
            }
            if (answer == null)
                throw new AmoException("The connection to the server was lost.");
            int newLine = answer.IndexOf('\n');
            string status = newLine < 0 ? answer : answer.Substring(0, newLine);
            string rest = newLine < 0 ? string.Empty : answer.Substring(newLine + 1);
            if (status != "OK")
                throw new AmoException(rest);
            return rest;
        }

        internal static string[] Lines(string text)
        {
            return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
