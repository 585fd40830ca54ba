/*
 * Tests the hosts-file loopback entry and the script timeout it relies on. HOSTS_FILE points the
 * code under test at a file in a temp folder, and Dispose clears that variable, because it is
 * process-wide and would otherwise carry over into later tests.
 */
using System;
using System.IO;
using Midalin.MW.OM.MWExpertSystem.Business.Automation;
using Midalin.MW.SCInterface.RmmAgent.Automation;
using Xunit;

namespace MWExpertSystem.Tests
{
	/// <summary>
	/// The Mac loopback entry, through AddLoopBack as Init calls it, and the script run it rests on.
	/// </summary>
	public class LoopbackTests : IDisposable
	{
		private readonly ServiceFolder folder = new ServiceFolder(false);

		[Fact]
		public void AddsTheEntryOnce()
		{
			string hosts = folder.Combine("hosts");
			File.WriteAllText(hosts, "127.0.0.1\tlocalhost\n");
			Environment.SetEnvironmentVariable("HOSTS_FILE", hosts);

			AddLoopBackEntryForMacDM.AddLoopBack();
			// The second call must see the line written by the first and add nothing, which is why
			// Single is asserted.
			AddLoopBackEntryForMacDM.AddLoopBack();

			Assert.Single(File.ReadAllLines(hosts), line => line == "127.0.0.1\t" + Environment.MachineName);
		}

		[Fact]
		public void LogsWhyAnUnwritableHostsFileFailed()
		{
			using (LogCapture log = new LogCapture())
			{
				// The directory does not exist, so the write fails and its error code and target
				// IP are expected in the log.
				Environment.SetEnvironmentVariable("HOSTS_FILE", folder.Combine("missing/hosts"));

				AddLoopBackEntryForMacDM.AddLoopBack();

				Assert.Contains("AddLoopBackEntryForMacDM ErrorCode: 1", log.Text);
				Assert.Contains("AddLoopBackEntryForMacDM TargetIP: 127.0.0.1", log.Text);
			}
		}

		[Fact]
		public void KillsAScriptThatRunsPastItsTimeout()
		{
			string script = folder.Combine("slow.sh");
			File.WriteAllText(script, "sleep 30\n");
			// A 500 ms timeout against a 30-second sleep; the 10-second bound on elapsed time
			// shows that the run was cut off rather than waited out.
			UXLocalCommandExecutor executor = new UXLocalCommandExecutor { FileToExecute = script, TimeOutInMilliseconds = 500 };
			DateTime start = DateTime.UtcNow;

			executor.Run();
			executor.Cleanup();

			Assert.Equal(AutomationTaskState.Failed, executor.ExecutionState);
			Assert.True(DateTime.UtcNow - start < TimeSpan.FromSeconds(10));
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("HOSTS_FILE", null);
			folder.Dispose();
		}
	}
}
