/*
 * A graph node with a name-keyed bag of properties, a position and a display text; ToString gives
 * the text, so list and tree controls show it as the node's caption.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Zalbemex.DbTools.Common.Graph
{
    /// <summary>
    /// A node with named properties (such as "SPID"); Location is the node's centre.
    /// </summary>
    public class GraphNode
    {
        private Dictionary<string, object> _properties = new Dictionary<string, object>();
        private PointF _location;
        private string _text = string.Empty;

        /// <summary>
        /// Hidden from property grids; the dictionary is made once and callers fill it through this
        /// reference.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, object> Properties
        {
            get { return _properties; }
        }

        public PointF Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
