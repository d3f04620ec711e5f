/*
 * Paints a button as a pill: a centered rectangle joined to two half-ellipse ends, outlined by two
 * lines and two arcs, with the caption centered inside. OnPaint reads three color fields and a
 * hover flag. OnMouseEnter and OnMouseLeave swap those fields between a highlighted and a normal
 * set and call Invalidate, so the next paint shows the new look and shifts the text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace EvvaVo.DbTools.Controls
{
    public class RoundedButton : Button
    {
        #region Data members
        /// <summary>
        /// Radius of each rounded end; the ends are 14 px wide, so a button narrower than 14 px
        /// gives the fill rectangle a negative width.
        /// </summary>
        private int arcLength = 7;
        bool isHover = false;
        int xShift = 5;

        Color backgroundColor = System.Drawing.Color.WhiteSmoke;
        Color borderColor = System.Drawing.Color.CadetBlue;
        Color textColor = System.Drawing.Color.Black;

        #endregion
        #region Public Methods

        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }
        #endregion
        #region Protected Methods
        protected override void OnPaint(PaintEventArgs pevent)
        {
            Graphics g = pevent.Graphics;
            // The whole control is cleared to BackColor first, since the corners outside the
            // ellipses are not painted otherwise.
            using (SolidBrush backBrush = new SolidBrush(BackColor))
                g.FillRectangle(backBrush, new Rectangle(0, 0, Width, Height));

            Point leftTop = new Point(arcLength, 0);
            Point rightTop = new Point(Width - arcLength, 0);
            Point leftBottom = new Point(arcLength, Height - 1);
            Point rightBottom = new Point(Width - arcLength, Height - 1);

            Rectangle fillRect = new Rectangle();
            fillRect.Location = leftTop;
            fillRect.Width = Width - arcLength * 2;
            fillRect.Height = Height;

            // For a 100x30 button the fill covers x=7..93 and the ends cover x=1..15 and 85..99,
            // overlapping the fill so no gap shows.
            Rectangle arcLeft = new Rectangle(new Point(1, 0), new Size(arcLength * 2, Height));
            Rectangle arcRight = new Rectangle(new Point(Width - arcLength * 2 - 1, 0), new Size(arcLength * 2, Height));

            SolidBrush fillBrush = new SolidBrush(backgroundColor);
            g.FillRectangle(fillBrush, fillRect);

            g.FillEllipse(fillBrush, arcLeft);
            g.FillEllipse(fillBrush, arcRight);
            fillBrush.Dispose();

            SizeF sizeText = g.MeasureString(Text, Font);

            // Text measuring 40x13 in a 100x30 button starts at (30, 8.5); while hovered it moves
            // xShift pixels left, to x=25.
            PointF textPt = new PointF((Width - sizeText.Width) / 2, (Height - sizeText.Height) / 2);
            if (isHover)
                textPt.X -= xShift;

            using (SolidBrush textBrush = new SolidBrush(Enabled ? textColor : System.Drawing.SystemColors.GrayText))
                g.DrawString(Text, Font, textBrush, textPt);

            Pen borderPen = new Pen(borderColor);
            g.DrawLine(borderPen, leftTop, rightTop);
            g.DrawLine(borderPen, leftBottom, rightBottom);

            // Angles run clockwise from the positive x-axis, so the left arc sweeps from bottom
            // through left to top and the right arc from top through right to bottom, closing the
            // outline with the two lines.
            g.DrawArc(borderPen, arcLeft, 90, 180);
            g.DrawArc(borderPen, arcRight, -90, 180);
            borderPen.Dispose();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            isHover = true;

            backgroundColor = System.Drawing.Color.LightYellow;
            borderColor = System.Drawing.Color.Blue;
            textColor = System.Drawing.Color.Blue;

            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            isHover = false;

            // These must match the field initialisers so that leaving restores the look the button
            // starts with.
            backgroundColor = System.Drawing.Color.WhiteSmoke;
            borderColor = System.Drawing.Color.CadetBlue;
            textColor = System.Drawing.Color.Black;

            Invalidate();
        }
        #endregion
    }
}
