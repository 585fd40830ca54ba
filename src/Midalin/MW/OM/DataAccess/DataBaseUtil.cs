#region Using Directives

using System;
using LANRITOR.DataAccess.Sql;

#endregion

namespace Midalin.MW.OM.DataAccess
{
	public static class DataBaseUtil
	{
		/// <summary>
		/// Opens and closes a connection to the database, throwing when it cannot be opened.
		/// </summary>
		public static void TestDbConnection()
		{
			using (SqlHelperGeneric.OpenConnection())
			{
			}
		}

		/// <summary>
		/// The site's InstallationID, or Guid.Empty while none is stored.
		/// </summary>
		public static Guid GetSiteGUID()
		{
			string installationID = OMCommonDataProvider.GetValueFromMWConfig("InstallationID");
			return string.IsNullOrEmpty(installationID) ? Guid.Empty : new Guid(installationID);
		}
	}
}
