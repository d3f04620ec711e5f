/*
 * Builds chains of graph nodes, shows them in a graph control docked to fill a 700x450 form, and
 * checks node-control placement, selection across RefreshData, link drawing, dragging and
 * scrolling. Node controls are read back from panelDraw by index in node order, and the horizontal
 * scroll bar is found among panelDraw's siblings. Each test closes its form when it ends.
 */
using System.Drawing;
using System.Windows.Forms;
using EvvaVo.DbTools.Controls.GraphControl;
using Xunit;
using Zalbemex.DbTools.Common.Graph;

namespace Tests
{
    public class GraphCtrlTests
    {
        /// <summary>
        /// Each x becomes a node at (x, 100) with SPID 50 + i, and consecutive nodes are linked by
        /// "blocks". Graph(60, 200, 340) gives SPIDs 50, 51 and 52 linked 50 to 51 to 52.
        /// </summary>
        static GraphBase Graph(params int[] xs)
        {
            GraphBase graph = new GraphBase();
            for (int i = 0; i < xs.Length; i++)
            {
                GraphNode node = new GraphNode();
                node.Properties["SPID"] = 50 + i;
                node.Location = new PointF(xs[i], 100);
                graph.Nodes.Add(node);
            }
            for (int i = 1; i < xs.Length; i++)
                graph.Links.Add(new GraphNodeLink(graph.Nodes[i - 1], graph.Nodes[i], "blocks"));
            return graph;
        }

        /// <summary>
        /// Shows its nodes as plain labels, as an override of CreateNodeControl may.
        /// </summary>
        class LabelGraphCtrl : GraphCtrlBase
        {
            public override Control CreateNodeControl(GraphNode node)
            {
                return new Label();
            }
        }

        /// <summary>
        /// Uses a plain GraphCtrlBase when no control is given. The graph is assigned only after
        /// the form is shown.
        /// </summary>
        static GraphCtrlBase Shown(GraphBase graph, GraphCtrlBase ctrl = null)
        {
            Form form = new Form();
            form.Size = new Size(700, 450);
            ctrl = ctrl ?? new GraphCtrlBase();
            ctrl.Dock = DockStyle.Fill;
            form.Controls.Add(ctrl);
            form.Show();
            ctrl.Graph = graph;
            return ctrl;
        }

        /// <summary>
        /// The scroll bar is a sibling of panelDraw, so it is searched for among the parent's
        /// controls; null comes back when there is none.
        /// </summary>
        static HScrollBar HBar(GraphCtrlBase ctrl)
        {
            foreach (Control c in ctrl.panelDraw.Parent.Controls)
                if (c is HScrollBar)
                    return (HScrollBar)c;
            return null;
        }

        /// <summary>
        /// Assumes panelDraw holds only the node controls, in the order of graph.Nodes.
        /// </summary>
        static GraphNodeCtrlBase NodeCtrl(GraphCtrlBase ctrl, int i)
        {
            return (GraphNodeCtrlBase)ctrl.panelDraw.Controls[i];
        }

        [Fact]
        public void RefreshDataCentresOneNodeControlPerNodeAndKeepsTheSelectedSession()
        {
            GraphBase graph = Graph(60, 200, 340);
            GraphCtrlBase ctrl = Shown(graph);
            Assert.Equal(3, ctrl.panelDraw.Controls.Count);
            Control first = ctrl.panelDraw.Controls[0];
            // A node's Location is the centre of its control. The first node at (60, 100) puts the
            // control at (60 - Width/2, 100 - Height/2), using integer halves.
            Assert.Equal(new Point(60 - first.Width / 2, 100 - first.Height / 2), first.Location);
            // With nothing chosen yet, assigning the graph selects the first node.
            Assert.Same(graph.Nodes[0], ctrl.SelectedObject);
            Assert.True(NodeCtrl(ctrl, 0).Selected);

            ctrl.SelectedObject = graph.Nodes[2];
            Assert.True(NodeCtrl(ctrl, 2).Selected);
            Assert.False(NodeCtrl(ctrl, 0).Selected);
            // RefreshData rebuilds the node controls but must keep the chosen node selected.
            ctrl.RefreshData();
            Assert.Same(graph.Nodes[2], ctrl.SelectedObject);
            Assert.True(NodeCtrl(ctrl, 2).Selected);

            // Link 1 joins nodes 51 and 52, so it goes together with node 52. Once the selected
            // node is gone, the selection falls back to the first node.
            graph.Nodes.RemoveAt(2);
            graph.Links.RemoveAt(1);
            ctrl.RefreshData();
            Assert.Same(graph.Nodes[0], ctrl.SelectedObject);
            ctrl.FindForm().Close();
        }

