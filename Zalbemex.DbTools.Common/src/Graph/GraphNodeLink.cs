/*
 * A directed link between two nodes whose ends are fixed at construction, while its label and the
 * label's rectangle can change later; TextLocation is an empty rectangle until set.
 */
using System.Drawing;

namespace Zalbemex.DbTools.Common.Graph
{
    /// <summary>
    /// An arrow from a parent node to a child node, with a label placed at TextLocation.
    /// </summary>
    public class GraphNodeLink
    {
        private GraphNode _parentNode;
        private GraphNode _childNode;
        private string _text = string.Empty;
        private RectangleF _textLocation;

        public GraphNodeLink(GraphNode parentNode, GraphNode childNode, string text)
        {
            _parentNode = parentNode;
            _childNode = childNode;
            // The text is kept as given, so a null argument replaces the empty-string default.
            _text = text;
        }

        public GraphNode ParentNode
        {
            get { return _parentNode; }
        }

        public GraphNode ChildNode
        {
            get { return _childNode; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public RectangleF TextLocation
        {
            get { return _textLocation; }
            set { _textLocation = value; }
        }
    }
}
