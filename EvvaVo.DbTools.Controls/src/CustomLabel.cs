/*
 * Draws the label's text either horizontally or turned a quarter turn either way. The drawing
 * origin is shifted first so that the turned text stays inside the client area.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;


namespace EvvaVo.DbTools.Controls
{
	public class CustomLabel : System.Windows.Forms.Label
	{
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			SizeF size = e.Graphics.MeasureString(this.Text, this.Font);
			// GDI+ turns clockwise. At 90 the text's height spreads left of the origin, so the
			// origin moves right by that height. At 270 the text runs upward, so the origin starts
			// at the bottom.
			if(_angle == 90)
				e.Graphics.TranslateTransform(size.Height, 0);
			else if(_angle == 270)
				e.Graphics.TranslateTransform(0, this.ClientSize.Height);
			e.Graphics.RotateTransform(_angle);
			using (SolidBrush brush = new SolidBrush(this.ForeColor))
				e.Graphics.DrawString(this.Text, this.Font, brush, 0, 0);
		}

		private int _angle = 0;
		[System.ComponentModel.DefaultValue(0)]
		public int Angle
		{
			get
			{
				return _angle;
			}
			set
			{
				// Any other angle is dropped without error, and the previous angle is kept.
				if(value==0 || value == 90 || value==270)
				{
								
					_angle = value;
					this.Refresh();
				}
			}
		}
	}
}
