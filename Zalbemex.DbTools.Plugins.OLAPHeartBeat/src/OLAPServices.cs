using System;
using System.Data;
using System.IO;
using System.Reflection;
using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat
{
    /// <summary>
    /// The plugin's calls into the Analysis Services client library (AMO), made by reflection.
    /// Its connections name their application OLAPHeartBeat, so the plugin can leave its own
    /// sessions out.
    /// </summary>
    public class OLAPServices
    {
        private static Assembly _amo;

        /// <summary>
        /// A connected AMO Server for the connection's server ("host:port").
        /// </summary>
        public object CreateServerInstance(RecentConnection connection)
        {
            if (_amo == null)
                _amo = Assembly.Load("Microsoft.AnalysisServices");
            object server = Activator.CreateInstance(_amo.GetType("Microsoft.AnalysisServices.Server", true));
            try
            {
                server.GetType().GetMethod("Connect", new Type[] { typeof(string) }).Invoke(server,
                    new object[] { "Data Source=" + connection.ServerName + ";Application Name=OLAPHeartBeat" });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            return server;
        }

        /// <summary>
        /// The major version of the connection's server, such as 10.
        /// </summary>
        public int GetVersion(RecentConnection connection)
        {
            object server = CreateServerInstance(connection);
            try
            {
                string version = (string)server.GetType().GetProperty("Version").GetValue(server, null);
                return int.Parse(version.Split('.')[0]);
            }
            finally
            {
                server.GetType().GetMethod("Disconnect").Invoke(server, null);
            }
        }

        /// <summary>
        /// Sends the discover request and gives its rowset as a typed table.
        /// </summary>
        public DataTable GetDiscoverToTable(object server, string xmla)
        {
            Type requestType = server.GetType().Assembly.GetType("Microsoft.AnalysisServices.XmlaRequestType", true);
            DataTable table = new DataTable();
            try
            {
                table.ReadXml((System.Xml.XmlReader)server.GetType().GetMethod("SendXmlaRequest").Invoke(server,
                    new object[] { Enum.Parse(requestType, "Discover"), new StringReader(xmla) }));
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            return table;
        }

        /// <summary>
        /// Refills the given table in place with the rowset; its own added columns stay.
        /// </summary>
        public void GetDiscoverToTable(object server, string xmla, DataTable table)
        {
            DataTable rowset = GetDiscoverToTable(server, xmla);
            table.BeginLoadData();
            table.Clear();
            table.Merge(rowset, false, MissingSchemaAction.Ignore);
            table.EndLoadData();
        }
    }

    /// <summary>
    /// The discover requests the plugin sends.
    /// </summary>
    public static class XmlaQueries
    {
        private const string Discover = "<Discover xmlns=\"urn:schemas-microsoft-com:xml-analysis\"><RequestType>{0}</RequestType><Restrictions><RestrictionList /></Restrictions><Properties /></Discover>";

        public static readonly string DISCOVER_SESSIONS = string.Format(Discover, "DISCOVER_SESSIONS");
        public static readonly string DISCOVER_CONNECTIONS = string.Format(Discover, "DISCOVER_CONNECTIONS");
        public static readonly string DISCOVER_LOCKS = string.Format(Discover, "DISCOVER_LOCKS");
        public static readonly string DISCOVER_OBJECT_ACTIVITY = string.Format(Discover, "DISCOVER_OBJECT_ACTIVITY");
    }
}
