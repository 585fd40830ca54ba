// Stand-in for the automation subsystem, which runs the scheduled automation tasks: its entry
// point and its task manager log what they are asked to do.

#region Using Directives

using System.Reflection;
using log4net;

#endregion

namespace Midalin.MW.OM.MWExpertSystem.Business.Automation
{
	public static class Entry
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static void Main()
		{
			logger.Info("Automation started");
		}
	}

	public class AutomationTaskManager
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly AutomationTaskManager instance = new AutomationTaskManager();

		public static AutomationTaskManager Instance()
		{
			return instance;
		}

		public void AbortAutomationTasks()
		{
			logger.Info("Automation tasks aborted");
		}
	}
}
