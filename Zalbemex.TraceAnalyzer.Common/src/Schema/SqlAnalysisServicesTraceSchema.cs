/*
 * Each instance builds the Analysis Services column list, giving every column a .NET type, an SQL
 * type and its DDL type text. One flat table fills both the EventClass lookup and the
 * name-to-category map, and subclass lookups are attached by event ID. Default is one shared
 * instance, created when the type is first used. SqlServerTraceSchema has no columns and puts
 * every event under "Other".
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    /// <summary>
    /// The columns of an Analysis Services trace, each with its SQL and .NET type; the event class
    /// lookup from Analysis Services' event ids to the event names, the event subclass lookups and
    /// each event's category.
    /// </summary>
    public class SqlAnalysisServicesTraceSchema : ITraceSchema
    {
        /// <summary>
        /// Entries are flat triples of ID, name and category, such as 9, "QueryBegin", "Queries
        /// Events". The constructor steps by 3, so the length must stay a multiple of 3, and IDs
        /// must be unique because LookupList.Add throws on a repeated key.
        /// </summary>
        private static readonly object[] Events =
        {
            1, "AuditLogin", "Security Audit", 2, "AuditLogout", "Security Audit", 3, "AuditBackupRestore", "Security Audit",
            4, "AuditServerStartsAndStops", "Security Audit", 18, "AuditObjectPermission", "Security Audit",
            5, "ProgressReportBegin", "Progress Reports", 6, "ProgressReportEnd", "Progress Reports",
            7, "ProgressReportCurrent", "Progress Reports", 8, "ProgressReportError", "Progress Reports",
            9, "QueryBegin", "Queries Events", 10, "QueryEnd", "Queries Events",
            11, "QuerySubcube", "Query Processing", 60, "GetDataFromAggregation", "Query Processing",
            61, "GetDataFromCache", "Query Processing", 70, "QueryCubeBegin", "Query Processing",
            71, "QueryCubeEnd", "Query Processing", 81, "QueryDimension", "Query Processing",
            15, "CommandBegin", "Command Events", 16, "CommandEnd", "Command Events",
            17, "Error", "Errors and Warnings",
            33, "ServerStateDiscoverBegin", "Discover Server State Events", 35, "ServerStateDiscoverEnd", "Discover Server State Events",
            36, "DiscoverBegin", "Discover Events", 38, "DiscoverEnd", "Discover Events",
            39, "Notification", "Notification Events", 40, "UserDefined", "Notification Events",
            41, "ExistingConnection", "Session Events", 42, "ExistingSession", "Session Events", 43, "SessionInitialize", "Session Events",
            65534, "TraceStart", "Other",
        };
        /// <summary>
        /// Every user of Default shares this instance, so a change to its columns, such as
        /// HeaderText, is seen everywhere.
        /// </summary>
        private static readonly SqlAnalysisServicesTraceSchema _default = new SqlAnalysisServicesTraceSchema();

        private TraceColumnDefCollection _columns = new TraceColumnDefCollection();
        /// <summary>
        /// Names are compared with OrdinalIgnoreCase, so "querybegin" still finds "Queries Events".
        /// </summary>
        private Dictionary<string, string> _categories = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static SqlAnalysisServicesTraceSchema Default
        {
            get { return _default; }
        }

        public SqlAnalysisServicesTraceSchema()
        {
            // RowNumber is added first and marked as identity; its DDL text carries IDENTITY(1,1).
            ITraceColumnDef rowNumber = Add<int>("RowNumber", ColumnKind.Data, SqlDbType.Int, "[int] IDENTITY(1,1)");
            rowNumber.IsIdentity = true;
            ITraceColumnDef eventClass = Add<int>("EventClass", ColumnKind.Lookup, SqlDbType.Int, "[int]");
            for (int i = 0; i < Events.Length; i += 3)
            {
                // Example: at i = 0 this adds 1 → "AuditLogin" and "AuditLogin" → "Security
                // Audit". Categories go through the indexer, so a repeated name overwrites its
                // category, while a repeated ID throws.
                eventClass.LookupList.Add(Events[i], Events[i + 1]);
                _categories[(string)Events[i + 1]] = (string)Events[i + 2];
            }
            ITraceColumnDef subclass = Add<int>("EventSubclass", ColumnKind.Lookup, SqlDbType.Int, "[int]");
            // One subclass dictionary is shared by several events. QueryBegin (9) and QueryEnd
            // (10) both use mdx, so subclass 0 of either resolves to "MdxQuery", and editing one
            // shared dictionary changes every event that uses it.
            Dictionary<object, object> mdx = new Dictionary<object, object> { { 0, "MdxQuery" } };
            Dictionary<object, object> process = new Dictionary<object, object> { { 4, "Process" } };
            Dictionary<object, object> cache = new Dictionary<object, object> { { 1, "CacheData" }, { 2, "NonCacheData" } };
            foreach (int id in new[] { 9, 10 })
                subclass.LookupDictionary.Add(id, mdx);
            foreach (int id in new[] { 5, 6, 7, 8, 15, 16 })
                subclass.LookupDictionary.Add(id, process);
            // QuerySubcube (11) and GetDataFromCache (61) share the cache lookup: 1 gives
            // "CacheData" and 2 gives "NonCacheData".
            foreach (int id in new[] { 11, 61 })
                subclass.LookupDictionary.Add(id, cache);
            Add<string>("TextData", ColumnKind.Text, SqlDbType.NText, "[ntext]");
            foreach (string name in new[] { "ConnectionID", "SPID", "ClientProcessID", "ObjectType", "Error" })
                Add<int>(name, ColumnKind.Data, SqlDbType.Int, "[int]");
            // The three time columns are DateTime in .NET and datetime in SQL.
            foreach (string name in new[] { "StartTime", "CurrentTime", "EndTime" })
                Add<DateTime>(name, ColumnKind.Time, SqlDbType.DateTime, "[datetime]");
            // Duration and CPUTime are stored as long values with ColumnKind.Duration.
            Add<long>("Duration", ColumnKind.Duration, SqlDbType.BigInt, "[bigint]");
            Add<long>("CPUTime", ColumnKind.Duration, SqlDbType.BigInt, "[bigint]");
            Add<long>("ProgressTotal", ColumnKind.Data, SqlDbType.BigInt, "[bigint]");
            // These ten text columns all map to nvarchar(4000) in the DDL.
            foreach (string name in new[] { "NTUserName", "NTDomainName", "NTCanonicalUserName", "ApplicationName", "DatabaseName",
                "ObjectName", "ObjectID", "ObjectPath", "ServerName", "SessionID" })
                Add<string>(name, ColumnKind.Data, SqlDbType.NVarChar, "[nvarchar](4000)");
            Add<string>("RequestParameters", ColumnKind.Text, SqlDbType.NText, "[ntext]");
            Add<byte[]>("BinaryData", ColumnKind.Binary, SqlDbType.Image, "[image]");
        }

        private ITraceColumnDef Add<T>(string name, ColumnKind kind, SqlDbType sqlType, string sqlTypeName)
        {
            // The column is returned as ITraceColumnDef so callers can set IsIdentity or fill
            // lookups after adding it; the collection holds this same object, so those changes are
            // seen there.
            TraceColumnDef<T, string, SqlDbType> column = new TraceColumnDef<T, string, SqlDbType>(name, kind);
            column.SqlType = sqlType;
            column.SqlTypeName = sqlTypeName;
            _columns.Add(column);
            return column;
        }

        public TraceColumnDefCollection Columns
        {
            get { return _columns; }
        }

        public string GetEventCategory(string eventName)
        {
            string category;
            // A null or unknown name gives "Other". Example: "QueryEnd" gives "Queries Events".
            return eventName != null && _categories.TryGetValue(eventName, out category) ? category : "Other";
        }
    }

    /// <summary>
    /// The SQL Server trace schema; only its type is used so far.
    /// </summary>
    public class SqlServerTraceSchema : ITraceSchema
    {
        /// <summary>
        /// No columns are ever added, so Columns stays empty.
        /// </summary>
        private TraceColumnDefCollection _columns = new TraceColumnDefCollection();

        public TraceColumnDefCollection Columns
        {
            get { return _columns; }
        }

        public string GetEventCategory(string eventName)
        {
            return "Other";
        }
    }
}
