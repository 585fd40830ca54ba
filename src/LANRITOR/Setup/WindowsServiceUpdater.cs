#region Using Directives

using System;
using System.Diagnostics;

#endregion

namespace LANRITOR.Setup
{
	/// <summary>
	/// Changes an installed service's settings through the sc command.
	/// </summary>
	public static class WindowsServiceUpdater
	{
		public static bool SetServiceAccountToLocalSystem(string serviceName)
		{
			string reason;
			return RunSc("config \"" + serviceName + "\" obj= LocalSystem", out reason);
		}

		/// <summary>
		/// Restarts the service a minute after each failure, resetting the failure count after a day.
		/// </summary>
		public static bool UpdateRecoverySettings(string serviceName, out string reason)
		{
			return RunSc("failure \"" + serviceName + "\" reset= 86400 actions= restart/60000/restart/60000/restart/60000", out reason);
		}

		/// <summary>
		/// Runs sc with the arguments; false, with the reason, where it fails or is missing.
		/// </summary>
		private static bool RunSc(string arguments, out string reason)
		{
			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo("sc", arguments);
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				startInfo.RedirectStandardError = true;
				using (Process sc = Process.Start(startInfo))
				{
					string output = sc.StandardOutput.ReadToEnd() + sc.StandardError.ReadToEnd();
					sc.WaitForExit();
					reason = sc.ExitCode == 0 ? string.Empty : "sc " + arguments + " exited with " + sc.ExitCode + ": " + output;
					return sc.ExitCode == 0;
				}
			}
			catch (Exception e)
			{
				reason = "sc " + arguments + " could not run: " + e.Message;
				return false;
			}
		}
	}
}