        [Fact]
        public void LinksAreDrawnBetweenNodeCentresWithTheirLabels()
        {
            GraphCtrlBase ctrl = Shown(Graph(60, 300));
            Bitmap bitmap = Helpers.Render(ctrl.panelDraw);
            // the arrow's red line between the two node controls, and the label's ink
            Assert.True(Helpers.Count(bitmap, new Rectangle(100, 95, 160, 10), c => c.R > 200 && c.G < 80 && c.B < 80) > 50);
            // More than 10 dark pixels near the line come from the link's "blocks" label.
            Assert.True(Helpers.Count(bitmap, new Rectangle(100, 80, 160, 40), Helpers.Dark) > 10);
            ctrl.FindForm().Close();
        }

        [Fact]
        public void DraggingANodeMovesItsLocation()
        {
            GraphBase graph = Graph(60, 200);
            GraphCtrlBase ctrl = Shown(graph);
            GraphNodeCtrlBase node = NodeCtrl(ctrl, 1);
            // The press at (5, 5) and the move to (25, 45) give a drag of (20, 40), so node 1 goes
            // from (200, 100) to (220, 140). The dragged node also becomes the selection.
            Helpers.Call(node, "GraphNodeCtrlBase_MouseDown", node, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Helpers.Call(node, "GraphNodeCtrlBase_MouseMove", node, new MouseEventArgs(MouseButtons.Left, 0, 25, 45, 0));
            Helpers.Call(node, "GraphNodeCtrlBase_MouseUp", node, new MouseEventArgs(MouseButtons.Left, 0, 25, 45, 0));
            Assert.Equal(new PointF(220, 140), graph.Nodes[1].Location);
            Assert.Same(graph.Nodes[1], ctrl.SelectedObject);
            ctrl.FindForm().Close();
        }

        [Fact]
        public void ScrollBarsCoverNodesOutsideThePanelAndScrollingMovesThem()
        {
            // The node at x 1500 lies far beyond the 700 px form, so the horizontal bar must get a
            // non-zero Maximum.
            GraphBase graph = Graph(60, 1500);
            GraphCtrlBase ctrl = Shown(graph);
            HScrollBar bar = HBar(ctrl);
            Assert.True(bar.Maximum > 0);
            // two steps of the bar: 5 px each
            Helpers.Call(bar, "SmallIncrement");
            Helpers.Call(bar, "SmallIncrement");
            Assert.Equal(new PointF(50, 100), graph.Nodes[0].Location);
            Assert.Equal(new PointF(1490, 100), graph.Nodes[1].Location);
            // the bar dragged to its end shows the far node
            for (int i = 0; i < 100; i++)
                Helpers.Call(bar, "LargeIncrement");
            // After 100 large steps the bar is at its end, and the far node's control must then
            // fit inside the panel.
            Assert.True(ctrl.panelDraw.Controls[1].Right <= ctrl.panelDraw.Width, ctrl.panelDraw.Controls[1].Right + " > " + ctrl.panelDraw.Width);
            ctrl.FindForm().Close();

            // node controls of another kind scroll too
            ctrl = Shown(Graph(60, 1500), new LabelGraphCtrl());
            Control far = ctrl.panelDraw.Controls[1];
            int left = far.Left;
            Helpers.Call(HBar(ctrl), "SmallIncrement");
            Assert.Equal(left - 5, far.Left);
            ctrl.FindForm().Close();
        }
    }
}
