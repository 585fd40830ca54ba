// Stand-in for the bug-check handlers of the expert system: they log their subscription.

#region Using Directives

using System.Reflection;
using log4net;

#endregion

namespace LANRITOR.ExpertSystem.DefaultHandlers.BugChecks
{
	public class BugCheckActionRequestor
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly BugCheckActionRequestor instance = new BugCheckActionRequestor();

		public static BugCheckActionRequestor Instance()
		{
			return instance;
		}

		public void SubscribeEvent()
		{
			logger.Info("BugCheckActionRequestor subscribed");
		}
	}

	public class BugCheckEventHandler
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly BugCheckEventHandler instance = new BugCheckEventHandler();

		public static BugCheckEventHandler Instance()
		{
			return instance;
		}

		public void SubscribeEvent()
		{
			logger.Info("BugCheckEventHandler subscribed");
		}
	}
}
