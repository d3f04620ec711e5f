/*
 * A text-box grid cell that can add a push button at its right edge, a 16 px expand/collapse glyph
 * strip at its left, merging across columns, and wrapped text. The owning
 * DataGridViewTextButtonColumn supplies the button width, dock and default text, so the cell needs
 * that column type. Keyboard and mouse handlers move ButtonState between Normal and Checked
 * through UpdateButtonState, which repaints the cell. Releasing a Checked button raises
 * ButtonClick. Clicking the glyph raises Expand or Collapse but leaves ExpandMark for the caller
 * to change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Resources;

namespace EvvaVo.DbTools.Controls.DataGrid
{
    public class DataGridViewTextButtonCell : DataGridViewTextBoxCell, ICellWithButton
    {
	#region Attributes
	private string _buttonText = string.Empty;
	private string _buttonToolTip = string.Empty;
	/// <summary>
	/// Holds the cell's own tooltip while the button tooltip is shown on hover, so it can be
	/// restored on mouse leave.
	/// </summary>
	private string _defaultToolTip = string.Empty;
	private bool _showButton = true;
	private ButtonState _buttonState = ButtonState.Normal;

	private Image _image = null;

	private CellExpandMark _expandMark;

	/// <summary>
	/// The shared glyph bitmaps are cloned before MakeTransparent, so the source images stay
	/// unchanged. Magenta pixels become transparent.
	/// </summary>
	static DataGridViewTextButtonCell()
	{
		_expandedImage = (Bitmap)Images.Expanded.Clone();
		_expandedImage.MakeTransparent(Color.Magenta);
		_collapsedImage = (Bitmap)Images.Collapsed.Clone();
		_collapsedImage.MakeTransparent(Color.Magenta);
	}
	private static Bitmap _expandedImage;
	private static Bitmap _collapsedImage;

	private bool _merged;
	public bool Wrap
	{
		get
		{
			return _wrap;
		}
		set
		{
			_wrap = value;
		}
	}
	private bool _wrap;
	/// <summary>
	/// A merged cell in column 0 paints across every later column. Merged cells in other columns
	/// paint nothing and leave that space to it.
	/// </summary>
	public bool Merged
	{
		get
		{
			return _merged;
		}
		set
		{
			_merged = value;
		}
	}

	public DataGridViewTextButtonColumn Column
	{
		get
		{
			return this.OwningColumn as DataGridViewTextButtonColumn;
		}
	}

	public ButtonState ButtonState
	{
		get{return _buttonState;}
		set{_buttonState = value;}
	}

	public string ButtonText
	{
		get{return _buttonText;}
		set{_buttonText = value;}
	}

	/// <summary>
	/// An empty cell text falls back to the column's ButtonText.
	/// </summary>
	public string EffectiveButtonText
	{
		get{
			if(this.ButtonText.Length == 0)
				return this.Column.ButtonText;
			else
				return this.ButtonText;
		}
	}
	public string ButtonToolTip
	{
		get{return _buttonToolTip;}
		set{_buttonToolTip = value;}
	}
	public Image ButtonImage
	{
		get{return _image;}
		set{_image = value;}
	}

	public bool ShowButton
	{
		get{return _showButton;}
		set{_showButton = value;}
	}

	public CellExpandMark ExpandMark
	{
		get{return _expandMark;}
		set{_expandMark = value;}
	}

	#endregion




	protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
	
		if(_merged && this.ColumnIndex > 0)
			return;

		// With no button and no mark, the cell paints as a plain text box.
		if(!_showButton && _expandMark == CellExpandMark.None)
		{
			base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts); 
			return;
		}
		Rectangle gridRect = new Rectangle(cellBounds.Location, cellBounds.Size);
		if(_showButton)
		{
			gridRect = new Rectangle(cellBounds.Location, cellBounds.Size);
			// When the button is docked right, the text area loses ButtonWidth plus 1 px.
			if(this.Column.ButtonDock == DockStyle.Right)
				gridRect.Width -= this.Column.ButtonWidth + 1;
		}
		if(_merged)
		{
			// Example: later columns 50 and 60 px wide widen the text area by 110 px.
			int w = 0;
			for(int i = 1; i < this.DataGridView.Columns.Count; i++)
			{
				w += this.DataGridView.Columns[i].Width;
			}
			gridRect.Width += w;
		}
		// When exactly one background or border part is requested, base paints it over the full
		// cell. Any other request takes the custom layout.
		if( paintParts != DataGridViewPaintParts.SelectionBackground && 
			paintParts != DataGridViewPaintParts.Border && 
			paintParts != DataGridViewPaintParts.ContentBackground && 
			paintParts != DataGridViewPaintParts.Background)
		{
			if(_expandMark != CellExpandMark.None)
			{
				// The text moves 16 px right to clear the glyph strip, and the shift is undone
				// after base painting.
				gridRect.Width-=16;
				gridRect.X+=16;
			}
			if(_wrap)
			{
				// Foreground is removed so base paints only background and border. DrawString into
				// a rectangle then wraps the text.
				paintParts &= ~DataGridViewPaintParts.ContentForeground;
				base.Paint(graphics, clipBounds, gridRect, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

				//draw string ourselves
				RectangleF rect = new RectangleF(gridRect.X, gridRect.Y, gridRect.Width, gridRect.Height);
				using (SolidBrush brush = new SolidBrush(cellStyle.ForeColor))
					graphics.DrawString(formattedValue.ToString(), cellStyle.Font, brush, rect);
			}
			else
			{
				base.Paint(graphics, clipBounds, gridRect, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
			}
		
			if(_expandMark != CellExpandMark.None)
			{
				gridRect.Width+=16;
				gridRect.X-=16;
			}


			Pen p = new Pen(this.Column.DataGridView.GridColor);
			
			if(_showButton)
			{
				// buttonRect is the rect used to paint the button border
				Rectangle buttonRect = new Rectangle(cellBounds.Right - this.Column.ButtonWidth - 2,
									cellBounds.Y,
									this.Column.ButtonWidth + 2,
									cellBounds.Height - 1);

				// the buttonRect is filled with the default or selected back color, and its border is drawn
				if(this.DataGridView.Rows[rowIndex].Selected)
				{
					using (SolidBrush brush = new SolidBrush(cellStyle.SelectionBackColor))
						graphics.FillRectangle(brush, buttonRect);
				}
				else
				{
					using (SolidBrush brush = new SolidBrush(cellStyle.BackColor))
						graphics.FillRectangle(brush, buttonRect);
				}
				if(_expandMark != CellExpandMark.None)
				{
					// The glyph strip is filled here because base painting started 16 px to its
					// right.
					Rectangle extraPaintRect = new Rectangle(cellBounds.Left,
						cellBounds.Y,
						16,
						cellBounds.Height - 1);

					if(this.DataGridView.Rows[rowIndex].Selected)
					{
						using (SolidBrush brush = new SolidBrush(cellStyle.SelectionBackColor))
							graphics.FillRectangle(brush, extraPaintRect);
					}
					else
					{
						using (SolidBrush brush = new SolidBrush(cellStyle.BackColor))
							graphics.FillRectangle(brush, extraPaintRect);
					}
				}
				
				// border
				graphics.DrawLine(p, buttonRect.Right - 1, buttonRect.Top, buttonRect.Right - 1 , buttonRect.Bottom);
				graphics.DrawLine(p, buttonRect.Right - 1, buttonRect.Bottom , buttonRect.Left - 1 , buttonRect.Bottom);

				
				// The button the user can click is in the top right corner of the DataGridViewButtonCell 
				Rectangle buttonPaintRect = buttonRect;
				// The button is drawn 1 px in from buttonRect's left edge and is exactly
				// ButtonWidth wide.
				buttonPaintRect.X +=1;
				buttonPaintRect.Width = this.Column.ButtonWidth;

				PushButtonState state = PushButtonState.Normal;
				// Selected cells draw the button hot. Checked ORs in Pressed, which gives the
				// Pressed value whether the state was Normal or Hot.
				if((cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected)
					state = PushButtonState.Hot;

				if (_buttonState == ButtonState.Checked)
					state|=PushButtonState.Pressed;
				ButtonRenderer.DrawButton(graphics, buttonPaintRect,  state);

				if(_image != null)
				{
					// Centers the image in the button.
					int iLeft = buttonPaintRect.Left + buttonPaintRect.Width / 2 - _image.Width / 2;
					int iTop = buttonPaintRect.Top + buttonPaintRect.Height / 2 - _image.Height / 2;
					graphics.DrawImage(_image, iLeft, iTop);
				}
				else
				{
					Size textSize = TextRenderer.MeasureText(this.EffectiveButtonText, cellStyle.Font);
					// Text wider than the button is treated as ButtonWidth - 2, so the padding
					// never goes negative. Example: width 20 and text 10 px give 5 px padding on
					// each side.
					if (textSize.Width > this.Column.ButtonWidth - 2) textSize.Width = this.Column.ButtonWidth - 2;
					
					int padWidth = (this.Column.ButtonWidth - textSize.Width) / 2;
					int padHeight = (cellBounds.Height - textSize.Height) / 2;
			
					graphics.DrawString(this.EffectiveButtonText, cellStyle.Font, SystemBrushes.ControlText, 
						buttonPaintRect.Left + padWidth,
						cellBounds.Top + padHeight);
				}
			}
			if(_expandMark!=CellExpandMark.None)
			{
				// The strip starts 1 px left to cover the cell's left grid line. For row 0 it also
				// moves 1 px up. The lines are then redrawn around it.
				Rectangle expandRect = new Rectangle(cellBounds.X-1, cellBounds.Y, 16,
									cellBounds.Height);
				if(rowIndex == 0)
				{
					expandRect.Y-=1;
				}
				else
					expandRect.Height-=1;

				if(this.DataGridView.Rows[rowIndex].Selected)
				{
					using (SolidBrush brush = new SolidBrush(cellStyle.SelectionBackColor))
						graphics.FillRectangle(brush, expandRect);
				}
				else
				{
					using (SolidBrush brush = new SolidBrush(cellStyle.BackColor))
						graphics.FillRectangle(brush, expandRect);
				}
				graphics.DrawLine(p, expandRect.X, expandRect.Bottom, expandRect.X + 16, expandRect.Bottom);

				if(rowIndex == 0)
					graphics.DrawLine(p, expandRect.X, cellBounds.Y - 1, expandRect.X + 16, cellBounds.Y - 1);

				graphics.DrawLine(p, cellBounds.X-1, cellBounds.Y, cellBounds.X-1, cellBounds.Y+cellBounds.Height);

				int top = cellBounds.Y;
				

				// The glyph is drawn 1 px in and 3 px down from the cell's top-left corner.
				if(_expandMark == CellExpandMark.Expanded)
					graphics.DrawImage(_expandedImage, cellBounds.X + 1, top + 3);
				else
					graphics.DrawImage(_collapsedImage, cellBounds.X + 1, top + 3);
			}
			p.Dispose();
		}
		else
		{
	        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts); 	
		}
    }
    
		
    protected override void OnKeyDown(KeyEventArgs e, int rowIndex)
    {
		if(this.DataGridView == null)
			return;
        // Return or Space without modifiers adds Checked. The click itself fires on key up.
        if (e.KeyCode == Keys.Return ||
            e.KeyCode == Keys.Space)
        {
            if (!e.Alt && !e.Control && !e.Shift)
            {
                UpdateButtonState(ButtonState | ButtonState.Checked, rowIndex);
                e.Handled = true;
            }
        }
    }

    
	protected override void OnKeyUp(KeyEventArgs e, int rowIndex)
	{
		if(this.DataGridView == null)
			return;

		if(!this.ShowButton)
			return;

      

		// Processing continues only if the state is exactly Pushed or exactly Checked. Normal and
		// combined flags return here.
		if (ButtonState != ButtonState.Pushed &&
		   ButtonState != ButtonState.Checked)
			return;
        
		if (e.KeyCode == Keys.Return ||
			e.KeyCode == Keys.Space)
		{
			// Checked is cleared whatever the modifiers are, but ButtonClick fires only when none
			// is held.
			UpdateButtonState(ButtonState & ~ButtonState.Checked, rowIndex);

			if (!e.Alt && !e.Control && !e.Shift)
			{
				DataGridViewRowEventArgs eRow = new DataGridViewRowEventArgs(this.DataGridView.Rows[this.RowIndex]);
				OnButtonClick(eRow);
				e.Handled = true;
			}
		}
	}// end OnKeyUp

	protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
	{
		if(this.DataGridView == null)
			return;

		// A left click in the glyph area raises Collapse when expanded and Expand otherwise. The
		// same click still goes on to the button test.
		if(e.Button == MouseButtons.Left && this.PointInsideExpandMark(e.Location) && this.ExpandMark != CellExpandMark.None)
		{
			if(this.ExpandMark == CellExpandMark.Expanded)
			{
				this.OnCollapse();
			}
			else
			{
				this.OnExpand();
			}
		}
		if(!this.ShowButton)
			return;
		if(e.Button == MouseButtons.Left && this.PointInsideButton(e.Location))
		{
			UpdateButtonState(ButtonState | ButtonState.Checked, e.RowIndex);
		}
	}

	protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
	{
		base.OnMouseMove (e);
		
		if(this.DataGridView == null)
			return;

		if(!this.ShowButton)
			return;

		// While the left button is held over the button, the button's tooltip is shown.
		if (e.Button == MouseButtons.Left && this.PointInsideButton(e.Location))
        {
            this.ToolTipText = this._buttonToolTip;
        }	
		
	}


	protected override void OnMouseUp(DataGridViewCellMouseEventArgs e)
	{
		if(this.DataGridView == null)
			return;

		if(!this.ShowButton)
			return;

		// Any left release resets the state. ButtonClick fires only if the state was still exactly
		// Checked. A press ended by leaving the cell has already been reset to Normal, so it
		// raises nothing.
		if (e.Button == MouseButtons.Left)
		{
			ButtonState oldState = this.ButtonState;
			UpdateButtonState(System.Windows.Forms.ButtonState.Normal, e.RowIndex);
			if(oldState == ButtonState.Checked)
				OnButtonClick(new DataGridViewRowEventArgs(this.DataGridView.Rows[this.RowIndex]));
		}
	}

    
	protected override void OnLeave(int rowIndex, bool throughMouseClick)
	{
		base.OnLeave (rowIndex, throughMouseClick);
		
		if(!this.ShowButton)
			return;

		if(this.DataGridView != null && this.ButtonState != ButtonState.Normal)
		{
			UpdateButtonState(ButtonState.Normal , rowIndex);
		}
	}


	protected override void OnMouseEnter(int rowIndex)
	{
		base.OnMouseEnter (rowIndex);

		if(!this.ShowButton)
			return;

		if(this.DataGridView != null)
		{
			if (this.ColumnIndex >= 0 && 
				rowIndex >= 0 &&
				rowIndex < this.DataGridView.Rows.Count)
			{
				this.DataGridView.InvalidateCell(this.ColumnIndex, rowIndex);
				
			}
			// Coming back into the cell with the left button still down restores the pressed
			// state.
			if(Control.MouseButtons == MouseButtons.Left)
			{
				UpdateButtonState(ButtonState | ButtonState.Checked , rowIndex);
			}
			// Saves the cell's tooltip so that OnMouseLeave can put it back.
			this._defaultToolTip = this.ToolTipText;
			this.ToolTipText = this._buttonToolTip;			
		}
	}

	protected override void OnMouseLeave(int rowIndex)
	{
		
		if(this.DataGridView != null)
		{
			if (this.ColumnIndex >= 0 && 
				rowIndex >= 0 &&
				rowIndex < this.DataGridView.Rows.Count)
			{
				this.DataGridView.InvalidateCell(this.ColumnIndex, rowIndex);
			}
			if(this.ButtonState != ButtonState.Normal)
			{
				UpdateButtonState(ButtonState.Normal , rowIndex);
			}
			this.ToolTipText = this._defaultToolTip;
		}
	}



	
	public string RefreshToolTip(string defaultToolTip)
	{
		// Returns the button tooltip when the mouse is over the button, otherwise the given
		// default.
		Point pos = Control.MousePosition;
		// Get the bounding rectangle of the associated cell.
		Rectangle rect = this.DataGridView.GetCellDisplayRectangle(this.ColumnIndex, this.RowIndex, true);

		// The mouse position in the cell's coordinates, as PointInsideButton takes it.
		Point localPos = this.DataGridView.PointToClient(pos);
		localPos.Offset(-rect.X, -rect.Y);
		if (PointInsideButton(localPos))
		{
			return this.ButtonToolTip;
		}

		return defaultToolTip;
	}

	public event DataGridViewRowEventHandler ButtonClick;
	public event DataGridViewRowEventHandler Expand;
	public event DataGridViewRowEventHandler Collapse;

	internal void OnButtonClick(DataGridViewRowEventArgs e)
	{
		if(ButtonClick!=null)
			ButtonClick(this, e);
	}


    public bool PointInsideButton(Point p)
    {
        // p is in cell coordinates. Example: with a 100 px column and ButtonWidth 20, X from 81 to
        // 98 and Y from 2 to height - 1 count as inside.
        return (p.X > (this.Column.Width - this.Column.ButtonWidth)) && (p.X < this.Column.Width - 1) && (p.Y > 1) && (p.Y < this.Size.Height);
    }

	public bool PointInsideExpandMark(Point p)
	{
		// The glyph hit area is X 2 to 13, with the same Y range as the button.
		return (p.X > 1) && (p.X < 14) && (p.Y > 1) && (p.Y < this.Size.Height);
	}

	public void UpdateButtonState(ButtonState newButtonState, int rowIndex)
	{
		// Repaints only when the state actually changes, and only for a row index inside the grid.
		if (ButtonState != newButtonState)
		{
			ButtonState = newButtonState;
			if (rowIndex >= 0 && rowIndex < this.DataGridView.Rows.Count)
			{
				this.DataGridView.InvalidateCell(this.ColumnIndex, rowIndex);
			}
		} // end if this.ButtonState != ...
	}

	internal void OnExpand()
	{
		if(Expand!=null)
			Expand(this, new DataGridViewRowEventArgs(this.DataGridView.Rows[this.RowIndex]));

	}

	internal void OnCollapse()
	{
		if(Collapse!=null)
			Collapse(this, new DataGridViewRowEventArgs(this.DataGridView.Rows[this.RowIndex]));
	}
	/// <summary>
	/// Always reports true, and assignments are ignored.
	/// </summary>
	public bool LinkVisible
	{
		get{return true;}
		set{}
	}

	}
}
