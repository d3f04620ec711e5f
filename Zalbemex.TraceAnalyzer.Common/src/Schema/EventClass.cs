/*
 * Describes trace event classes. EventClass pairs a numeric id with a name and a description, all
 * fixed at construction because it has only getters. EventClassCollection builds those entries and
 * finds one again by id. EventClassConsts gathers a set of event class ids for code that needs to
 * recognize specific events.
 */
using System.Collections.Generic;
using System.Collections;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    /// <summary>
    /// Read-only after construction; the constructor stores its arguments as given, null included.
    /// </summary>
    public class EventClass : IEventClass
    {
        private int _id;
        private string _className = "";
        private string _description = "";


        public EventClass(int id, string className, string longDesc)
        {
            _id = id;
            _className = className;
            _description = longDesc;
        }

        public int EventID
        {
            get
            {
                return _id;
            }
        }

        public string EventClassName
        {
            get
            {
                return _className;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }
    } // class EventClass

    public class EventClassCollection : CollectionBase
    {
        /// <summary>
        /// Wraps the three values in a new EventClass. Duplicate ids are not checked, so FindByID
        /// later returns whichever of them was added first.
        /// </summary>
        public void Add(int id, string caption, string description)
        {
            EventClass ecls = new EventClass(id, caption, description);
            this.List.Add(ecls);
        }

        /// <summary>
        /// Scans in insertion order and returns the first entry whose EventID matches, or null when
        /// none does.
        /// </summary>
        public EventClass FindByID(int id)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                EventClass ecls = List[i] as EventClass;
                if (ecls.EventID == id)
                    return ecls;
            }
            return null;
        }
    } // class EventClassCollection
    
    /// <summary>
    /// These are static readonly fields rather than constants, so they are read at run time and
    /// cannot be used as case labels in a switch.
    /// </summary>
    public class EventClassConsts
    {
        public static readonly int RPCCompleted = 10;
        public static readonly int RPCStarting = 11;
        public static readonly int SQLBatchCompleted = 12;
        public static readonly int SQLBatchStarting = 13;
        public static readonly int SQLStmtStarting = 40;
        public static readonly int SQLStmtCompleted = 41;
        public static readonly int SPStarting = 42;
        public static readonly int SPCompleted = 43;
        public static readonly int SPStmtStarting = 44;
        public static readonly int SPStmtCompleted = 45;
    }
}
