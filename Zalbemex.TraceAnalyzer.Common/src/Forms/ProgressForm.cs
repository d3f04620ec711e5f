using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Common.Forms
{
    /// <summary>
    /// A small dialog shown while a thread runs longer than a moment; it closes when the thread
    /// ends.
    /// </summary>
    public class ProgressForm : Form
    {
        private Thread _thread;
        private System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();

        public ProgressForm(string caption, Thread thread)
        {
            _thread = thread;
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ClientSize = new Size(300, 60);
            Label label = new Label();
            label.Text = caption;
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(label);
            _timer.Interval = 100;
            _timer.Tick += delegate
            {
                if (!_thread.IsAlive)
                    Close();
            };
        }

        /// <summary>
        /// Waits a moment for the thread; shows the dialog only when it still runs.
        /// </summary>
        public void ShowDialogWithDelay()
        {
            if (_thread.Join(500))
                return;
            _timer.Start();
            ShowDialog();
            _timer.Stop();
        }
    }
}
