using System.Windows.Forms;

namespace EvvaVo.DbTools.Controls.SplashControls
{
    public static class SplashScreen
    {
        /// <summary>
        /// True in a terminal server (remote desktop) session.
        /// </summary>
        public static bool IsRemoteDesktop()
        {
            return SystemInformation.TerminalServerSession;
        }
    }
}
