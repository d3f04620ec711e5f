/*
 * Paints numeric grid cells as horizontal bars whose length is the cell's share of a maximum. Each
 * bar is shaded with a gradient from the highlight color to the cell's back color. Rows whose data
 * row carries the error text "(All)" get the aggregation back color and are otherwise left to
 * default painting. Both colors are static, so one setting applies to every grid that uses this
 * painter.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Zalbemex.DbTools.Common;

namespace EvvaVo.DbTools.Controls.DataGrid
{
	public class CustomCellPainter
	{
		private static Color _aggregationRowBackColor = Color.Yellow;
		private static Color _gridHighlightColor = Color.Red;

		public static void OnCellPainting(DataGridView grid, DataGridViewCellPaintingEventArgs e, double maxValue)
		{
			if(e.RowIndex == -1 ) return;
			
			System.Data.DataRowView drv = null;
			try
			{
				drv = grid.Rows[e.RowIndex].DataBoundItem as System.Data.DataRowView;
			}
			catch{}
			// Only the back color changes here. Handled stays false, so the grid still paints the
			// cell itself.
			if( drv != null && drv.Row != null && 
					 drv.Row.RowError == "(All)")
			{
				e.CellStyle.BackColor = _aggregationRowBackColor;
				return;
			}

			// Column 0 never gets a bar.
			if(e.ColumnIndex > 0)
			{
				// maxValue was not specified. Lookup the maximum value stored in Extended Properties
				if( maxValue == 0 )
				{
					if( grid.DataSource != null )
					{
						// Any exception is swallowed and leaves maxValue at zero, so no bar is
						// drawn. One example is a source that is neither a DataTable nor a
						// CustomSortDataView. The stored property must be a boxed double for the
						// cast to succeed.
						try
						{
							System.Data.DataTable table = grid.DataSource as System.Data.DataTable;
							if(grid.DataSource is Zalbemex.DbTools.Common.CustomSortDataView)
							{
								CustomSortDataView dataView = (CustomSortDataView)grid.DataSource;
								table = dataView.Table;
							}

							if(table.Columns[e.ColumnIndex].ExtendedProperties.Contains("MaxValue")  )
								maxValue = (double)table.Columns[e.ColumnIndex].ExtendedProperties["MaxValue"];

						}
						catch{}
					}
				}


				if((e.PaintParts & DataGridViewPaintParts.ContentBackground) == DataGridViewPaintParts.ContentBackground)
				{
					Rectangle rect = e.CellBounds;
					rect.Width -= 2;
					rect.Height -= 1;

					double value = 0;
					if(e.FormattedValue != null)
					{
						// Text that does not parse leaves value at 0. The clamp keeps the bar from
						// running past the cell.
						double.TryParse(e.FormattedValue.ToString(), out value); 
						value = Math.Min(value, maxValue);
					}

					double fullValue = maxValue;

					if(value !=0 && fullValue!=0 && fullValue >= value)
					{

						// Example: value 25 with max 100 in an 80 px cell gives a 20 px bar. A
						// zero or negative width leaves the cell to default painting.
						int width = (int)((value / fullValue) * e.CellBounds.Width);
						if(width > 0)
						{
							e.PaintBackground(e.CellBounds, (e.State & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected);

							rect.Width = width;

							// gradient
							Rectangle gradientBounds = e.CellBounds;
							// The gradient rectangle starts 1 px left of the bar and is 2 px
							// wider, so the fade ends just past the bar's right edge.
							gradientBounds.Width = width+2;
							gradientBounds.X-=1;
							Color backColor = e.CellStyle.BackColor;
							if((e.State & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected)
								backColor = grid.DefaultCellStyle.SelectionBackColor;

							LinearGradientBrush lgb = new LinearGradientBrush(
								gradientBounds,
								CustomCellPainter.GridHighlightColor,
								backColor,
								LinearGradientMode.Horizontal);
							rect.Width = width;
							e.Graphics.FillRectangle(lgb, rect); 
							lgb.Dispose();
							// Border and text are painted over the bar. Handled then keeps the
							// grid's own painting from covering it.
							e.Paint(e.CellBounds, DataGridViewPaintParts.Border); 
							e.PaintContent(e.CellBounds);
							e.Handled = true;
						}
					}
				}
			}
		}
		public static Color AggregationRowBackColor
		{
			get
			{
				return _aggregationRowBackColor;	
			}
			set
			{
				_aggregationRowBackColor = value;
			}
		}
		public static Color GridHighlightColor
		{
			get
			{
				return _gridHighlightColor;	
			}
			set
			{
				_gridHighlightColor = value;
			}
		}
	}
}
