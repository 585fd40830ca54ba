#region Using Directives

using System.Diagnostics;
using System.Reflection;

#endregion

namespace LANRITOR.Setup
{
	public static class VersioningControl
	{
		/// <summary>
		/// The file version of the executing assembly, such as "6.1.2.345".
		/// </summary>
		public static string GetFileVersionNumberFromAssembly()
		{
			return FileVersion().FileVersion;
		}

		/// <summary>
		/// The build part of the executing assembly's file version.
		/// </summary>
		public static string GetFileBuildNumberFromAssembly()
		{
			return FileVersion().FileBuildPart.ToString();
		}

		private static FileVersionInfo FileVersion()
		{
			return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
		}
	}
}
