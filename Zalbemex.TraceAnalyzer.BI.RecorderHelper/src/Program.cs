/*
 * Maps the first argument, in any letter case, to a service-control call on the recorder client.
 * It returns 0 after the call, or prints usage and returns 1 when the argument is missing or
 * unknown.
 */
using System;
using Zalbemex.TraceAnalyzer.BI.Common.ClientTools;

namespace Zalbemex.TraceAnalyzer.BI.RecorderHelper
{
    /// <summary>
    /// Installs and starts, stops or deletes the recorder service: START, STOP or DELETE.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // With no arguments the switch falls to the default. "start" and "Start" both match
            // START, and an exception from the client call ends the process.
            switch (args.Length > 0 ? args[0].ToUpperInvariant() : string.Empty)
            {
                case "START":
                    BITraceRecorderServiceClient.StartService();
                    return 0;
                case "STOP":
                    BITraceRecorderServiceClient.StopService();
                    return 0;
                case "DELETE":
                    BITraceRecorderServiceClient.DeleteService();
                    return 0;
                default:
                    Console.Error.WriteLine("Usage: Zalbemex.TraceAnalyzer.BI.RecorderHelper.exe START|STOP|DELETE");
                    return 1;
            }
        }
    }
}
