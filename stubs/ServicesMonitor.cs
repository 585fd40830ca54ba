// Stand-in for the expert system's services monitor: its entry point logs that it started.

#region Using Directives

using System.Reflection;
using log4net;

#endregion

namespace LANRITOR.ExpertSystem.ManagerNS.ServicesMonitor
{
	public static class Entry
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static void Main()
		{
			logger.Info("Services monitor started");
		}
	}
}
