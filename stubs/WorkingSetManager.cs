// Stand-in for the working set manager, which trims the process's memory: it logs its start and stop.

#region Using Directives

using System.Reflection;
using log4net;

#endregion

namespace LANRITOR.SelfHealth.MemoryManagement
{
	public class WorkingSetManager
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly WorkingSetManager instance = new WorkingSetManager();

		public static WorkingSetManager Instance
		{
			get { return instance; }
		}

		public void Start()
		{
			logger.Info("Working set manager started");
		}

		public void Stop()
		{
			logger.Info("Working set manager stopped");
		}
	}
}
