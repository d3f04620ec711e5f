/*
 * Starts the tray application: a named mutex allows one running instance, licensing is initialized
 * read-only without UI with any failure ignored, a handler shows UI-thread exceptions in a warning
 * box, and Form1 runs the message loop.
 */
using System;
using System.Windows.Forms;
using Zalbemex.Common.SmtpManagement;
using System.Threading;
using Zalbemex.Common;
using Zalbemex.Licensing;

namespace Zalbemex.TrayMonitor
{
    static class Program
    {
        /// <summary>
        /// Held in a static field so the mutex stays referenced while the application runs.
        /// </summary>
        private static System.Threading.Mutex _mutex;
        internal static SmtpSettings _settings = new SmtpSettings();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool appCreated = false;
            _mutex = new Mutex(false, "EvvaVo.TrayMonitor.exe", out appCreated);
            
            // appCreated is false when another process already created a mutex with this name;
            // this instance then warns and exits.
            if (!appCreated)
            {
                MessageBox.Show(Const.Caption + " is already running", Const.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                LicenseManager.ReadOnly = true;
                LicenseManager.DisableUI = true;
                LicenseManager.Initialize(false);
            }
            catch
            {
            }
            // Attached before Application.Run so exceptions thrown on the UI thread show a warning
            // instead of the default error dialog.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, Const.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

    }
}
