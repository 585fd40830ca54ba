#region Using Directives

using LANRITOR.Business.Administration.Common.Install;

#endregion

namespace LANRITOR.Business.Administration.Common
{
	/// <summary>
	/// The way to the Service Center's services.
	/// </summary>
	public abstract class AdminProxy
	{
		public static AdminProxy CurrentAdminProxy { get; set; }

		public abstract IOMInstallerServiceV6 GetInstallerService();
	}
}
