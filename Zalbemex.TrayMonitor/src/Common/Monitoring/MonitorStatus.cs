using System;
using System.Windows.Forms;

namespace Zalbemex.Common.Monitoring
{
    /// <summary>
    /// Status for monitors
    /// </summary>
    [Flags]
    public enum MonitorStatus
    {
        /// <summary>
        /// Not in use
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// There is no running monitors
        /// </summary>
        Stopped = 1,
        /// <summary>
        /// At least one of the monitors is running
        /// </summary>
        Running = 2,
        /// <summary>
        /// Smtp is not configured
        /// </summary>
        SmtpNotConfigured = 4,
        /// <summary>
        /// No monitoring servers configured
        /// </summary>
        NoMonitoringServers = 8,
        /// <summary>
        /// No response server configured
        /// </summary>
        NoReportingServers = 16
    }
}
