#region Using Directives

using System.ServiceProcess;
using log4net;
using System.Reflection;
using System;
using LANRITOR.Common;
using Mono.Unix;
using Mono.Unix.Native;

#endregion

namespace MWExpertSystem
{
	static class Program
	{
		static Main svc = null;

		// P/Invoke:
		[System.Runtime.InteropServices.DllImport("Kernel32")]
		public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

		// Delegate type to be used as the Handler Routine for SCCH
		public delegate bool HandlerRoutine(CtrlTypes CtrlType);

		// Enumerated type for the control messages sent to the handler routine
		public enum CtrlTypes
		{
			CTRL_C_EVENT = 0,
			CTRL_BREAK_EVENT,
			CTRL_CLOSE_EVENT,
			CTRL_LOGOFF_EVENT = 5,
			CTRL_SHUTDOWN_EVENT
		}

		/// <summary>
		/// Returning true tells Windows the console event was handled, after the service has been
		/// stopped.
		/// </summary>
		private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
		{
			if (svc != null)
			{
				svc.StopService();
			}
			return true;
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			// Console mode is used when run interactively or on Mono, where the service controller
			// is not available.
			if (Environment.UserInteractive || LANRITOR.Common.Utils.IsRunningOnMono())
			{
				// for testing/running manually, or running on mono
				try
				{
					Console.WriteLine("Starting MWExpertSystem in Console mode");

					svc = new Main();
					svc.StartService(args);

					//  When running on Linux/MAC , main thread should wait
					ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

					// The main thread blocks here until a termination signal arrives; exiting Main
					// earlier would end the process.
					UnixSignal[] signals = new UnixSignal[] {
						new UnixSignal(Signum.SIGTERM),
						new UnixSignal(Signum.SIGINT),
						new UnixSignal(Signum.SIGABRT),
						new UnixSignal(Signum.SIGQUIT)
					};
					bool loopFlag = true;
					while (loopFlag)
					{
						// Wait for a signal to be delivered
						try
						{
							// A timeout of -1 waits forever; an error while waiting is logged and
							// the wait resumes.
							int id = UnixSignal.WaitAny(signals, -1);
							//  This will break the while loop 
							if ((id >= 0) && (signals[id] != null))
							{
								loopFlag = false;
								logger.InfoFormat("Main(): {0} signal was received.", signals[id].Signum.ToString());
							}
						}
						catch (Exception e)
						{
							logger.Error("Main(): Exception occurred during Signum watch. Exception: " + e.ToString());
						}
					}
					svc.StopService();
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
				}
			}
			else
			{
				// run as a windows service.
				ServiceBase[] ServicesToRun;
				ServicesToRun = new ServiceBase[]
				{
					new Main()
				};
				ServiceBase.Run(ServicesToRun);
			}
		}
	}
}
