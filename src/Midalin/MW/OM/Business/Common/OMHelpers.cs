#region Using Directives

using System;
using LANRITOR.Setup;
using Microsoft.Win32;

#endregion

namespace Midalin.MW.OM.Business.Common
{
	public static class OMHelpers
	{
		/// <summary>
		/// True when the install key's string value IsOML is "true", in any case.
		/// </summary>
		public static bool IsOML()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LanritorOMInstallRegistryReader.InstallKey))
			{
				string isOML = key == null ? null : key.GetValue("IsOML") as string;
				return string.Equals(isOML, "true", StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
