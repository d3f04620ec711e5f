using System;
using System.Collections;

namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// Values kept by name; a name never set reads as null.
    /// </summary>
    [Serializable]
    public class HashbasedValueCollection
    {
        private Hashtable _values = new Hashtable();

        public object this[string name]
        {
            get { return _values[name]; }
            set { _values[name] = value; }
        }

        /// <summary>
        /// Names of the values set so far.
        /// </summary>
        public ICollection Names
        {
            get { return _values.Keys; }
        }
    }
}
