/*
 * One shared instance appends a line with a timestamp, a level and the text to a single file in
 * the temp folder, opening and closing the file on each write.
 */
using System;
using System.IO;

namespace Zalbemex.TraceAnalyzer.Common.Logging
{
    /// <summary>
    /// Writes the library's messages to a plain log file in the temporary folder.
    /// </summary>
    public class LogManager
    {
        private static readonly LogManager _instance = new LogManager();
        /// <summary>
        /// The temp path is resolved once, when the instance is created.
        /// </summary>
        private readonly string _fileName = Path.Combine(Path.GetTempPath(), "Zalbemex.TraceAnalyzer.log");

        public static LogManager Instance
        {
            get { return _instance; }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public void WriteFatal(string text, Exception exception)
        {
            // The exception is rendered with ToString, so an entry with a stack trace runs over
            // several lines.
            Write("FATAL", text + ": " + exception);
        }

        public void WriteInformation(string text)
        {
            Write("INFO", text);
        }

        private void Write(string level, string text)
        {
            // The lock serializes writes from threads of this process.
            lock (this)
                File.AppendAllText(_fileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + text + Environment.NewLine);
        }
    }
}
