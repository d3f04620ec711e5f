using System;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    /// <summary>
    /// The columns of a trace, and the category each event belongs to.
    /// </summary>
    public interface ITraceSchema
    {
        TraceColumnDefCollection Columns { get; }

        /// <summary>
        /// The category of an event, by the event's name; "Other" for an event it does not know.
        /// </summary>
        string GetEventCategory(string eventName);
    }

    public interface ITraceColumnDef
    {
        string Name { get; }
        string HeaderText { get; set; }
        bool AllowFilter { get; set; }
        bool AllowSort { get; set; }
        ColumnKind ColumnKind { get; }
        Type DataType { get; }
        Type DisplayType { get; }
        TraceColumn ColumnID { get; }
        Dictionary<object, object> LookupList { get; }
        Dictionary<object, Dictionary<object, object>> LookupDictionary { get; }
        int DefaultWidth { get; }
        bool IsIdentity { get; set; }
        string SqlTypeName { get; set; }
        object SqlType { get; set; }
        string TooltipText { get; set; }
        int ColumnCode { get; set; }
        object GetValueByLookup(object lookupValue);
    }

    public interface IEventClass
    {
        int EventID { get; }
        string EventClassName { get; }
        string Description { get; }
    }

    /// <summary>
    /// How a column's values are shown: as they are, through a lookup, as times, durations, text
    /// or binary data.
    /// </summary>
    public enum ColumnKind
    {
        Data,
        Lookup,
        Time,
        Duration,
        Text,
        Binary,
    }

    public enum SqlTraceVersion
    {
        SqlServer2000,
        SqlServer2005,
        SqlServer2008,
    }

    /// <summary>
    /// The trace columns the schemas know, with Analysis Services' column ids.
    /// </summary>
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
        BinaryData = 1000,
        RowNumber = 1001,
    }
}
