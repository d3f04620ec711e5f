// Example: the control library's controls on one form, with data the example makes itself.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using EvvaVo.DbTools.Controls;
using EvvaVo.DbTools.Controls.DataGrid;
using EvvaVo.DbTools.Controls.GraphControl;
using EvvaVo.DbTools.Controls.PropertyGrid;
using Zalbemex.DbTools.Common.Graph;

namespace ControlsGallery
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Form form = new Form();
            form.Text = "Controls gallery";
            form.Size = new Size(1000, 720);

            CustomLabel up = new CustomLabel();
            up.Text = "90 degrees";
            // The labels are 20 wide and 100 tall, so text turned 90 or 270 degrees runs down the
            // long side.
            up.SetBounds(10, 10, 20, 100);
            up.Angle = 90;
            CustomLabel down = new CustomLabel();
            down.Text = "270 degrees";
            down.SetBounds(35, 10, 20, 100);
            down.Angle = 270;

            LinedGroupBox group = new LinedGroupBox();
            group.Text = "Lined group box";
            group.SetBounds(70, 10, 250, 40);

            RoundedButton button = new RoundedButton();
            button.Text = "Rounded button";
            button.SetBounds(70, 60, 120, 26);
            button.Click += delegate { MessageBox.Show("Clicked"); };

            RoundedPanel panel = new RoundedPanel();
            panel.Text = "Rounded panel";
            panel.SetBounds(200, 60, 150, 40);

            RoundedContainerCtrl container = new RoundedContainerCtrl();
            container.SetBounds(360, 10, 200, 90);

            PaintPanel paintPanel = new PaintPanel();
            paintPanel.SetBounds(570, 10, 90, 90);
            paintPanel.Paint += delegate(object s, PaintEventArgs e) { e.Graphics.FillEllipse(Brushes.SteelBlue, 10, 10, 70, 70); };

            PropertyGridCtrl properties = new PropertyGridCtrl();
            properties.SetBounds(670, 10, 300, 280);
            properties.AddObjectToComboBox(form.Font);
            properties.AddObject(button);

            // The helper methods set their own bounds, so the grids and the graph land below the
            // row of small controls.
            form.Controls.AddRange(new Control[] { up, down, group, button, panel, container, paintPanel, properties,
                CreateGroupedGrid(), CreateBarGrid(), CreateGraph() });
            Application.Run(form);
        }

        static DataGridView CreateGroupedGrid()
        {
            DataGridView grid = new DataGridView();
            grid.SetBounds(10, 120, 320, 170);
            grid.AllowUserToAddRows = false;
            DataGridViewTextButtonColumn column = new DataGridViewTextButtonColumn();
            column.HeaderText = "Server";
            column.ButtonText = "...";
            column.Width = 200;
            grid.Columns.Add(column);
            grid.Columns.Add("Sessions", "Sessions");
            // The first string of each array is the group's header row and the rest are its member
            // rows.
            string[][] groups = { new[] { "Production", "srv01", "srv02" }, new[] { "Test", "test01", "test02", "test03" } };
            foreach (string[] g in groups)
            {
                for (int i = 0; i < g.Length; i++)
                {
                    // Header rows get an empty Sessions value and members get i * 7, so srv01 and
                    // srv02 show 7 and 14, and test01 to test03 show 7, 14 and 21.
                    int index = grid.Rows.Add(g[i], i == 0 ? "" : (i * 7).ToString());
                    DataGridViewTextButtonCell cell = (DataGridViewTextButtonCell)grid.Rows[index].Cells[0];
                    cell.ButtonToolTip = "Details of " + g[i];
                    // Only the header rows are marked Expanded; member rows get no mark.
                    cell.ExpandMark = i == 0 ? CellExpandMark.Expanded : CellExpandMark.None;
                    cell.ButtonClick += delegate(object s, DataGridViewRowEventArgs e) { MessageBox.Show("Button of " + e.Row.Cells[0].Value); };
                    cell.Collapse += delegate(object s, DataGridViewRowEventArgs e) { DataGridViewGroupingServices.CollapseRow(e); };
                }
            }
            return grid;
        }

        static DataGridView CreateBarGrid()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Database", typeof(string));
            // The Reads column carries MaxValue 100.0 as an extended property; the "(All)" row's
            // 150 is above it, while Sales, Stock and Staff sit below.
            table.Columns.Add("Reads", typeof(int)).ExtendedProperties["MaxValue"] = 100.0;
            // RowError tags the total row; ShowRowErrors is turned off below so the grid draws no
            // error icon for it.
            table.Rows.Add("(All)", 150).RowError = "(All)";
            table.Rows.Add("Sales", 80);
            table.Rows.Add("Stock", 45);
            table.Rows.Add("Staff", 25);
            DataGridView grid = new DataGridView();
            grid.SetBounds(340, 120, 320, 170);
            grid.ShowRowErrors = false;
            grid.DataSource = table;
            // Every cell paint of this grid is passed to CustomCellPainter together with the grid
            // itself.
            grid.CellPainting += delegate(object s, DataGridViewCellPaintingEventArgs e) { CustomCellPainter.OnCellPainting(grid, e, 0); };
            return grid;
        }

        static GraphCtrlBase CreateGraph()
        {
            GraphBase graph = new GraphBase();
            string[] names = { "52", "53", "54", "55" };
            for (int i = 0; i < names.Length; i++)
            {
                GraphNode node = new GraphNode();
                node.Text = "SPID " + names[i];
                // The name strings are also parsed to ints and stored as each node's SPID
                // property.
                node.Properties["SPID"] = int.Parse(names[i]);
                // x steps by 110 from 60, giving 60, 170, 280 and 390, while i % 2 alternates y
                // between 60 and 150 for a zigzag.
                node.Location = new PointF(60 + 110 * i, 60 + 90 * (i % 2));
                graph.Nodes.Add(node);
            }
            // The three links chain the nodes in order, SPID 52 to 53 to 54 to 55.
            graph.Links.Add(new GraphNodeLink(graph.Nodes[0], graph.Nodes[1], "blocks"));
            graph.Links.Add(new GraphNodeLink(graph.Nodes[1], graph.Nodes[2], "waits for"));
            graph.Links.Add(new GraphNodeLink(graph.Nodes[2], graph.Nodes[3], "blocks"));
            // SessionGraph replaces the node controls with SessionNode, so the nodes draw
            // themselves as ellipses.
            GraphCtrlBase graphCtrl = new SessionGraph();
            graphCtrl.SetBounds(10, 300, 960, 370);
            graphCtrl.Graph = graph;
            return graphCtrl;
        }
    }

    /// <summary>
    /// The graph control with node controls that draw themselves.
    /// </summary>
    class SessionGraph : GraphCtrlBase
    {
        /// <summary>
        /// Every GraphNode handed in gets its own SessionNode control.
        /// </summary>
        public override Control CreateNodeControl(GraphNode node)
        {
            return new SessionNode(node);
        }
    }

    class SessionNode : GraphNodeCtrlBase
    {
        public SessionNode(GraphNode node) : base(node)
        {
            Size = new Size(60, 40);
        }

        public override void OnSelected()
        {
            base.OnSelected();
            // Invalidate forces OnPaint to redraw with the orange fill now that Selected has
            // changed.
            Invalidate();
        }

        public override void OnDeselected()
        {
            base.OnDeselected();
            // Invalidate forces OnPaint to redraw with the light blue fill now that Selected is
            // cleared.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Width - 1 and Height - 1 keep the ellipse inside the control's bounds.
            e.Graphics.FillEllipse(Selected ? Brushes.Orange : Brushes.LightSteelBlue, 0, 0, Width - 1, Height - 1);
            // The text top sits 7 pixels above the middle, at y = 13 for the 40-pixel-high node.
            e.Graphics.DrawString(Node.Text, Font, Brushes.Black, 4, Height / 2 - 7);
        }
    }
}
