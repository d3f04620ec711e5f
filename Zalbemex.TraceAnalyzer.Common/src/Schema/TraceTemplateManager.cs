/*
 * Keeps named trace templates. Each template is a list of column names and a list of event names,
 * and membership in either list is tested ignoring case.
 */
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    public class TraceTemplateManager
    {
        private System.Collections.Generic.List<TraceTemplate> _templates = new System.Collections.Generic.List<TraceTemplate>();


        /// <summary>
        /// Returns the list itself; callers add and remove templates through it.
        /// </summary>
        public List<TraceTemplate> Templates
        {
            get
            {
                return _templates;
            }
        }


    }

    public class TraceTemplate
    {
        private string _name = string.Empty;
        private List<string> _columns = new List<string>();
        private List<string> _events = new List<string>();

        public TraceTemplate(string name)
        {
            _name = name;
        }


        /// <summary>
        /// List.Find returns null when nothing matches, and IsNullOrEmpty turns that into false;
        /// the comparison ignores case.
        /// </summary>
        public bool HasColumn(string colName)
        {
            return !string.IsNullOrEmpty(_columns.Find(str => string.Compare(str, colName, true) == 0));
        }

        public bool HasEvent(string eventName)
        {
            return !string.IsNullOrEmpty(_events.Find(str => string.Compare(str, eventName, true) == 0));
        }


        public List<string> Columns
        {
            get
            {
                return _columns;
            }
        }

        public List<string> Events
        {
            get
            {
                return _events;
            }
        }

        public string Name
        {
            get { return _name; }
        }

       
    }
}
