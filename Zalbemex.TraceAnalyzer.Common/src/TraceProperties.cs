using System;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement
{
    /// <summary>
    /// What a caller learns of a trace; it crosses remoting by value.
    /// </summary>
    [Serializable]
    public class TraceProperties
    {
        private SortedDictionary<string, double> _eventsByCategories = new SortedDictionary<string, double>();

        public string ID { get; set; }
        public TraceState State { get; set; }
        public int RowCount { get; set; }

        public SortedDictionary<string, double> EventsByCategories
        {
            get { return _eventsByCategories; }
            set { _eventsByCategories = value; }
        }
    }
}
