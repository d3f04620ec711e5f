/*
 * Installs, starts, stops, queries and removes a Windows service by name through the service
 * control manager functions in advapi32. Each public method opens the local manager and then the
 * named service. It acts on that service and closes what it opened, with the manager always closed
 * in a finally block. WithService holds this open, act and close pattern for the operations that
 * must find the service. ServiceIsInstalled, InstallAndStart and GetServiceStatus write the
 * pattern out themselves, so they can return a value or create the service instead of throwing.
 * Start and stop block by polling the state through WaitWhile, and no state is kept between calls.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zalbemex.TraceAnalyzer.Common
{
    /// <summary>
    /// The states of a Windows service, as the service control manager reports them.
    /// </summary>
    public enum ServiceState
    {
        /// <summary>
        /// Not reported by the manager: Status returns it when QueryServiceStatus fails.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Not reported by the manager: GetServiceStatus returns it when the service cannot be
        /// opened.
        /// </summary>
        NotFound = 0,
        /// <summary>
        /// From here the values equal the native dwCurrentState codes, because Status casts that
        /// field straight to this enum.
        /// </summary>
        SERVICE_STOPPED = 1,
        SERVICE_START_PENDING = 2,
        SERVICE_STOP_PENDING = 3,
        SERVICE_RUNNING = 4,
        SERVICE_CONTINUE_PENDING = 5,
        SERVICE_PAUSE_PENDING = 6,
        SERVICE_PAUSED = 7,
    }

    /// <summary>
    /// Installs, starts, stops and removes a Windows service through the service control manager.
    /// </summary>
    public static class ServiceInstaller
    {
        /// <summary>
        /// Win32 access, service type, start type, error control and control code values handed
        /// unchanged to the advapi32 calls below.
        /// </summary>
        private const int SC_MANAGER_ALL_ACCESS = 0xF003F;
        private const int SERVICE_ALL_ACCESS = 0xF01FF;
        private const int SERVICE_WIN32_OWN_PROCESS = 0x10;
        private const int SERVICE_AUTO_START = 0x2;
        private const int SERVICE_ERROR_NORMAL = 0x1;
        private const int SERVICE_CONTROL_STOP = 0x1;

        /// <summary>
        /// Sequential layout of seven ints matches the native SERVICE_STATUS, so passing it by ref
        /// lets the calls fill it; this class only reads dwCurrentState.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_STATUS
        {
            public int dwServiceType;
            public int dwCurrentState;
            public int dwControlsAccepted;
            public int dwWin32ExitCode;
            public int dwServiceSpecificExitCode;
            public int dwCheckPoint;
            public int dwWaitHint;
        }

        /// <summary>
        /// The W entry points with CharSet.Unicode marshal strings as UTF-16, and SetLastError lets
        /// Marshal.GetLastWin32Error return the code of the call that just failed.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, int desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr scManager, string serviceName, int desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "CreateServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, int desiredAccess, int serviceType,
            int startType, int errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

        /// <summary>
        /// Shares its name with the public StartService(string); C# picks the overload by argument
        /// types, so Start reaches this native one.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "StartServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StartService(IntPtr service, int numServiceArgs, string[] serviceArgVectors);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ControlService(IntPtr service, int control, ref SERVICE_STATUS status);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceStatus(IntPtr service, ref SERVICE_STATUS status);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// Null machine and database names select the default service database on the local
        /// machine; a zero handle is turned into a Win32Exception right away, so callers always get
        /// a usable handle.
        /// </summary>
        private static IntPtr OpenManager()
        {
            IntPtr manager = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (manager == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not open the service control manager.");
            return manager;
        }

        public static bool ServiceIsInstalled(string serviceName)
        {
            IntPtr manager = OpenManager();
            try
            {
                // Any failure to open, whatever its error code, is reported as not installed.
                IntPtr service = OpenService(manager, serviceName, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                    return false;
                CloseServiceHandle(service);
                return true;
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }

        public static void InstallAndStart(string serviceName, string displayName, string fileName)
        {
            IntPtr manager = OpenManager();
            try
            {
                // An existing service is reused as it is, so displayName and fileName only take
                // effect when the service is created.
                IntPtr service = OpenService(manager, serviceName, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                    service = CreateService(manager, serviceName, displayName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
                        SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, fileName, null, IntPtr.Zero, null, null, null);
                // Reached with a zero handle only if CreateService also failed, so the exception
                // carries CreateService's error code.
                if (service == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not install the service " + serviceName + ".");
                // The inner try closes the service handle even when Start throws, before the outer
                // finally closes the manager.
                try
                {
                    Start(service);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }

        public static void StartService(string serviceName)
        {
            WithService(serviceName, Start);
        }

        public static void StopService(string serviceName)
        {
            WithService(serviceName, delegate(IntPtr service)
            {
                // An already stopped service returns at once, without sending a stop control.
                if (Status(service) == ServiceState.SERVICE_STOPPED)
                    return;
                SERVICE_STATUS status = new SERVICE_STATUS();
                if (!ControlService(service, SERVICE_CONTROL_STOP, ref status))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not stop the service " + serviceName + ".");
                // Returns after the wait either way, so a service still stopping after thirty
                // seconds raises no error.
                WaitWhile(service, ServiceState.SERVICE_STOP_PENDING);
            });
        }

        public static void Uninstall(string serviceName)
        {
            WithService(serviceName, delegate(IntPtr service)
            {
                SERVICE_STATUS status = new SERVICE_STATUS();
                // The result is ignored, so deletion goes ahead even when the stop control fails,
                // for example for a service that is already stopped.
                ControlService(service, SERVICE_CONTROL_STOP, ref status);
                if (!DeleteService(service))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not delete the service " + serviceName + ".");
            });
        }

        public static ServiceState GetServiceStatus(string serviceName)
        {
            IntPtr manager = OpenManager();
            try
            {
                IntPtr service = OpenService(manager, serviceName, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                    return ServiceState.NotFound;
                try
                {
                    return Status(service);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }

        /// <summary>
        /// Throws when the service cannot be opened, with OpenService's error code, and closes both
        /// handles whether or not the action throws.
        /// </summary>
        private static void WithService(string serviceName, Action<IntPtr> action)
        {
            IntPtr manager = OpenManager();
            try
            {
                IntPtr service = OpenService(manager, serviceName, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "The service " + serviceName + " is not installed.");
                try
                {
                    action(service);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }

        private static void Start(IntPtr service)
        {
            // Only a running service is skipped; any other state goes on to StartService.
            if (Status(service) == ServiceState.SERVICE_RUNNING)
                return;
            if (!StartService(service, 0, null))
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not start the service.");
            // Once the start request is accepted, this waits while the service reports start
            // pending, then returns whatever state it reached.
            WaitWhile(service, ServiceState.SERVICE_START_PENDING);
        }

        private static ServiceState Status(IntPtr service)
        {
            SERVICE_STATUS status = new SERVICE_STATUS();
            // A failed query gives Unknown rather than an exception, so callers comparing states
            // simply see no match.
            if (!QueryServiceStatus(service, ref status))
                return ServiceState.Unknown;
            return (ServiceState)status.dwCurrentState;
        }

        /// <summary>
        /// Waits up to 30 seconds for the service to leave a pending state.
        /// </summary>
        private static void WaitWhile(IntPtr service, ServiceState pending)
        {
            // The loop polls every 250 ms, so thirty seconds allow about 120 checks. It stops at
            // the first state other than the pending one, stopped included.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (Status(service) == pending && DateTime.Now < until)
                Thread.Sleep(250);
        }
    }
}
