// Stand-in for the VistaDB engine's consistency check and backup recovery: VistaDB is not to be
// had here. It is reached only when the MWData provider is VistaDB's.

#region Using Directives

using System;
using System.Reflection;
using Midalin.MW.OM.DataAccess;
using log4net;

#endregion

namespace LANRITOR.DataAccess.Sql
{
	public static class VistaDBHelper
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Consistent when the database opens.
		/// </summary>
		public static bool DatabaseConsistencyCheck()
		{
			try
			{
				DataBaseUtil.TestDbConnection();
				return true;
			}
			catch (Exception e)
			{
				logger.Error("DatabaseConsistencyCheck: the database does not open", e);
				return false;
			}
		}

		/// <summary>
		/// There is no VistaDB backup to recover from.
		/// </summary>
		public static bool RecoveryBackupDatabase()
		{
			logger.Error("RecoveryBackupDatabase: no VistaDB backup recovery is available");
			return false;
		}
	}
}
