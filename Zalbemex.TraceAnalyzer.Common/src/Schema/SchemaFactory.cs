/*
 * Describes the columns of a trace schema and finds them again. TraceColumnDef takes its .NET data
 * type and display type from its first two type parameters. It stores a native SQL type of the
 * third type parameter but exposes it as object through SqlType. Its name is matched to the
 * TraceColumn enum when possible, and its lookup list maps stored values to display values, which
 * GetValueByLookup maps back. TraceColumnDefCollection is a list of these definitions, searched by
 * name ignoring case or by TraceColumn id.
 */
using System;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    public class TraceColumnDef<TDataType, TDisplayType, TNativeSqlType> : ITraceColumnDef
    {
        private TraceColumn _columnType;
        private ColumnKind _columnKind;
        private bool _identity;
        private TNativeSqlType _sqlType;
        private string _name = string.Empty;
        /// <summary>
        /// Maps a stored key to its display value; GetValueByLookup searches the values and returns
        /// the key.
        /// </summary>
        private Dictionary<object, object> _lookupList = new Dictionary<object, object>();
        private bool _allowFilter = true, _allowSort = true;
        private string _headerText = string.Empty;
        private int _defWidth = 100;
        private string _sqlTypeName = "[int]";
        private string _tooltip = string.Empty;
        /// <summary>
        /// Stays -1 until ColumnCode is set.
        /// </summary>
        private int _code = -1;

        private Dictionary<object, Dictionary<object, object>> _lookupDictionary = new Dictionary<object, Dictionary<object, object>>();
        
        private List<string> _validColumns = new List<string>();


        /// <summary>
        /// Sets ColumnID only when the name equals a TraceColumn member name exactly, case
        /// included; otherwise ColumnID keeps the enum's zero value. The try block swallows any
        /// parse failure, so the name can never make construction fail.
        /// </summary>
        public TraceColumnDef(string name, ColumnKind kind,  int defWidth)
        {
            _columnKind = kind;
            _name = name;

            _defWidth = defWidth;

            List<string> columnNames = new List<string>(Enum.GetNames(typeof(TraceColumn)));
            try
            {
                if (columnNames.IndexOf(_name) > -1)
                    _columnType = (TraceColumn)Enum.Parse(typeof(TraceColumn), _name);
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// Matches the name the same way as the three-argument constructor, but DefaultWidth stays
        /// at 100.
        /// </summary>
        public TraceColumnDef(string name, ColumnKind kind)
        {
            _columnKind = kind;
            _name = name;

            List<string> columnNames = new List<string>(Enum.GetNames(typeof(TraceColumn)));
            try
            {
                if (columnNames.IndexOf(_name) > -1)
                    _columnType = (TraceColumn)Enum.Parse(typeof(TraceColumn), _name);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Name becomes the enum member's text, so Name and ColumnID agree for columns built this
        /// way. The kind keeps ColumnKind's default value and the width stays at 100.
        /// </summary>
        public TraceColumnDef(TraceColumn columnId)
        {
            _columnType = columnId;
            _name = _columnType.ToString();
        }

        /// <summary>
        /// Returns HeaderText, so a list or grid that shows the object displays the header, or the
        /// name when no header is set.
        /// </summary>
        public override string ToString()
        {
            return HeaderText;
        }

        #region ITraceColumnDef Members

        public string HeaderText
        {
            get
            {
                if (_headerText == null || _headerText.Length == 0)
                    return _name;
                else
                    return _headerText;
            }
            set
            {
                _headerText = value;
            }
        }

        public bool AllowFilter
        {
            get
            {
                return _allowFilter;
            }
            set
            {
                _allowFilter = value;
            }
        }

        public bool AllowSort
        {
            get
            {
                return _allowSort;
            }
            set
            {
                _allowSort = value;
            }
        }

        public ColumnKind ColumnKind
        {
            get { return _columnKind; }
        }

        public string Name
        {
            get { return _name; }
        }

        public Type DataType
        {
            get { return typeof(TDataType); }
        }

        public Type DisplayType 
        { 
            get { return typeof(TDisplayType); }
        }

        public TraceColumn ColumnID
        {
            get { return _columnType; }
        }

        public Dictionary<object, object> LookupList
        {
            get { return _lookupList; }
        }

        public Dictionary<object, Dictionary<object, object>> LookupDictionary
        {
            get { return _lookupDictionary; }
        }
        
        public int DefaultWidth
        {
            get { return _defWidth; }
        }

        public bool IsIdentity
        {
            get { return _identity; }
            set { _identity = value; }
        }

        public string SqlTypeName
        {
            get
            {
                return _sqlTypeName;
            }
            set
            {
                _sqlTypeName = value;
            }
        }

        /// <summary>
        /// The setter casts the boxed value to TNativeSqlType, so it throws InvalidCastException
        /// for any other type. DataType and DisplayType come from the type parameters and have no
        /// setter.
        /// </summary>
        public object SqlType
        {
            get
            {
                return _sqlType;
            }
            set
            {
                _sqlType = (TNativeSqlType)value;
            }
        }
        

        #endregion

        #region ITraceColumnDef Members

        /// <summary>
        /// Maps a display value back to its stored key in two passes and returns null when neither
        /// finds one. The first pass returns the first key whose non-null value Equals the input.
        /// The second pass runs only for a string input: both sides are lowercased with spaces
        /// removed, and a key matches when either text contains the other. For example, "Trace
        /// Start" becomes "tracestart" and matches a value of "TraceStart". Keys are tried in the
        /// dictionary's enumeration order.
        /// </summary>
        public object GetValueByLookup(object lookupValue)
        {
            //First Stage search lookup table
            foreach (object key in _lookupList.Keys)
            {
                
                if (_lookupList[key] != null && _lookupList[key].Equals(lookupValue))
                    return key;
            }

            //Second Stage search by converting to string and looking for contain keyword
            
            if (lookupValue is string)
            {
                string lval = (string)lookupValue;
                lval = lval.ToLower().Replace(" ", "");
                foreach (object key in _lookupList.Keys)
                {
                    object valObj = _lookupList[key];
                    if (valObj is string)
                    {
                        string val = (string)valObj;
                        val = val.ToLower().Replace(" ", "");

                        // The substring test works in both directions, so the first string value
                        // that contains the input, or is contained in it, wins even if a closer
                        // value comes later.
                        if (val.Contains(lval) || lval.Contains(val))
                            return key;
                        
                    }
                }
            }

            return null;
        }

        #endregion

        #region ITraceColumnDef Members

        public string TooltipText
        {
            get
            {
                return _tooltip;
            }
            set
            {
                _tooltip = value;
            }
        }

        #endregion


        #region ITraceColumnDef Members


        public int ColumnCode
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        #endregion
    }

    public class TraceColumnDefCollection : List<ITraceColumnDef>
    {
        /// <summary>
        /// Returns the first definition whose Name matches ignoring case, or null.
        /// </summary>
        public ITraceColumnDef this[string name]
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    ITraceColumnDef col = base[i];
                    if (string.Compare(col.Name, name, true) == 0)
                        return col;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the first definition whose ColumnID equals the given value, or null. Definitions
        /// whose names matched no enum member carry the zero value, so they answer a lookup for it.
        /// </summary>
        public ITraceColumnDef this[TraceColumn column]
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    ITraceColumnDef col = base[i];
                    if (col.ColumnID.Equals(column))
                        return col;
                }
                
                return null;
            }
        }
    }

}
