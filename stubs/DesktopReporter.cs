// Stand-in for desktop reporting, which reports the desktop sessions to the active servers: it
// logs what it is asked to do.

#region Using Directives

using System.Reflection;
using log4net;

#endregion

namespace LANRITOR.OM.Desktop
{
	public class DesktopReporter
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly DesktopReporter instance = new DesktopReporter();

		public static DesktopReporter Instance
		{
			get { return instance; }
		}

		public void StartReporting()
		{
			logger.Info("Desktop reporting started");
		}

		public void StopReporting()
		{
			logger.Info("Desktop reporting stopped");
		}

		public void ReFreshActiveServers()
		{
			logger.Info("Desktop reporting refreshed the active servers");
		}
	}
}
