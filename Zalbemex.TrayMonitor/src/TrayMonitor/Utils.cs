/*
 * Helper routines: one reads an embedded resource as text, the others launch companion executables
 * found in named folders beside this application's folder, that is, under the parent of the folder
 * holding the running executable. Every launcher catches all exceptions and reports them in a
 * warning box instead of throwing. SendReport starts the tool with the "genReport" argument on a
 * low-priority background thread, optionally waiting for it to finish so its exit code can be
 * reported.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Zalbemex.Common;

namespace Zalbemex.TrayMonitor
{
    class Utils
    {
        /// <summary>
        /// Reads the named manifest resource as UTF-8, line by line; each line gets a newline
        /// prefix, so lines "a" and "b" return NewLine + "a" + NewLine + "b". A missing resource
        /// gives an empty string.
        /// </summary>
        public static string GetResourceAsText(string resourceName)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            if (stream != null)
            {
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string text = string.Empty;
                string line = string.Empty;

                while ((line = reader.ReadLine()) != null)
                    text += Environment.NewLine + line;
                reader.Close();
                stream.Close();
                
                return text;
            }
            return string.Empty;
        }

        /// <summary>
        /// Start SQL Deadlock Detector
        /// </summary>
        /// <param name="serverName"></param>
        public static void StartDeadlockDetector(string serverName)
        {
            try
            {
                // The tool is looked up one level up: for an executable in <root>\<app folder>,
                // the folder searched is <root>\<tool folder>. GetDirectories with a plain name
                // matches only that folder, and the first match is used.
                string executablePath = Application.ExecutablePath;
                System.IO.FileInfo exeFile = new FileInfo(executablePath);
                DirectoryInfo exeFolder = exeFile.Directory;
                DirectoryInfo parentFolder = exeFolder.Parent;
                DirectoryInfo[] toolFolders = parentFolder.GetDirectories("DeadlockDetector");
                if (toolFolders.Length > 0)
                {
                    FileInfo toolFile = new FileInfo(Path.Combine(toolFolders[0].FullName, "SqlToolsEnv.exe"));
                    System.Diagnostics.Process.Start(toolFile.FullName);
                }
                else
                {
                    // Thrown so a missing folder is reported by the same catch below as any other
                    // failed start.
                    throw new FileNotFoundException("SQL Deadlock Detector folder (..\\DeadlockDetector) not found.");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not start SQL Deadlock Detector: " + e.Message, Const.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Start SQL HeartBeat
        /// </summary>
        /// <param name="serverName"></param>
        public static void StartHeartBeat(string serverName)
        {
            try
            {
                // Same lookup as StartDeadlockDetector with a different folder name and the same
                // executable file name.
                string executablePath = Application.ExecutablePath;
                System.IO.FileInfo exeFile = new FileInfo(executablePath);
                DirectoryInfo exeFolder = exeFile.Directory;
                DirectoryInfo parentFolder = exeFolder.Parent;
                DirectoryInfo[] toolFolders = parentFolder.GetDirectories("HeartBeat");
                if (toolFolders.Length > 0)
                {
                    FileInfo toolFile = new FileInfo(Path.Combine(toolFolders[0].FullName, "SqlToolsEnv.exe"));
                    System.Diagnostics.Process.Start(toolFile.FullName);
                }
                else
                {
                    throw new FileNotFoundException("SQL HeartBeat folder (..\\HeartBeat) not found.");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not start SQL HeartBeat: " + e.Message, Const.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Start SQL Accelerator
        /// </summary>
        /// <param name="serverName"></param>
        public static void StartEvvaVo(string serverName)
        {
            try
            {
                // Process.Start returns without waiting for the started tool; a missing executable
                // raises an exception handled by the catch below.
                string executablePath = Application.ExecutablePath;
                System.IO.FileInfo exeFile = new FileInfo(executablePath);
                DirectoryInfo exeFolder = exeFile.Directory;
                DirectoryInfo parentFolder = exeFolder.Parent;
                DirectoryInfo[] toolFolders = parentFolder.GetDirectories("EvvaVo Accelerator");
                if (toolFolders.Length > 0)
                {
                    FileInfo toolFile = new FileInfo(Path.Combine(toolFolders[0].FullName, "EvvaVoUI.exe"));
                    System.Diagnostics.Process.Start(toolFile.FullName);
                }
                else
                {
                    throw new FileNotFoundException("SQL Accelerator folder (..\\EvvaVo Accelerator) not found.");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not start SQL Accelerator: " + e.Message, Const.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Send activity report
        /// </summary>
        public static void SendReport()
        {
            // Defaults to waiting for the tool and reporting its result.
            SendReport(true);
        }

        /// <summary>
        /// Send activity report
        /// </summary>
        public static void SendReport(bool notifyStatus)
        {
            try
            {
                string executablePath = Application.ExecutablePath;
                System.IO.FileInfo exeFile = new FileInfo(executablePath);
                DirectoryInfo exeFolder = exeFile.Directory;
                DirectoryInfo parentFolder = exeFolder.Parent;
                DirectoryInfo[] toolFolders = parentFolder.GetDirectories("EvvaVo Accelerator");
                if (toolFolders.Length > 0)
                {
                    FileInfo toolFile = new FileInfo(Path.Combine(toolFolders[0].FullName, "EvvaVoUI.exe"));
                    // The lambda captures the tool path and notifyStatus; running on its own
                    // thread keeps the UI responsive while the tool works, and IsBackground lets
                    // the application exit without waiting for it.
                    System.Threading.Thread waitingThread = new System.Threading.Thread(delegate() { WaitForProcessOutput(toolFile.FullName, notifyStatus); });
                    waitingThread.IsBackground = true;
                    waitingThread.Priority = System.Threading.ThreadPriority.Lowest;
                    waitingThread.Start();
                }
                else
                {
                    throw new FileNotFoundException("SQL Accelerator folder (..\\EvvaVo) not found.");
                }
            }
            catch (Exception e)
            {
                // Only the folder lookup and thread start are covered here; failures inside the
                // thread are handled by WaitForProcessOutput.
                MessageBox.Show("Could not start SQL Accelerator: " + e.Message, Const.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Wait for process
        /// </summary>
        /// <param name="path"></param>
        /// <param name="waitForOutput">this call's own notifyStatus</param>
        private static void WaitForProcessOutput(string path, bool waitForOutput)
        {
            // Without waiting, the tool is started and its Process handle released at once; a
            // start failure is ignored with no message, and ?. covers a null return from
            // Process.Start.
            if (!waitForOutput)
            {
                try
                {
                    System.Diagnostics.Process.Start(path, "genReport")?.Dispose();
                }
                catch
                {
                }
                return;
            }

            System.Diagnostics.Process p = null;
            try
            {
                p = System.Diagnostics.Process.Start(path, "genReport");
                // Blocks this background thread until the tool exits; the message boxes that
                // follow are shown from this thread rather than the UI thread.
                p.WaitForExit();
                // Any exit code other than zero is reported as an error. Zero shows the sent
                // message.
                if (p.ExitCode != 0)
                {
                    MessageBox.Show("Error generating or sending report. Error code: " + p.ExitCode.ToString(), Const.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else MessageBox.Show("The report has been sent.", Const.Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not generate report: " + e.Message, Const.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // The Process handle is released whether starting or waiting succeeded or failed.
                if (p != null)
                    p.Dispose();
            }
        }
    }
}
