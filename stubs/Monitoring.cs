// Stand-in for the monitoring subsystem: the monitoring service logs each component it is handed
// to start, and its stop.

#region Using Directives

using System.Collections.Generic;
using System.Reflection;
using log4net;

#endregion

namespace Midalin.MW.OM.MWExpertSystem.Business.Monitoring
{
	public static class Entry
	{
		public static void Main(List<string> components)
		{
			MonitoringService.Instance.Start(components);
		}
	}

	public class MonitoringService
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly MonitoringService instance = new MonitoringService();

		public static MonitoringService Instance
		{
			get { return instance; }
		}

		internal void Start(List<string> components)
		{
			foreach (string component in components)
			{
				logger.InfoFormat("Monitoring component started: {0}", component);
			}
		}

		public void Stop()
		{
			logger.Info("Monitoring stopped");
		}
	}
}
