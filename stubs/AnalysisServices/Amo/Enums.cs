// Stand-in for the AMO client library (Microsoft.AnalysisServices): the trace event classes and
// columns, with Analysis Services' ids, the event subclasses and the XMLA request types.
namespace Microsoft.AnalysisServices
{
    public enum TraceEventClass
    {
        AuditLogin = 1,
        AuditLogout = 2,
        AuditBackupRestore = 3,
        AuditServerStartsAndStops = 4,
        ProgressReportBegin = 5,
        ProgressReportEnd = 6,
        ProgressReportCurrent = 7,
        ProgressReportError = 8,
        QueryBegin = 9,
        QueryEnd = 10,
        QuerySubcube = 11,
        CommandBegin = 15,
        CommandEnd = 16,
        Error = 17,
        AuditObjectPermission = 18,
        ServerStateDiscoverBegin = 33,
        ServerStateDiscoverEnd = 35,
        DiscoverBegin = 36,
        DiscoverEnd = 38,
        Notification = 39,
        UserDefined = 40,
        ExistingConnection = 41,
        ExistingSession = 42,
        SessionInitialize = 43,
        GetDataFromAggregation = 60,
        GetDataFromCache = 61,
        QueryCubeBegin = 70,
        QueryCubeEnd = 71,
        QueryDimension = 81,
    }

    public enum TraceColumn
    {
        EventClass = 0,
        EventSubclass = 1,
        CurrentTime = 2,
        StartTime = 3,
        EndTime = 4,
        Duration = 5,
        CPUTime = 6,
        ProgressTotal = 9,
        ObjectID = 11,
        ObjectType = 12,
        ObjectName = 13,
        ObjectPath = 14,
        Error = 24,
        ConnectionID = 25,
        DatabaseName = 28,
        NTUserName = 32,
        NTDomainName = 33,
        ClientProcessID = 36,
        ApplicationName = 37,
        SessionID = 39,
        NTCanonicalUserName = 40,
        SPID = 41,
        TextData = 42,
        ServerName = 43,
        RequestParameters = 44,
    }

    /// <summary>
    /// The subclasses of the events the stand-in server gives; None where an event has none.
    /// </summary>
    public enum TraceEventSubclass
    {
        None = -1,
        MdxQuery = 0,
        CacheData = 1,
        NonCacheData = 2,
        Process = 4,
    }

    public enum XmlaRequestType
    {
        Undefined,
        Execute,
        Discover,
    }
}
