/*
 * Paints a rounded panel with a drop shadow and a two-part vertical gradient. OnPaint builds four
 * paths from the client size, the corner radius and the shadow margin: the full outline, a copy of
 * it shifted down and right for the shadow, and upper and lower halves that overlap across the
 * middle. It fills the shadow, then the two halves, then strokes the outline on top. The color
 * properties store their value and repaint at once.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace EvvaVo.DbTools.Controls
{
  public class RoundedContainerCtrl : UserControl
  {

    #region Fields
    private IContainer components = null ;
    /// <summary>
    /// Color at the top and bottom edges of the panel; the gradient end color is where the two
    /// halves meet in the middle.
    /// </summary>
    private Color _regionBackColor = Color.LightGray ;
    private Color _regionBackColorGradientEnd = Color.White ;
    private int _radius = 15 ;
    private Color _borderColor = Color.Black ;
    /// <summary>
    /// Margin taken off the right and bottom of the client area so the shadow, offset by 5 pixels,
    /// still fits inside it.
    /// </summary>
    private int _shadowWidth = 7 ;
    #endregion

    public RoundedContainerCtrl()
    {
      InitializeComponent();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      int nRadius = _radius;

      // Example: a 200 by 100 client area gives nWidth 192 and nHeight 92, so the outline's right
      // edge is at x 192 and the shadow's at 197, inside the 200-pixel width.
      int nWidth = this.ClientRectangle.Width - 1 - _shadowWidth;
      int nHeight = this.ClientRectangle.Height - 1 - _shadowWidth;

      // Left and top insets of the outline; the arcs and edges below are placed from this point.
      int nPos_x = 3;
      int nPos_y = 1;

      GraphicsPath PathRegion, PathUpperHalf;
      GraphicsPath PathLowerHalf, PathShadow;

      PathRegion = new GraphicsPath();
      PathUpperHalf = new GraphicsPath();
      PathLowerHalf = new GraphicsPath();
      PathShadow = new GraphicsPath();

      // 绘制图像外边缘
      PathRegion.AddArc(new Rectangle(nPos_x, nPos_y, nRadius * 2, nRadius * 2), 180, 90);
      // Each corner arc fills a square two radii wide, and the straight edges join the arc ends,
      // tracing the outline clockwise from the top-left corner.
      PathRegion.AddLine(nPos_x + nRadius, nPos_y, nWidth - nRadius, nPos_y);
      PathRegion.AddArc(new Rectangle(nWidth - nRadius * 2, nPos_y, nRadius * 2, nRadius * 2), 270, 90);

      PathRegion.AddLine(nWidth, nPos_y + nRadius, nWidth, nHeight - nRadius);
      PathRegion.AddArc(new Rectangle(nWidth - nRadius * 2, nHeight - nRadius * 2, nRadius * 2, nRadius * 2), 0, 90);

      PathRegion.AddLine(nWidth - nRadius, nHeight, nRadius + nPos_x, nHeight);
      PathRegion.AddArc(new Rectangle(nPos_x, nHeight - nRadius * 2, nRadius * 2, nRadius * 2), 90, 90);

      PathRegion.AddLine(nPos_x, nHeight - nRadius, nPos_x, nRadius + nPos_y);

      // 保存阴影
      PathShadow.AddPath(PathRegion, false);
      // The shadow copies the outline, moved 5 pixels right and down; it is filled first so the
      // panel covers all of it except the offset edge.
      Matrix matrix = new Matrix();
      matrix.Translate(5, 5);
      PathShadow.Transform(matrix);

      // 绘制上部图像边缘
      PathUpperHalf.AddArc(new Rectangle(nPos_x, nPos_y, nRadius * 2, nRadius * 2), 180, 90);
      PathUpperHalf.AddLine(nPos_x + nRadius, nPos_y, nWidth - nRadius, nPos_y);
      PathUpperHalf.AddArc(new Rectangle(nWidth - nRadius * 2, nPos_y, nRadius * 2, nRadius * 2), 270, 90);

      // The upper half ends at nHeight / 2 + 2 while the lower half starts at nHeight / 2 - 2, so
      // the halves overlap by 4 pixels and no gap shows between the fills; with nHeight 92 that
      // band is rows 44 to 48.
      PathUpperHalf.AddLine(nWidth, nRadius + nPos_y, nWidth, nHeight / 2 + 2);
      PathUpperHalf.AddLine(nWidth, nHeight / 2 + 2, nPos_x, nHeight / 2 + 2);

      PathUpperHalf.AddLine(nPos_x, nHeight / 2 + 2, nPos_x, nRadius);
      // 绘制下部图像边缘
      PathLowerHalf.AddLine(nPos_x, nHeight / 2 - 2, nWidth, nHeight / 2 - 2);
      PathLowerHalf.AddLine(nWidth, nHeight / 2 - 2, nWidth, nHeight - nRadius);

      PathLowerHalf.AddArc(new Rectangle(nWidth - nRadius * 2, nHeight - nRadius * 2, nRadius * 2, nRadius * 2), 0, 90);

      PathLowerHalf.AddLine(nWidth - nRadius, nHeight, nRadius, nHeight);
      PathLowerHalf.AddArc(new Rectangle(nPos_x, nHeight - nRadius * 2, nRadius * 2, nRadius * 2), 90, 90);

      PathLowerHalf.AddLine(nPos_x, nHeight - nRadius, nPos_x, nHeight / 2 - 2);

      // Antialiasing smooths the arcs for every fill and the border drawn after it.
      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

      LinearGradientBrush gradientRegionBackBrush = new LinearGradientBrush(new Rectangle(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height / 2 + 3), BackColor, Color.Red, LinearGradientMode.Horizontal);
      LinearGradientBrush gradientRoundedRegionBackBrush = new LinearGradientBrush(new Rectangle(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height / 2 + 3), _regionBackColor, _regionBackColorGradientEnd, LinearGradientMode.Vertical);
      // The lower brush starts 3 pixels above the middle and runs from the end color back to the
      // region color, mirroring the upper brush so both sides of the join show the end color.
      LinearGradientBrush gradientLowerRegionBackBrush = new LinearGradientBrush(new Rectangle(0, nHeight / 2 - 3, this.ClientRectangle.Width, this.ClientRectangle.Height / 2 + 3), _regionBackColorGradientEnd, _regionBackColor, LinearGradientMode.Vertical);
      e.Graphics.FillPath(Brushes.LightGray, PathShadow);

      e.Graphics.FillPath(gradientRoundedRegionBackBrush, PathUpperHalf);
      // Filled after the upper half, so the lower gradient covers the 4-pixel overlap.
      e.Graphics.FillPath(gradientLowerRegionBackBrush, PathLowerHalf);
      Pen borderPen = new Pen(_borderColor);
      // Stroked last so the border lies over both fills and the shadow's edge.
      e.Graphics.DrawPath(borderPen, PathRegion);

      // Pens, brushes, the matrix and the paths hold GDI+ resources, so each is released at the
      // end of every paint.
      borderPen.Dispose();
      gradientRegionBackBrush.Dispose();
      gradientRoundedRegionBackBrush.Dispose();
      gradientLowerRegionBackBrush.Dispose();
      matrix.Dispose();
      PathRegion.Dispose();
      PathUpperHalf.Dispose();
      PathLowerHalf.Dispose();
      PathShadow.Dispose();
    }

    #region Public Properties
    /// <summary>
    /// Read-only, so corners are always drawn with the field's radius of 15, which DefaultValue
    /// reports to the designer.
    /// </summary>
    [System.ComponentModel.DefaultValue( 15 ) ]
    public int CornerRadius
    {
      get
      {
        return _radius;
      }
    }

    [System.ComponentModel.DefaultValue( "LightGray" ) ]
    public Color RoundedRegionBackColor
    {
      get
      {
        return _regionBackColor;
      }
      set
      {
        _regionBackColor = value;
        // Refresh invalidates and repaints at once, so the new color shows without waiting for the
        // next paint.
        this.Refresh();
      }
    }

    [System.ComponentModel.DefaultValue("White")]
    public Color RoundedRegionBackColorGradientEnd
    {
      get
      {
        return _regionBackColorGradientEnd;
      }
      set
      {
        _regionBackColorGradientEnd = value;
        // Repaints at once so the new gradient end color shows in both halves.
        this.Refresh();
      }
    }

    [System.ComponentModel.DefaultValue("Black")]
    public Color RoundedRegionBorderColor
    {
      get
      {
        return _borderColor;
      }
      set
      {
        _borderColor = value;
        // Repaints at once so the outline is stroked in the new color.
        this.Refresh();
      }
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Name = "RoundedContainerCtrl";
      this.Size = new Size(610, 418);
      this.ResumeLayout(false);
    }
  }
}
