/*
 * A panel that paints itself through an off-screen buffer, all of it during WM_PAINT, which
 * reduces flicker when its contents are drawn.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace EvvaVo.DbTools.Controls
{
    public class PaintPanel : Panel
    {
        public PaintPanel() : base()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.UserPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
        }
    }
}
