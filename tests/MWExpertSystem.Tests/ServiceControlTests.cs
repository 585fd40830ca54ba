using System;
using System.Reflection;
using System.ServiceProcess;
using Xunit;

namespace MWExpertSystem.Tests
{
	/// <summary>
	/// The service-control events of OML mode, with the test doing the Windows service controller's
	/// part. The service runs in an AppDomain of its own, which reads the registry for the first time
	/// there, from this test's MONO_REGISTRY_PATH.
	/// </summary>
	public class ServiceControlTests
	{
		[Fact]
		public void OmlEventsDriveDesktopReportingPatchManagementAndShutdown()
		{
			using (ServiceFolder folder = new ServiceFolder(false))
			{
				folder.InstallKey("IsOML", "true");
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder.Combine("reg"));
				AppDomain domain = AppDomain.CreateDomain("ServiceController", null, AppDomain.CurrentDomain.SetupInformation);
				try
				{
					ControlledMain main = (ControlledMain)domain.CreateInstanceAndUnwrap(
						typeof(ControlledMain).Assembly.FullName, typeof(ControlledMain).FullName);

					Assert.Contains("Desktop reporting stopped", main.Pause());
					Assert.Contains("Desktop reporting started", main.Continue());
					string logon = main.SessionChange(SessionChangeReason.SessionLogon, 2);
					Assert.Contains("Desktop reporting refreshed the active servers", logon);
					Assert.Contains("Patch management: session 2 started", logon);
					Assert.Matches("(?s)Desktop reporting stopped.*Working set manager stopped.*Monitoring stopped", main.Shutdown());
				}
				finally
				{
					AppDomain.Unload(domain);
					Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
				}
			}
		}

		/// <summary>
		/// Main as the service controller sees it: each call runs one handler and returns what it logged.
		/// </summary>
		private sealed class ControlledMain : Main
		{
			public string Pause()
			{
				return Logged(OnPause);
			}

			public string Continue()
			{
				return Logged(OnContinue);
			}

			public string SessionChange(SessionChangeReason reason, int sessionId)
			{
				SessionChangeDescription change = (SessionChangeDescription)Activator.CreateInstance(typeof(SessionChangeDescription),
					BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { reason, sessionId }, null);
				return Logged(() => OnSessionChange(change));
			}

			public string Shutdown()
			{
				return Logged(OnShutdown);
			}

			private static string Logged(Action handler)
			{
				using (LogCapture log = new LogCapture("MWExpertSystem", "LANRITOR", "Midalin"))
				{
					handler();
					return log.Text;
				}
			}
		}
	}
}
