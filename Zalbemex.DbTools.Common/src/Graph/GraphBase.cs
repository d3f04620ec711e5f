/*
 * Holds a graph as two lists, nodes and links; callers get the lists themselves and add or remove
 * items on them directly.
 */
using System.Collections.Generic;

namespace Zalbemex.DbTools.Common.Graph
{
    /// <summary>
    /// Nodes and the links between them.
    /// </summary>
    public class GraphBase
    {
        private List<GraphNode> _nodes = new List<GraphNode>();
        private List<GraphNodeLink> _links = new List<GraphNodeLink>();

        public List<GraphNode> Nodes
        {
            get { return _nodes; }
        }

        public List<GraphNodeLink> Links
        {
            get { return _links; }
        }
    }
}
