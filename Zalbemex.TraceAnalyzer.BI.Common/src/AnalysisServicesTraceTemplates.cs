/*
 * Holds two built-in trace templates, "Default" and "Minimal", built once in the static
 * constructor and shared by every caller through one static list. Each template is a named set of
 * trace column names and event names. Lookup by name is case-insensitive and returns null when no
 * template matches.
 */
using System.Collections.Generic;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
    public class AnalysisServicesTraceTemplates
    {
        /// <summary>
        /// Templates returns this list itself, so a caller that adds or removes entries changes
        /// what every later GetTemplate call finds.
        /// </summary>
        static List<TraceTemplate> _templates;


        static AnalysisServicesTraceTemplates()
        {
            _templates = new List<TraceTemplate>();

            // Default selects 24 columns and 29 events, including audit, login, logout and
            // existing-connection and session events.
            TraceTemplate t = new TraceTemplate("Default");
            t.Columns.AddRange(new string[] { 
                "EventSubclass",
               "TextData",
               "ConnectionID",
               "NTUserName",
               "ApplicationName",
               "StartTime",
               "CurrentTime",
               "Duration",
               "DatabaseName",
               "ObjectName",
               "Error",
               "ClientProcessID",
               "SPID",
               "CPUTime",
               "NTDomainName",
               "RequestParameters",
               "ObjectID",
               "ObjectPath",
               "EndTime",
               "NTCanonicalUserName",
               "ProgressTotal",
               "ServerName",
               "SessionID",
               "ObjectType"
            });
            t.Events.AddRange(new string[] { 
               "CommandBegin",
               "CommandEnd",
               "DiscoverBegin",
               "DiscoverEnd",
               "ServerStateDiscoverBegin",
               "ServerStateDiscoverEnd",
               "Error",
               "Notification",
               "UserDefined",
               "ProgressReportBegin",
               "ProgressReportEnd",
               "ProgressReportCurrent",
               "ProgressReportError",
               "QueryBegin",
               "QueryEnd",
               "GetDataFromAggregation",
               "GetDataFromCache",
               "QueryCubeBegin",
               "QueryCubeEnd",
               "QueryDimension",
               "QuerySubcube",
               "AuditBackupRestore",
               "AuditLogin",
               "AuditLogout",
               "AuditObjectPermission",
               "AuditServerStartsAndStops",
               "ExistingConnection",
               "ExistingSession",
               "SessionInitialize"

		    });

            // Minimal keeps 20 of Default's 24 columns, dropping NTDomainName, RequestParameters,
            // NTCanonicalUserName and ProgressTotal, and only its first 21 events, leaving out the
            // audit, existing-connection, existing-session and session-initialize events.
            TraceTemplate t2 = new TraceTemplate("Minimal");
            t2.Columns.AddRange(new string[] { 
                "EventSubclass",
               "TextData",
               "ConnectionID",
               "NTUserName",
               "ApplicationName",
               "StartTime",
               "CurrentTime",
               "Duration",
               "DatabaseName",
               "ObjectName",
               "Error",
               "ClientProcessID",
               "SPID",
               "CPUTime",
               "ObjectID",
               "ObjectPath",
               "EndTime",
               "ServerName",
               "SessionID",
               "ObjectType"
            });
            t2.Events.AddRange(new string[] { 
               "CommandBegin",
               "CommandEnd",
               "DiscoverBegin",
               "DiscoverEnd",
               "ServerStateDiscoverBegin",
               "ServerStateDiscoverEnd",
               "Error",
               "Notification",
               "UserDefined",
               "ProgressReportBegin",
               "ProgressReportEnd",
               "ProgressReportCurrent",
               "ProgressReportError",
               "QueryBegin",
               "QueryEnd",
               "GetDataFromAggregation",
               "GetDataFromCache",
               "QueryCubeBegin",
               "QueryCubeEnd",
               "QueryDimension",
               "QuerySubcube"
            });

            // Default is added first, so it sits at index 0 in Templates and wins if a later entry
            // has the same name.
            _templates.Add(t);
            _templates.Add(t2);
        }

        public static TraceTemplate GetTemplate(string name)
        {
            for (int i = 0; i < _templates.Count; i++)
            {
                // The comparison ignores case, so "minimal" finds "Minimal"; a null name equals no
                // template name and yields null.
                if (string.Compare(name, _templates[i].Name, true) == 0)
                {
                    return _templates[i];
                }
            }
            return null;
        }

        public static List<TraceTemplate> Templates
        {
            get { return _templates; }
        }
    }
}
