/*
 * Collapses a group in a DataGridView. It marks the header row's first cell as collapsed and
 * deletes the detail rows below it. Detail rows are the ones whose first cell has no expand mark,
 * and deletion stops at the next marked row or at the end of the grid.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace EvvaVo.DbTools.Controls.DataGrid
{
	public class DataGridViewGroupingServices
	{

		private DataGridView _grid;
		private string _groupColumnName = string.Empty;
		public DataGridViewGroupingServices(DataGridView grid, string groupColumnName)
		{
			_grid = grid;
			_groupColumnName = groupColumnName;
		}
		public static void CollapseRow(DataGridViewRowEventArgs e)
		{
			DataGridView dataGrid = e.Row.DataGridView;
			ICellWithButton cell = e.Row.Cells[0] as ICellWithButton;
			cell.ExpandMark = CellExpandMark.Collapsed;
			int rowIndex = e.Row.Index + 1;
			bool repeat = true;
			((System.ComponentModel.ISupportInitialize)dataGrid).BeginInit();
			// Rows shift up after each RemoveAt, so rowIndex stays fixed. Cells in column 0 must
			// implement ICellWithButton. EndInit sits in finally so that it runs even if a removal
			// throws.
			try
			{
				while(repeat)
				{
					repeat = false;
					if(rowIndex == dataGrid.Rows.Count)
						break;
					ICellWithButton nextCell = dataGrid.Rows[rowIndex].Cells[0] as ICellWithButton;
					if(nextCell.ExpandMark == CellExpandMark.None)
					{
						dataGrid.Rows.RemoveAt(rowIndex);
						repeat = true;
					}
				}
			}
			finally
			{
				((System.ComponentModel.ISupportInitialize)dataGrid).EndInit();
			}
		}
	}
}
