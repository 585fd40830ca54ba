#region Using Directives

using System;
using LANRITOR.Setup;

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
			return string.Equals(LanritorOMInstallRegistryReader.ReadValue("IsOML"), "true", StringComparison.OrdinalIgnoreCase);
		}
	}
}
