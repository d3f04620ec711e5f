/*
 * Carries one trace event's values in a dictionary keyed by string. The first constructor keeps
 * the caller's dictionary itself, so changes made through Data are seen by the caller. The second
 * constructor starts with an empty dictionary.
 */
using System.Collections.Generic;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement
{
    public class TraceEventArgs
    {
        private Dictionary<string, object> _eventData;

        public TraceEventArgs(Dictionary<string, object> eventData)
        {
            _eventData = eventData;
        }

        public TraceEventArgs()
        {
            _eventData = new Dictionary<string, object>();
        }

        public Dictionary<string, object> Data
        {
            get
            {
                return _eventData;
            }
        }
        
    }
}
