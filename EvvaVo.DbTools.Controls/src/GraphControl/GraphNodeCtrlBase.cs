/*
 * Lets a graph node be shown as a control that the user selects and drags with the mouse. A press
 * makes its node the selection of the enclosing GraphCtrlBase, reached through four Parent steps
 * (drawing panel, splitter panel, split container, host). Every location change writes the
 * control's center back into the node and asks the host to recompute its scrollbars before the
 * panel is repainted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zalbemex.DbTools.Common.Graph;

namespace EvvaVo.DbTools.Controls.GraphControl
{
    public partial class GraphNodeCtrlBase : UserControl
    {
        bool _dragging = false;
        Point _startDraggingMousePosition = new Point(0, 0);
        Point _startControlPos = new Point(0, 0);
        bool _selected = false;
        /// <summary>
        /// Set by the host's scroll handlers so a batch of moves repaints the panel once instead of
        /// once per control.
        /// </summary>
        internal bool lockLocationChanged = false;
    
        GraphNode _node;

        public GraphNodeCtrlBase(GraphNode node)
        {
            InitializeComponent();
            _node = node;
            this.Cursor = System.Windows.Forms.Cursors.Hand;
        }
        public GraphNodeCtrlBase()
        {
            InitializeComponent();
        }
        public virtual void OnSelected()
        {
            _selected = true;
        }
        public virtual void OnDeselected()
        {
            _selected = false;
        }
        public bool Selected
        {
            get
            {
                return _selected;
            }
        }
        public GraphNode Node
        {
            get
            {
                return _node;
            }

        }
        private void GraphNodeCtrlBase_MouseDown(object sender, MouseEventArgs e)
        {
            _dragging = true;
            Point screenPoint = this.PointToScreen(e.Location);
            // Positions are taken in the parent's coordinates, since the control's own coordinates
            // shift while it is dragged.
            Point parentPos = this.Parent.PointToClient(screenPoint);
            _startDraggingMousePosition = parentPos;
            _startControlPos = this.Location;
            GraphCtrlBase panel = this.Parent.Parent.Parent.Parent as GraphCtrlBase;
            panel.SelectedObject = _node;
            panel.SelectedChangedByUser();

            if (this.Parent != null)
            {
                this.Parent.Refresh();
            }
        }

        private void GraphNodeCtrlBase_MouseMove(object sender, MouseEventArgs e)
        {

            if (this.Parent == null)
                return;
            if (_dragging && e.Button == MouseButtons.Left)
            {
                Point screenPoint = this.PointToScreen(e.Location);
                Point parentPos = this.Parent.PointToClient(screenPoint);
                int difX = parentPos.X - _startDraggingMousePosition.X;
                int difY = parentPos.Y - _startDraggingMousePosition.Y;
                // The control keeps its offset from the pointer, e.g. control at (100,50), press
                // at (120,60) and pointer now at (130,55) gives (110,45).
                int newX = _startControlPos.X + difX;
                int newY = _startControlPos.Y + difY;
                // Only axes that changed are assigned; each assignment that moves the control
                // raises LocationChanged, which repaints the panel.
                if (newX != this.Left)
                {
                    this.Left = newX;
                }
                if (newY != this.Top)
                {
                    this.Top = newY;
                }
            }
        }

        private void GraphNodeCtrlBase_MouseUp(object sender, MouseEventArgs e)
        {
            _dragging = false;
        }

        private void GraphNodeCtrlBase_Click(object sender, EventArgs e)
        {
        }

        private void GraphNodeCtrlBase_LocationChanged(object sender, EventArgs e)
        {
            if (_node != null)
            {
                // Reverses the centering in GraphCtrlBase.RefreshData: a 39x35 control at (181,83)
                // stores (181+19, 83+17) = (200,100).
                _node.Location = new PointF(
                this.Location.X + this.Width / 2,
                this.Location.Y + this.Height / 2);

                if (this.Parent != null)
                {
                    GraphCtrlBase ctrlBase = (this.Parent.Parent.Parent.Parent as GraphCtrlBase);
                    ctrlBase.RefreshScroll();
                }
            }
            if (this.Parent != null && !lockLocationChanged)
            {
                this.Parent.Refresh();
            }
        }
    }
}
