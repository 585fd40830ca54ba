// Stand-in for the premium remote control: its entry point logs that it started.

#region Using Directives

using System.Reflection;
using log4net;

#endregion

namespace Midalin.MW.OM.MWExpertSystem.Business.RemoteControl.PremiumRC
{
	public static class Entry
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static void Main()
		{
			logger.Info("Premium remote control started");
		}
	}
}
