/*
 * Shows a graph as movable node controls on a scrollable drawing panel, with red arrows painted
 * between node centers and a property grid for the selected node. Assigning a graph rebuilds one
 * control per node through CreateNodeControl, keeps the selection by matching the "SPID" property,
 * and then sizes the scrollbars. The node controls and this class share the GraphNode coordinates:
 * moving a control writes its center back to its node, and painting reads those centers, so links
 * follow drags and scrolls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zalbemex.DbTools.Common.Graph;
using Zalbemex.DbTools.Common.GraphicsServices;
using Zalbemex.DbTools.Common;

namespace EvvaVo.DbTools.Controls.GraphControl
{
    public partial class GraphCtrlBase : UserControl
    {
        private GraphBase _graph;

        private const int SCROLL_COEFF_X = 5;
        private const int SCROLL_COEFF_Y = 5;

        /// <summary>
        /// Set while a scroll handler shifts the node controls, so that the RefreshScroll calls
        /// raised by each control's LocationChanged do nothing until the whole move is done.
        /// </summary>
        private bool _lockRefreshScroll=false;

        public GraphCtrlBase()
        {
            InitializeComponent();
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        #region abstract members
        /// <summary>
        /// Override to supply a custom node control. The selection code below only acts on children
        /// that are GraphNodeCtrlBase; scrolling moves every child.
        /// </summary>
        public virtual Control CreateNodeControl(GraphNode node)
        {
            Control ctrl = new GraphNodeCtrlBase(node);

            return ctrl;
        }
        #endregion

        #region public members

        /// <summary>
        /// The selected node is remembered by its "SPID" value rather than by reference, so a new
        /// graph object with the same SPID is reselected; if none matches, the first node is
        /// selected, and an empty graph leaves nothing selected.
        /// </summary>
        public void RefreshData()
        {
            // With nothing selected this stays 0, so a node whose SPID is 0 will match below.
            int selectedNodeSpid = 0;

            if (propertyGridCtrl1.propertyGrid1.SelectedObject != null)
            {
                GraphNode node = propertyGridCtrl1.propertyGrid1.SelectedObject as GraphNode;

                if (node.Properties.ContainsKey("SPID"))
                {
                    selectedNodeSpid = (int)node.Properties["SPID"];
                }
            }


            // Old controls are removed before the null check, so setting Graph to null leaves an
            // empty panel and grid.
            panelDraw.Controls.Clear();
            propertyGridCtrl1.Clear();
            if (_graph == null)
                return;

            GraphNode selectedNode = null;
            Control[] ctrls = new Control[_graph.Nodes.Count];
            for (int i = 0; i < _graph.Nodes.Count; i++)
            {
                GraphNode node = _graph.Nodes[i];
                Control ctrl = CreateNodeControl(node);
                // Each control is centered on its node, e.g. a 39x35 control for a node at
                // (200,100) is placed at (181,83).
                ctrl.Location = new Point((int)node.Location.X - ctrl.Width / 2, (int)node.Location.Y - ctrl.Height / 2);

                ctrls[i] = ctrl;



                propertyGridCtrl1.AddObjectToComboBox(node);

                if (node.Properties.ContainsKey("SPID") && (int)node.Properties["SPID"] == selectedNodeSpid)
                {
                    selectedNode = node;
                }

            }

            panelDraw.Controls.AddRange(ctrls);

            if (selectedNode == null && _graph.Nodes.Count > 0)
            {
                selectedNode = _graph.Nodes[0];
            }
            SelectedObject = selectedNode;

            RefreshScroll();
        }
        /// <summary>
        /// The comparison is by reference, so assigning the graph already shown does not rebuild;
        /// RefreshData does that.
        /// </summary>
        public GraphBase Graph
        {
            set
            {
                if (_graph != value)
                {
                    _graph = value;
                    RefreshData();
                }
            }
            get
            {
                return _graph;
            }
        }
        /// <summary>
        /// Replaces the graph without rebuilding, so the panel keeps showing the old node controls
        /// until RefreshData runs.
        /// </summary>
        public void SetGraphNoRefresh(GraphBase graph)
        {
            _graph = graph;
        }

        public object SelectedObject
        {
            set
            {
                propertyGridCtrl1.SelectedObject = value;
            }
            get
            {
                return propertyGridCtrl1.SelectedObject;
            }
        }

        /// <summary>
        /// Hook called by a node control after a mouse press has made its node the selection; the
        /// base does nothing.
        /// </summary>
        public virtual void SelectedChangedByUser()
        { 
        }
        #endregion

        /// <summary>
        /// Paints in two passes: arrows first, each storing its label rectangle in
        /// link.TextLocation, then the labels, so every rectangle is known before overlaps are
        /// checked.
        /// </summary>
        private void panelDraw_Paint(object sender, PaintEventArgs e)
        {
            if (_graph == null)
                return;

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;


            for (int i = 0; i < _graph.Links.Count; i++)
            { 
                GraphNodeLink link = _graph.Links[i];

                int x1 = (int)link.ParentNode.Location.X;
                int y1 = (int)link.ParentNode.Location.Y;
                int x2 = (int)link.ChildNode.Location.X;
                int y2 = (int)link.ChildNode.Location.Y;


                GraphicsServices.DrawArrowWithoutText(e.Graphics,
                        Pens.Red,
                        x1,
                        y1,
                        x2,
                        y2,
                        12,
                        4,
                        link.Text, Zalbemex.DbTools.Common.GraphicsServices.ArrowPosition.Middle);

                // RefreshScroll reads these stored rectangles, so the extent it measures reflects
                // the last paint.
                link.TextLocation = GraphicsServices.GetArrowTextLocation(e.Graphics,
                                        x1,
                                        y1,
                                        x2,
                                        y2,
                                        link.Text, 30);
            }

            for (int i = 0; i < _graph.Links.Count; i++)
            {
                GraphNodeLink link = _graph.Links[i];
                bool drawText = true;
                // A label is skipped when an earlier link has the same text and an overlapping
                // rectangle, so identical labels stacked on one spot are drawn once; labels with
                // different text are drawn even when they overlap.
                for (int j = 0; j < i; j++)
                {
                    GraphNodeLink preLink = _graph.Links[j];
                    if (link.Text == preLink.Text)
                    {
                        if (link.TextLocation.IntersectsWith(preLink.TextLocation))
                        {
                            drawText = false;
                            break;
                        }

                    }

                }
                if (drawText)
                {
                    GraphicsServices.DrawTextOnLine(
                        e.Graphics,
                        link.TextLocation,
                        link.Text);
                }

            }

        }

        /// <summary>
        /// Only the control whose Node equals the grid's selection is marked selected and every
        /// other one deselected; children that are not GraphNodeCtrlBase are ignored.
        /// </summary>
        private void propertyGridCtrl1_SelectedObjectChanged(object sender, EventArgs e)
        {
            for (int i = 0; i < panelDraw.Controls.Count; i++)
            {
                GraphNodeCtrlBase ctrl = panelDraw.Controls[i] as GraphNodeCtrlBase;
                if (ctrl != null)
                {
                    if (ctrl.Node.Equals(propertyGridCtrl1.SelectedObject))
                    {
                        ctrl.OnSelected();
                    }
                    else
                    {
                        ctrl.OnDeselected();
                    }
                }
            }
            panelDraw.Refresh();
        }
        public int GraphPanelWidth
        {
            get
            {
                return panelDraw.Width;
            }
        }
        public int GraphPanelHeight
        {
            get
            {
                return panelDraw.Height;
            }
        }
        /// <summary>
        /// Measures the bounding box of the panel, every child control and every link label, each
        /// padded by 30 pixels, and maps the part outside the panel to scrollbar ranges in steps of
        /// 5 pixels.
        /// </summary>
        internal void RefreshScroll()
        {
            if (_lockRefreshScroll)
            {
                return;
            }
            Rectangle extent = panelDraw.ClientRectangle;
            // Right and bottom are tracked apart because changing extent.X or extent.Y keeps the
            // width, which would move Right and Bottom along with it.
            int extentRight = extent.Right;
            int extentBottom = extent.Bottom;
            foreach (Control ctrl in panelDraw.Controls)
            {
                extent.X = Math.Min(extent.Left, ctrl.Left - 30);
                extent.Y = Math.Min(extent.Top, ctrl.Top - 30);
                extentRight = Math.Max(extentRight, ctrl.Right + 30);
                extentBottom = Math.Max(extentBottom, ctrl.Bottom + 30);
            }
            for (int i = 0; i < _graph.Links.Count; i++)
            {
                GraphNodeLink link = _graph.Links[i];

                extent.X = Math.Min(extent.Left, (int)link.TextLocation.Left - 30);
                extent.Y = Math.Min(extent.Top, (int)link.TextLocation.Top - 30);
                extentRight = Math.Max(extentRight, (int)link.TextLocation.Right + 30);
                extentBottom = Math.Max(extentBottom, (int)link.TextLocation.Bottom + 30);
            }
            extent.Width = extentRight - extent.Left;
            extent.Height = extentBottom - extent.Top;


            // With an extent 600 wide and a panel 397 wide, the range is 203/5+1 = 41 and
            // LargeChange is 41/10+1 = 5; Maximum then grows by LargeChange - 1 to 45, so that a
            // bar dragged to its end reaches 41.
            if (extent.Width > panelDraw.Width)
            {
                hScrollBar1.Maximum = (extent.Width - panelDraw.Width) / SCROLL_COEFF_X + 1;
                // Scrolled content sits at negative coordinates, so the position is how far the
                // leftmost item lies left of the panel, e.g. extent.Left of -50 gives Value 10.
                hScrollBar1.Value = -extent.Left / SCROLL_COEFF_X;
                hScrollBar1.LargeChange = hScrollBar1.Maximum / 10 + 1;
                hScrollBar1.Maximum += hScrollBar1.LargeChange - 1;
            }
            else
            {
                hScrollBar1.Value = 0;
                hScrollBar1.Maximum = 0;
            }


            if (extent.Height > panelDraw.Height)
            {
                vScrollBar1.Maximum = (extent.Height - panelDraw.Height) / SCROLL_COEFF_Y + 1;
                vScrollBar1.Value = -extent.Top / SCROLL_COEFF_Y;
                vScrollBar1.LargeChange = vScrollBar1.Maximum / 10 + 1;
                vScrollBar1.Maximum += vScrollBar1.LargeChange - 1;
            }
            else
            {
                vScrollBar1.Value = 0;
                vScrollBar1.Maximum = 0;
            }
        }
        /// <summary>
        /// Value still holds the old position while Scroll is raised, so going from 3 to 7 gives an
        /// offset of (3-7)*5 = -20, shifting every child 20 pixels left.
        /// </summary>
        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            _lockRefreshScroll = true;
            try
            {
                int offset = (hScrollBar1.Value - e.NewValue) * SCROLL_COEFF_X;
                foreach (Control ctrl in this.panelDraw.Controls)
                {
                    GraphNodeCtrlBase node = ctrl as GraphNodeCtrlBase;
                    // The node's lock only stops it repainting the panel per control; its node
                    // center is still updated, so links follow, and one Refresh is done at the
                    // end.
                    if (node != null) node.lockLocationChanged = true;
                    try
                    {
                        ctrl.Left += offset;
                    }
                    finally
                    {
                        if (node != null) node.lockLocationChanged = false;
                    }
                }
            }
            finally
            {
                _lockRefreshScroll = false;
                panelDraw.Refresh();
            }
        }

        private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            _lockRefreshScroll = true;
            try
            {
                int offset = (vScrollBar1.Value - e.NewValue) * SCROLL_COEFF_Y;
                foreach (Control ctrl in this.panelDraw.Controls)
                {
                    GraphNodeCtrlBase node = ctrl as GraphNodeCtrlBase;
                    if (node != null) node.lockLocationChanged = true;
                    try
                    {
                        ctrl.Top += offset;
                    }
                    finally
                    {
                        if (node != null) node.lockLocationChanged = false;
                    }
                }
            }
            finally
            {
                _lockRefreshScroll = false;
                panelDraw.Refresh();
            }
        }
    }
}
