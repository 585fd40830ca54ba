#region Using Directives

using System.IO;
using System.Security.AccessControl;

#endregion

namespace LANRITOR.Security
{
	public static class SecurityDescriptor
	{
		/// <summary>
		/// Grants the account read rights on the folder, inherited by what it holds.
		/// </summary>
		public static void SetFolderSecurity(string path, string account)
		{
			DirectoryInfo folder = new DirectoryInfo(path);
			DirectorySecurity security = folder.GetAccessControl();
			security.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.ReadAndExecute,
				InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
				AccessControlType.Allow));
			folder.SetAccessControl(security);
		}
	}
}
