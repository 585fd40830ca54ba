#region Using Directives

using System;
using Microsoft.Win32;

#endregion

namespace LANRITOR.Common
{
	public static class Utils
	{
		/// <summary>
		/// True when the process runs on the Mono runtime.
		/// </summary>
		public static bool IsRunningOnMono()
		{
			return Type.GetType("Mono.Runtime") != null;
		}

		/// <summary>
		/// Writes a string value under HKEY_LOCAL_MACHINE\subKey, creating the key when it is missing.
		/// </summary>
		public static void WriteRegistryValue(string subKey, string name, string value)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
			{
				key.SetValue(name, value);
			}
		}
	}
}
