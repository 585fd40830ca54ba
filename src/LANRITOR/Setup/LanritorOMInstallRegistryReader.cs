#region Using Directives

using Microsoft.Win32;

#endregion

namespace LANRITOR.Setup
{
	/// <summary>
	/// Reads what the setup wrote under the install key of HKEY_LOCAL_MACHINE.
	/// </summary>
	public class LanritorOMInstallRegistryReader
	{
		/// <summary>
		/// The install key, under HKEY_LOCAL_MACHINE.
		/// </summary>
		public const string InstallKey = "SOFTWARE\\QuaveNo\\MWExpertSystem";

		#region Properties

		public string LanritorInstallType
		{
			get { return ReadValue("LanritorInstallType"); }
		}

		public string Path
		{
			get { return ReadValue("Path"); }
		}

		public string MBSAInstallationPath
		{
			get { return ReadValue("MBSAInstallationPath"); }
		}

		public string ConnectionString
		{
			get { return ReadValue("ConnectionString"); }
		}

		#endregion

		/// <summary>
		/// The string value of that name under the install key, empty when it is missing.
		/// </summary>
		internal static string ReadValue(string name)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallKey))
			{
				object value = key == null ? null : key.GetValue(name);
				return value == null ? string.Empty : value.ToString();
			}
		}
	}
}
