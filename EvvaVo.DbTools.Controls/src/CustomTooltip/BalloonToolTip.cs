using System.Windows.Forms;

namespace EvvaVo.DbTools.Controls.CustomTooltip
{
    /// <summary>
    /// A tooltip shown as a balloon, with a title.
    /// </summary>
    public class BalloonToolTip : ToolTip
    {
        public BalloonToolTip()
        {
            IsBalloon = true;
        }

        public string Title
        {
            get { return ToolTipTitle; }
            set { ToolTipTitle = value; }
        }

        public void SetBalloonText(Control control, string text)
        {
            SetToolTip(control, text);
        }
    }
}
