using System;
using System.Drawing;

namespace Zalbemex.DbTools.Common.GraphicsServices
{
    /// <summary>
    /// Where on a line its arrow head is drawn.
    /// </summary>
    public enum ArrowPosition
    {
        Start,
        Middle,
        End,
    }

    /// <summary>
    /// Drawing of arrows between points and of their labels.
    /// </summary>
    public static class GraphicsServices
    {
        /// <summary>
        /// Draws the line from (x1, y1) to (x2, y2) with an arrow head pointing to (x2, y2) at the
        /// given position; the text is left to DrawTextOnLine.
        /// </summary>
        public static void DrawArrowWithoutText(Graphics g, Pen pen, int x1, int y1, int x2, int y2, int arrowLength, int arrowWidth, string text, ArrowPosition position)
        {
            g.DrawLine(pen, x1, y1, x2, y2);
            double length = Math.Sqrt((double)(x2 - x1) * (x2 - x1) + (double)(y2 - y1) * (y2 - y1));
            if (length == 0)
                return;
            double ux = (x2 - x1) / length;
            double uy = (y2 - y1) / length;
            // how far along the line the tip lies; at the middle the head is centred there
            double along = position == ArrowPosition.Start ? arrowLength : position == ArrowPosition.End ? length : (length + arrowLength) / 2;
            double tipX = x1 + ux * along;
            double tipY = y1 + uy * along;
            double baseX = tipX - ux * arrowLength;
            double baseY = tipY - uy * arrowLength;
            PointF[] head = new PointF[]
            {
                new PointF((float)tipX, (float)tipY),
                new PointF((float)(baseX - uy * arrowWidth), (float)(baseY + ux * arrowWidth)),
                new PointF((float)(baseX + uy * arrowWidth), (float)(baseY - ux * arrowWidth)),
            };
            using (SolidBrush brush = new SolidBrush(pen.Color))
                g.FillPolygon(brush, head);
        }

        /// <summary>
        /// The rectangle of the text, centred on the line at distance pixels before its middle.
        /// </summary>
        public static RectangleF GetArrowTextLocation(Graphics g, int x1, int y1, int x2, int y2, string text, int distance)
        {
            SizeF size = g.MeasureString(text ?? string.Empty, SystemFonts.DefaultFont);
            double length = Math.Sqrt((double)(x2 - x1) * (x2 - x1) + (double)(y2 - y1) * (y2 - y1));
            double back = length == 0 ? 0 : Math.Min(distance, length / 2) / length;
            float cx = (float)((x1 + x2) / 2.0 - (x2 - x1) * back);
            float cy = (float)((y1 + y2) / 2.0 - (y2 - y1) * back);
            return new RectangleF(cx - size.Width / 2, cy - size.Height / 2, size.Width, size.Height);
        }

        /// <summary>
        /// Draws the text on a plain background inside the rectangle.
        /// </summary>
        public static void DrawTextOnLine(Graphics g, RectangleF location, string text)
        {
            g.FillRectangle(Brushes.White, location);
            g.DrawString(text ?? string.Empty, SystemFonts.DefaultFont, Brushes.Black, location);
        }
    }
}
