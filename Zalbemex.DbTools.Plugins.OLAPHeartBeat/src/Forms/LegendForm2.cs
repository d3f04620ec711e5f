/*
 * A fixed tool window that paints a three-row legend: a filled circle, an orange ring and a red
 * line, each beside its meaning. There are no child controls; everything is drawn in OnPaint at
 * fixed coordinates sized to the 420 by 150 client area, so changing one means changing the other.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.Forms
{
    /// <summary>
    /// Tells what the sessions view shows: bubbles, the ring of an open transaction, red lines.
    /// </summary>
    public class LegendForm2 : Form
    {
        public LegendForm2()
        {
            Text = "Legend";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 150);
            BackColor = Color.White;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Antialiasing smooths the edges of the circle and ring.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.FillEllipse(Brushes.LightSteelBlue, 15, 15, 30, 30);
            g.DrawString("A bubble is a session; it grows with the time of its last command.", Font, Brushes.Black, 60, 22);
            // The ring matches the bubble above it, 30 pixels across, with a 4-pixel pen.
            g.DrawEllipse(new Pen(Color.Orange, 4), 15, 60, 30, 30);
            g.DrawString("A ring around a bubble: the session holds an open transaction.", Font, Brushes.Black, 60, 67);
            g.DrawLine(new Pen(Color.Red, 2), 15, 120, 45, 120);
            g.DrawString("A red line joins sessions locking the same object.", Font, Brushes.Black, 60, 112);
        }
    }
}
