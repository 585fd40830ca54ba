// Stand-in for the install helper of the setup: it keeps the MDPrep keys as values under the
// install key, and runs MDPrep.exe from beside the exe.

#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LANRITOR.Setup;
using Microsoft.Win32;
using log4net;

#endregion

namespace LANRITOR.Common.OMInstall
{
	public static class OMInstallHelper
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// True when the setup left the value MDPrepRun under the install key.
		/// </summary>
		public static bool DoesMDPrepRunKeyExist()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LanritorOMInstallRegistryReader.InstallKey))
			{
				return key != null && key.GetValue("MDPrepRun") != null;
			}
		}

		/// <summary>
		/// Runs MDPrep.exe beside the exe; false when it is missing or fails.
		/// </summary>
		public static bool LaunchMDPrep()
		{
			string mdPrep = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MDPrep.exe");
			if (!File.Exists(mdPrep))
			{
				logger.Warn("LaunchMDPrep: " + mdPrep + " is missing");
				return false;
			}
			try
			{
				using (Process process = Process.Start(mdPrep))
				{
					process.WaitForExit();
					logger.Info("LaunchMDPrep: MDPrep.exe exited with " + process.ExitCode);
					return process.ExitCode == 0;
				}
			}
			catch (Exception e)
			{
				logger.Error("LaunchMDPrep: MDPrep.exe failed", e);
				return false;
			}
		}

		public static void SetMWMDPrepRunOnceKey(bool value)
		{
			Utils.WriteRegistryValue(LanritorOMInstallRegistryReader.InstallKey, "MWMDPrepRunOnce", value.ToString());
		}
	}
}
