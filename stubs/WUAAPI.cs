// Stand-in for the Windows Update Agent patch management: it logs the session changes it is told of.

#region Using Directives

using System.Reflection;
using log4net;

#endregion

namespace Midalin.MW.OM.MWExpertSystem.Business.OMExpertSystem.WUAPatchManagmenet
{
	public static class WUAAPI
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static void SessionStart(int sessionId)
		{
			logger.InfoFormat("Patch management: session {0} started", sessionId);
		}

		public static void SessionEnd(int sessionId)
		{
			logger.InfoFormat("Patch management: session {0} ended", sessionId);
		}
	}
}
