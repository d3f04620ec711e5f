using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace EvvaVo.DbTools.Controls
{
    /// <summary>
    /// Panel painted like RoundedButton, but with wider rounded ends. Its caption is centred, and
    /// colours swap on hover.
    /// </summary>
    public sealed class RoundedPanel : Panel
    {
        public RoundedPanel() : base()
        {
        }

        #region Data members

        Color backgroundColor = System.Drawing.Color.WhiteSmoke;
        Color borderColor = System.Drawing.Color.CadetBlue;
        Color textColor = System.Drawing.Color.Black;

        /// <summary>
        /// Ends are 42 px wide. A clip under 42 px wide makes fillRect's width negative.
        /// </summary>
        private int arcLength = 21;
        bool isHover = false;
        int xShift = 5;

        #endregion
        #region Public methods

        protected override void OnPaint(PaintEventArgs pevent)
        {
            Graphics g = pevent.Graphics;

            // Every coordinate below is offset from ClipRectangle, not from the client area. The
            // hover handlers invalidate the whole panel, so after them the clip covers all of it.
            g.FillRectangle(new SolidBrush(BackColor), pevent.ClipRectangle);

            Point leftTop = new Point(pevent.ClipRectangle.X + arcLength, pevent.ClipRectangle.Y);
            Point rightTop = new Point(pevent.ClipRectangle.X + pevent.ClipRectangle.Width - arcLength, pevent.ClipRectangle.Y);
            Point leftBottom = new Point(pevent.ClipRectangle.X + arcLength, pevent.ClipRectangle.Y + pevent.ClipRectangle.Height - 1);
            Point rightBottom = new Point(pevent.ClipRectangle.X + pevent.ClipRectangle.Width - arcLength, pevent.ClipRectangle.Y + pevent.ClipRectangle.Height - 1);

            Rectangle fillRect = new Rectangle();

            fillRect.Location = leftTop;
            // For a 200x60 clip at the origin, the fill spans x=21..179 and the ends cover x=1..43
            // and 157..199.
            fillRect.Width = pevent.ClipRectangle.Width - arcLength * 2;
            fillRect.Height = pevent.ClipRectangle.Height;

            Rectangle arcLeft = new Rectangle(new Point(pevent.ClipRectangle.X + 1, pevent.ClipRectangle.Y), new Size(arcLength * 2, pevent.ClipRectangle.Height));
            Rectangle arcRight = new Rectangle(new Point(pevent.ClipRectangle.X + pevent.ClipRectangle.Width - arcLength * 2 - 1, pevent.ClipRectangle.Y), new Size(arcLength * 2, pevent.ClipRectangle.Height));

            g.FillRectangle(new SolidBrush(backgroundColor), fillRect);

            g.FillEllipse(new SolidBrush(backgroundColor), arcLeft);

            Rectangle bottomRightArc = arcRight;
            bottomRightArc.X -= arcLength;
            g.FillEllipse(new SolidBrush(backgroundColor), arcRight);

            SizeF sizeText = g.MeasureString(Text, Font);

            PointF textPt = new PointF(pevent.ClipRectangle.Location.X + (pevent.ClipRectangle.Width - sizeText.Width) / 2, pevent.ClipRectangle.Location.Y + (pevent.ClipRectangle.Height - sizeText.Height) / 2);
            if (isHover)
                textPt.X -= xShift;

            // Unlike RoundedButton, the text colour does not change when the panel is disabled.
            g.DrawString(this.Text, Font, new SolidBrush(textColor), textPt);

            g.DrawLine(new Pen(borderColor), leftTop, rightTop);
            g.DrawLine(new Pen(borderColor), leftBottom, rightBottom);

            // Clockwise GDI+ angles: 90 to 270 is the left half, and -90 to 90 the right half.
            g.DrawArc(new Pen(borderColor), arcLeft, 90, 180);
            g.DrawArc(new Pen(borderColor), arcRight, -90, 180);
        }

        /// <summary>
        /// Invalidating the whole panel makes the next paint use the hover colours over the full
        /// area.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            isHover = true;

            backgroundColor = System.Drawing.Color.LightYellow;
            borderColor = System.Drawing.Color.Blue;
            textColor = System.Drawing.Color.Blue;

            Invalidate();
        }

        /// <summary>
        /// These restored colours must match the field initialisers so the resting look stays the
        /// same.
        /// </summary>
        protected override void OnMouseLeave(System.EventArgs e)
        {
            isHover = false;

            backgroundColor = System.Drawing.Color.WhiteSmoke;
            borderColor = System.Drawing.Color.CadetBlue;
            textColor = System.Drawing.Color.Black;

            Invalidate();
        }
        #endregion
    }
}
