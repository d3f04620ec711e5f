/*
 * Controls the Windows service BITraceRecorderService, which runs the recorder executable in this
 * assembly's directory. Start, stop and delete act on the service directly only in a process whose
 * AppDomain friendly name contains "Helper". In any other process they launch the helper
 * executable elevated with a command word and return without waiting. IsRunning, Status and
 * StatusText query the service directly in any process.
 */
using System;
using System.IO;
using System.Reflection;
using Zalbemex.TraceAnalyzer.Common;

namespace Zalbemex.TraceAnalyzer.BI.Common.ClientTools
{
	public class BITraceRecorderServiceClient
	{
		static string _serviceName = "BITraceRecorderService";
		static string _recorderFileName = "Zalbemex.TraceAnalyzer.BI.Recorder.exe";

		static bool _installerApplication = false;

		static BITraceRecorderServiceClient()
		{
			// Checked once per AppDomain; it decides whether the control methods act here or hand
			// off to the helper.
			_installerApplication = AppDomain.CurrentDomain.FriendlyName.Contains("Helper");
		}

		public static void StartService()
		{
			if (_installerApplication == false)
			{
				RunInstallerApplication("START");
				return;
			}

			// A service that is not installed yet is installed from the recorder executable beside
			// this assembly and started in one step.
			if (ServiceInstaller.ServiceIsInstalled(_serviceName) == false)
			{
				string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				var fileName = Path.Combine(directory, _recorderFileName);
				ServiceInstaller.InstallAndStart(_serviceName, _serviceName, fileName);
			}
			else
			{
				ServiceInstaller.StartService(_serviceName);
			}
		}

		public static void StopService()
		{
			if (_installerApplication == false)
			{
				RunInstallerApplication("STOP");
				return;
			}

			if (ServiceInstaller.ServiceIsInstalled(_serviceName))
			{
				ServiceInstaller.StopService(_serviceName);
			}
		}

		public static bool IsRunning
		{
			get
			{
				if (ServiceInstaller.ServiceIsInstalled(_serviceName) == true)
				{
					ServiceState state = ServiceInstaller.GetServiceStatus(_serviceName);
					if (state == ServiceState.SERVICE_RUNNING)
					{
						return true;
					}
				}
				// A service that is not installed, or installed in any state but running, counts
				// as not running.
				return false;
			}
		}

		public static ServiceState Status
		{
			get
			{
				// Unlike StatusText, this does not check first whether the service is installed.
				return ServiceInstaller.GetServiceStatus(_serviceName);
			}
		}

        public static string StatusText
        {
            get
            {
                if (ServiceInstaller.ServiceIsInstalled(_serviceName) == false)
                {
                    return "Not installed";
                }
                else
                {
                    ServiceState state = ServiceInstaller.GetServiceStatus(_serviceName);
                    return state.ToString();
                }
            }
        }

		public static void DeleteService()
		{
			if (_installerApplication == false)
			{
				RunInstallerApplication("DELETE");
				return;
			}

			if (ServiceInstaller.ServiceIsInstalled(_serviceName))
			{
				ServiceInstaller.Uninstall(_serviceName);
			}
		}

		public static void RunInstallerApplication(string command)
		{
			System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();

			psi.UseShellExecute = true;

			string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// The helper name is made from the recorder name, so
			// "Zalbemex.TraceAnalyzer.BI.Recorder.exe" becomes
			// "Zalbemex.TraceAnalyzer.BI.RecorderHelper.exe" in the same directory.
			psi.FileName = Path.Combine(directory, _recorderFileName.Replace(".exe", "Helper.exe"));
			// The "runas" verb asks Windows for elevation, which works only with UseShellExecute
			// set above.
			psi.Verb = "runas";

			psi.Arguments = command;
			// Only the process handle is released: the caller does not wait for the helper or see
			// its result.
			System.Diagnostics.Process.Start(psi)?.Dispose();
		}
	}
}
