/*
 * Paints a panel as a pill with rounded ends and its Text centered, like the rounded button but
 * with wider ends and every coordinate taken from ClientRectangle. Hover state lives in three
 * color fields and a flag. OnMouseEnter and OnMouseLeave switch these before calling Invalidate.
 * Unlike the button, the text color does not change when the panel is disabled.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace EvvaVo.DbTools.Controls
{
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
        /// Ends are 42 px wide. A panel under 42 px wide makes fillRect's width negative.
        /// </summary>
        private int arcLength = 21;
        /// <summary>
        /// Set while the pointer is over the panel; OnPaint then moves the text xShift pixels left.
        /// </summary>
        bool isHover = false;
        int xShift = 5;

        #endregion
        #region Public methods

        protected override void OnPaint(PaintEventArgs pevent)
        {
            Graphics g = pevent.Graphics;

            // Every coordinate below is offset from the client area, so a paint of a part of the
            // panel draws the same pixels there as a paint of all of it.
            using (SolidBrush backBrush = new SolidBrush(BackColor))
                g.FillRectangle(backBrush, ClientRectangle);

            // The top and bottom border lines stop arcLength short of each side, where the end
            // arcs take over; the bottom line sits on the last row, Height - 1, so it stays inside
            // the client area.
            Point leftTop = new Point(ClientRectangle.X + arcLength, ClientRectangle.Y);
            Point rightTop = new Point(ClientRectangle.X + ClientRectangle.Width - arcLength, ClientRectangle.Y);
            Point leftBottom = new Point(ClientRectangle.X + arcLength, ClientRectangle.Y + ClientRectangle.Height - 1);
            Point rightBottom = new Point(ClientRectangle.X + ClientRectangle.Width - arcLength, ClientRectangle.Y + ClientRectangle.Height - 1);

            Rectangle fillRect = new Rectangle();

            fillRect.Location = leftTop;
            // For a 200x60 panel, the fill spans x=21..179 and the ends cover x=1..43
            // and 157..199.
            fillRect.Width = ClientRectangle.Width - arcLength * 2;
            fillRect.Height = ClientRectangle.Height;

            Rectangle arcLeft = new Rectangle(new Point(ClientRectangle.X + 1, ClientRectangle.Y), new Size(arcLength * 2, ClientRectangle.Height));
            Rectangle arcRight = new Rectangle(new Point(ClientRectangle.X + ClientRectangle.Width - arcLength * 2 - 1, ClientRectangle.Y), new Size(arcLength * 2, ClientRectangle.Height));

            SolidBrush fillBrush = new SolidBrush(backgroundColor);
            g.FillRectangle(fillBrush, fillRect);

            g.FillEllipse(fillBrush, arcLeft);
            g.FillEllipse(fillBrush, arcRight);
            fillBrush.Dispose();

            SizeF sizeText = g.MeasureString(Text, Font);

            // In a 200x60 panel with text measuring 50x15, the text starts at (75, 22.5), or at
            // (70, 22.5) while hovered.
            PointF textPt = new PointF(ClientRectangle.Location.X + (ClientRectangle.Width - sizeText.Width) / 2, ClientRectangle.Location.Y + (ClientRectangle.Height - sizeText.Height) / 2);
            if (isHover)
                textPt.X -= xShift;

            using (SolidBrush textBrush = new SolidBrush(textColor))
                g.DrawString(this.Text, Font, textBrush, textPt);

            Pen borderPen = new Pen(borderColor);
            g.DrawLine(borderPen, leftTop, rightTop);
            g.DrawLine(borderPen, leftBottom, rightBottom);

            // The left arc sweeps from the bottom through the left side to the top, and the right
            // arc from the top through the right side to the bottom, closing the outline with the
            // two lines.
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

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            isHover = false;

            // These values repeat the field initialisers, so leaving returns the panel to its
            // starting look.
            backgroundColor = System.Drawing.Color.WhiteSmoke;
            borderColor = System.Drawing.Color.CadetBlue;
            textColor = System.Drawing.Color.Black;

            Invalidate();
        }
        #endregion
    }
}
