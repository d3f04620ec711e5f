/*
 * Draws a group box header as its caption text at the top-left corner, followed by a horizontal
 * rule running from the end of the text to the right edge. OnPaint reads the text and rule colors
 * from two fields on every paint. Their property setters call Invalidate, so a change shows at the
 * next repaint. The constructor sets the defaults, a blue text and a grey-beige line.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace EvvaVo.DbTools.Controls
{
    public class LinedGroupBox : System.Windows.Forms.GroupBox
    {
        #region Data Members

        protected Color lineColor;
        protected Color textColor;
        private System.ComponentModel.Container components = null;

        #endregion

        #region Constructor

        public LinedGroupBox()
        {
            textColor = Color.FromArgb(0, 70, 213);
            lineColor = Color.FromArgb(208, 208, 191);
        }

        #endregion

        #region Public Methods

        public Color LineColor
        {
            get { return lineColor; }
            set
            {
                lineColor = value;
                Invalidate();
            }
        }

        public Color TextColor
        {
            get { return textColor; }
            set
            {
                textColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            using (SolidBrush textBrush = new SolidBrush(textColor))
            {
                using (Pen linePen = new Pen(lineColor))
                {
                    SizeF sizeText = g.MeasureString(Text, Font);
                    int x = 0;
                    int y = 0;

                    g.DrawString(Text, Font, textBrush, new PointF(x, y));
                    // The rule sits at half the measured text height and begins where the text
                    // ends: with text measuring 80x16, it runs from x=80 to Width at y=8.
                    g.DrawLine(linePen, sizeText.Width, sizeText.Height / 2, Width, sizeText.Height / 2);
                }
            }
        }

        #endregion
        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }

        #endregion
    }
}
