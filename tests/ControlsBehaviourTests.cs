/*
 * Checks the DbTools controls by building them in code and calling their protected mouse, key and
 * painting handlers by name through Helpers.Call, with no window shown or real input sent. The
 * PropertyGridCtrl test follows how its combo box and SelectedObject stay in step and how often
 * SelectedObjectChanged fires. GroupedGrid builds a five-row grid with group heads at rows 0 and
 * 3, which the text-button cell and grouping tests share. PaintBar draws one cell on a bitmap
 * through CustomCellPainter and measures the red bar, so bar widths are checked in pixels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using EvvaVo.DbTools.Controls.DataGrid;
using EvvaVo.DbTools.Controls.PropertyGrid;
using Xunit;
using Zalbemex.DbTools.Common;

namespace Tests
{
    public class ControlsBehaviourTests
    {
        [Fact]
        public void PropertyGridCtrlListsShowsSelectsAndClears()
        {
            PropertyGridCtrl ctrl = new PropertyGridCtrl();
            // The combo box is taken by position; if that child is not a ComboBox, as gives null
            // and the later asserts fail with a NullReferenceException.
            ComboBox combo = ctrl.Controls[1] as ComboBox;
            int changes = 0;
            ctrl.SelectedObjectChanged += delegate { changes++; };
            object shown = "shown", listed = "listed", added = "added";

            // AddObject both lists and selects its object, while AddObjectToComboBox only lists
            // it, so there are two items and one change.
            ctrl.AddObject(shown);
            ctrl.AddObjectToComboBox(listed);
            Assert.Same(shown, ctrl.SelectedObject);
            Assert.Equal(2, combo.Items.Count);
            Assert.Equal(1, changes);

            ctrl.SelectedObject = listed;
            Assert.Same(listed, ctrl.SelectedObject);
            Assert.Same(listed, combo.SelectedItem);
            // Setting an object that is not yet listed adds it to the combo box, taking the count
            // from 2 to 3.
            ctrl.SelectedObject = added;
            Assert.Equal(3, combo.Items.Count);
            Assert.Same(added, ctrl.SelectedObject);
            int before = changes;
            // Clearing the selection with null still raises SelectedObjectChanged.
            ctrl.SelectedObject = null;
            Assert.Null(ctrl.SelectedObject);
            Assert.True(changes > before);

            ctrl.AddObject(shown);
            ctrl.Clear();
            Assert.Empty(combo.Items);
            Assert.Null(ctrl.SelectedObject);
            // Counted changes: AddObject 1, listed 2, added 3, null 4, AddObject again 5; Clear
            // may raise a sixth, so the test asks only for at least 5.
            Assert.True(changes >= 5);
        }

        static DataGridView GroupedGrid()
        {
            DataGridView grid = new DataGridView();
            // Turning off the new-row placeholder keeps Rows.Count equal to the five added rows,
            // which the collapse test counts on.
            grid.AllowUserToAddRows = false;
            DataGridViewTextButtonColumn column = new DataGridViewTextButtonColumn();
            column.Width = 120;
            grid.Columns.Add(column);
            // Rows 0 and 3 head the groups: rows 1 and 2 belong to the first group, and row 4 to
            // the second.
            CellExpandMark[] marks = { CellExpandMark.Expanded, CellExpandMark.None, CellExpandMark.None, CellExpandMark.Expanded, CellExpandMark.None };
            foreach (CellExpandMark mark in marks)
                ((ICellWithButton)grid.Rows[grid.Rows.Add("row")].Cells[0]).ExpandMark = mark;
            return grid;
        }

        static DataGridViewCellMouseEventArgs Mouse(int x, int y)
        {
            // Builds a left-button press on column 0 of row 0, at the given point within the cell.
            return new DataGridViewCellMouseEventArgs(0, 0, x, y, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        [Fact]
        public void TextButtonCellRaisesButtonClickOnceForAPressAndRelease()
        {
            DataGridView grid = GroupedGrid();
            DataGridViewTextButtonCell cell = (DataGridViewTextButtonCell)grid.Rows[0].Cells[0];
            int clicks = 0;
            cell.ButtonClick += delegate { clicks++; };

            // x = 110 in a 120-pixel column falls on the button near the right edge, so one press
            // and release gives one click.
            Helpers.Call(cell, "OnMouseDown", Mouse(110, 5));
            Helpers.Call(cell, "OnMouseUp", Mouse(110, 5));
            Assert.Equal(1, clicks);
            // a press beside the button clicks nothing
            Helpers.Call(cell, "OnMouseDown", Mouse(50, 5));
            Helpers.Call(cell, "OnMouseUp", Mouse(50, 5));
            Assert.Equal(1, clicks);

            // Return and Space each give one more click, taking the count from 1 to 3.
            foreach (Keys key in new[] { Keys.Return, Keys.Space })
            {
                Helpers.Call(cell, "OnKeyDown", new KeyEventArgs(key), 0);
                Helpers.Call(cell, "OnKeyUp", new KeyEventArgs(key), 0);
            }
            Assert.Equal(3, clicks);
            // With Control held, Return clicks nothing, so the count stays at 3.
            Helpers.Call(cell, "OnKeyDown", new KeyEventArgs(Keys.Return | Keys.Control), 0);
            Helpers.Call(cell, "OnKeyUp", new KeyEventArgs(Keys.Return | Keys.Control), 0);
            Assert.Equal(3, clicks);
        }

        [Fact]
        public void TextButtonCellMarkRaisesExpandOrCollapseAndButtonShowsItsTooltip()
        {
            DataGridView grid = GroupedGrid();
            DataGridViewTextButtonCell cell = (DataGridViewTextButtonCell)grid.Rows[0].Cells[0];
            List<string> raised = new List<string>();
            cell.Expand += delegate { raised.Add("Expand"); };
            cell.Collapse += delegate { raised.Add("Collapse"); };
            // x = 5 hits the expand mark at the left: on an Expanded row a press raises Collapse;
            // after the mark is set to Collapsed, a press raises Expand, so the order is Collapse,
            // Expand.
            Helpers.Call(cell, "OnMouseDown", Mouse(5, 5));
            cell.ExpandMark = CellExpandMark.Collapsed;
            Helpers.Call(cell, "OnMouseDown", Mouse(5, 5));
            Assert.Equal(new[] { "Collapse", "Expand" }, raised);

            cell.ToolTipText = "row";
            cell.ButtonToolTip = "Details";
            // Entering the cell swaps its tooltip for ButtonToolTip, and leaving restores the
            // cell's own text.
            Helpers.Call(cell, "OnMouseEnter", 0);
            Assert.Equal("Details", cell.ToolTipText);
            Helpers.Call(cell, "OnMouseLeave", 0);
            Assert.Equal("row", cell.ToolTipText);
        }

        [Fact]
        public void CollapseRowRemovesTheRowsOfItsGroupOnly()
        {
            DataGridView grid = GroupedGrid();
            // Collapsing row 0 removes its members, rows 1 and 2, so five rows become three, and
            // the old row 3 moves up to index 1, still Expanded.
            DataGridViewGroupingServices.CollapseRow(new DataGridViewRowEventArgs(grid.Rows[0]));
            Assert.Equal(3, grid.Rows.Count);
            Assert.Equal(CellExpandMark.Collapsed, ((ICellWithButton)grid.Rows[0].Cells[0]).ExpandMark);
            Assert.Equal(CellExpandMark.Expanded, ((ICellWithButton)grid.Rows[1].Cells[0]).ExpandMark);
            // the last group runs to the end of the grid
            DataGridViewGroupingServices.CollapseRow(new DataGridViewRowEventArgs(grid.Rows[1]));
            Assert.Equal(2, grid.Rows.Count);
        }

        /// <summary>
        /// Paints one cell of the grid on a bitmap through the painter; returns the red pixels of
        /// the bar, or -1 when the painter left the cell to the grid.
        /// </summary>
        static int PaintBar(DataGridView grid, int row, int column, double maxValue, DataGridViewCellStyle style)
        {
            using (Bitmap bitmap = new Bitmap(100, 20))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // Row -1 stands for the column header, so the header text is passed as the value.
                object value = row < 0 ? "Reads" : grid.Rows[row].Cells[column].Value;
                DataGridViewCellPaintingEventArgs e = new DataGridViewCellPaintingEventArgs(grid, g, new Rectangle(0, 0, 100, 20),
                    new Rectangle(0, 0, 100, 20), row, column, DataGridViewElementStates.None, value, value, "", style,
                    new DataGridViewAdvancedBorderStyle(), DataGridViewPaintParts.All);
                CustomCellPainter.OnCellPainting(grid, e, maxValue);
                // Handled stays false when the painter leaves the cell to the grid; that case
                // returns -1 before any pixels are read.
                if (!e.Handled)
                    return -1;
                int right = -1;
                // Scans pixel row y = 2: a pixel counts as bar when red is above 200 and green
                // below 245, that is reddish rather than white; the result is the rightmost such x
                // plus one, or 0 when there is none.
                for (int x = 0; x < 100; x++)
                    if (bitmap.GetPixel(x, 2).R > 200 && bitmap.GetPixel(x, 2).G < 245)
                        right = x;
                return right + 1;
            }
        }

        [Fact]
        public void CustomCellPainterDrawsBarsOfValueOverMaxValue()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            // The column gets MaxValue 200 in its extended properties; the first row carries
            // RowError "(All)", and the last asserts show the painter then leaves that row to the
            // grid and gives it the aggregation back colour.
            table.Columns.Add("Reads", typeof(int)).ExtendedProperties["MaxValue"] = 200.0;
            table.Rows.Add("(All)", 150).RowError = "(All)";
            table.Rows.Add("Sales", 50);
            Form form = new Form();
            DataGridView grid = new DataGridView();
            form.Controls.Add(grid);
            grid.DataSource = table;
            form.CreateControl();
            DataGridViewCellStyle style = new DataGridViewCellStyle(grid.DefaultCellStyle);
            style.BackColor = Color.White;

            // A value of 50 with maxValue 100 fills about half of the 100-pixel cell; the range 44
            // to 51 leaves room for borders and padding.
            Assert.InRange(PaintBar(grid, 1, 1, 100, style), 44, 51);
            // With maxValue 0 the bar is 50 / 200 of the cell, about 25 pixels, so the column's
            // MaxValue of 200 is used instead.
            Assert.InRange(PaintBar(grid, 1, 1, 0, style), 20, 26);
            // With a CustomSortDataView as the data source, the column's MaxValue must still be
            // found and give the same width.
            grid.DataSource = new CustomSortDataView(table);
            Assert.InRange(PaintBar(grid, 1, 1, 0, style), 20, 26);
            // The text column and the header row are both left to the grid, so each returns -1.
            Assert.Equal(-1, PaintBar(grid, 1, 0, 100, style));
            Assert.Equal(-1, PaintBar(grid, -1, 1, 100, style));

            // BackColor is set back to White first, so the next assert shows that the painter
            // itself changed it for the aggregation row.
            style.BackColor = Color.White;
            Assert.Equal(-1, PaintBar(grid, 0, 1, 100, style));
            Assert.Equal(CustomCellPainter.AggregationRowBackColor, style.BackColor);
        }
    }
}
