// Stand-in for the expert system manager and its action manager factory. Init loads no action
// managers of its own: it logs, and the factory raises ActionManagersLoaded.

#region Using Directives

using System;
using System.Reflection;
using LANRITOR.ExpertSystem.Factories;
using log4net;

#endregion

namespace LANRITOR.ExpertSystem.ManagerNS
{
	public class Manager
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly Manager instance = new Manager();

		public static Manager Instance()
		{
			return instance;
		}

		public void Init()
		{
			logger.Info("Manager.Init: loading the action managers");
			ActionManagerFactory.Instance().LoadActionManagers();
		}

		public void StopAndCleanup()
		{
			logger.Info("Manager.StopAndCleanup: stopping the action managers");
		}
	}
}

namespace LANRITOR.ExpertSystem.Factories
{
	public delegate void ActionManagersLoadedEventHandler(object sender, EventArgs args);

	public class ActionManagerFactory
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly ActionManagerFactory instance = new ActionManagerFactory();

		public event ActionManagersLoadedEventHandler ActionManagersLoaded;

		public static ActionManagerFactory Instance()
		{
			return instance;
		}

		internal void LoadActionManagers()
		{
			logger.Info("ActionManagerFactory: action managers loaded");
			ActionManagersLoadedEventHandler handler = ActionManagersLoaded;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
