/*
 * Runs the service as its own Mono process in a prepared folder, then checks its startup work and
 * its shutdown on SIGTERM. The second test checks KillProcessTree against a real shell tree, with
 * ServiceFolder.Stubs placed first on PATH so that the taskkill found there is the one that runs.
 * Both tests change process-wide state (files, PATH) and undo it in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MWExpertSystem.Tests
{
	public class ServiceTests
	{
		[Fact]
		public void StartResyncsDevicesStartsSubsystemsAndStopsOnSigterm()
		{
			using (ServiceFolder folder = new ServiceFolder(true))
			{
				Guid agent = Guid.NewGuid(), device1 = Guid.NewGuid(), device2 = Guid.NewGuid();
				// Devices 1 and 2 start with NULL guids and ResyncDeviceGuids set to true; startup
				// is expected to fill in the guids from ServiceCenter.xml by DeviceID and store
				// the flag as "False".
				folder.CreateDatabase(string.Format(
					"INSERT INTO MWConfig VALUES ('InstallationID', '{0}'), ('ResyncDeviceGuids', 'true');" +
					"INSERT INTO Device VALUES (1, NULL), (2, NULL);", agent));
				File.WriteAllText(folder.Combine("ServiceCenter.xml"), string.Format(
					"<ServiceCenter><Agent><AgentGuid>{0}</AgentGuid></Agent>" +
					"<Device><AgentGuid>{0}</AgentGuid><DeviceID>1</DeviceID><DeviceGuid>{1}</DeviceGuid></Device>" +
					"<Device><AgentGuid>{0}</AgentGuid><DeviceID>2</DeviceID><DeviceGuid>{2}</DeviceGuid></Device>" +
					"</ServiceCenter>", agent, device1, device2));
				// OML mode is turned on through the registry, and the assertions below expect
				// WindowsServiceMonitoringComponent to be absent in this mode.
				folder.InstallKey("IsOML", "true");
				File.WriteAllText(folder.Combine("hosts"), "127.0.0.1\tlocalhost\n");

				StringBuilder output = new StringBuilder();
				using (Process service = folder.Start("mono", "MWExpertSystem.exe", output))
				{
					try
					{
						// Polls every 100 ms, at most 600 times (60 s), for the loopback success
						// line; the checks that follow read the output captured up to that moment.
						for (int i = 0; i < 600 && !ServiceFolder.Read(output).Contains("AddLoopBack() Succeeded"); i++)
						{
							Thread.Sleep(100);
						}
						string started = ServiceFolder.Read(output);
						Assert.Contains("AddLoopBack() Succeeded", started);
						foreach (string component in new[] { "Asset.AssetMonitoringComponent", "Bandwidth.BandwidthMonitoringComponent",
							"SnmpCounter.SnmpCounterMonitoringComponent", "Snmp.SnmpTrapMonitoringComponent", "Syslog.SyslogMonitoringComponent" })
						{
							Assert.Contains("Monitoring component started: Midalin.MW.OM.MWExpertSystem.Business.Monitoring." + component, started);
						}
						Assert.DoesNotContain("WindowsServiceMonitoringComponent", started);
						Assert.Equal(device1 + "\n" + device2 + "\n", folder.Sqlite("SELECT DeviceGuid FROM Device ORDER BY DeviceID;"));
						Assert.Equal("False\n", folder.Sqlite("SELECT Value FROM MWConfig WHERE Name = 'ResyncDeviceGuids';"));
						Assert.Contains("127.0.0.1\t" + Environment.MachineName + "\n", File.ReadAllText(folder.Combine("hosts")));

						// kill -TERM sends SIGTERM; the service must exit within 20 s, or the
						// finally block kills it so it cannot outlive the test.
						ServiceFolder.Run("kill", "-TERM " + service.Id, "");
						Assert.True(service.WaitForExit(20000));
					}
					finally
					{
						if (!service.HasExited)
						{
							service.Kill();
						}
					}
				}
				// The trace log is read only after the process has exited and the folder has not
				// yet been deleted.
				Assert.Contains("Monitoring stopped", File.ReadAllText(folder.Combine("Logs/TraceExpertSystem.log")));
			}
		}

		[Fact]
		public async Task KillProcessTreeEndsTheTreeThroughTaskkill()
		{
			string path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", ServiceFolder.Stubs + ":" + path);
			// The shell starts two background sleeps, printing each child's PID, then waits for
			// them, so the tree is the shell plus two children whose PIDs are read from stdout.
			ProcessStartInfo start = new ProcessStartInfo("sh", "-c \"sleep 60 & echo $!; sleep 60 & echo $!; wait\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (LogCapture log = new LogCapture())
			using (Process tree = Process.Start(start))
			{
				try
				{
					new Main();
					string[] pids = { tree.StandardOutput.ReadLine(), tree.StandardOutput.ReadLine(), tree.Id.ToString() };

					Main.KillProcessTree(tree.Id);

					// The sleeping children hold the shell's stdout open until they end too.
					Task<string> rest = tree.StandardOutput.ReadToEndAsync();
					Assert.Same(rest, await Task.WhenAny(rest, Task.Delay(10000)));
					Assert.Contains("taskkill PID " + tree.Id + " returned with the following: StandartOut: ", log.Text);
					foreach (string pid in pids)
					{
						Assert.Contains("SUCCESS: ended process " + pid + "\n", log.Text);
					}

					// Once the tree has exited, a second call has no process to end and must log
					// the error that taskkill writes to stderr.
					tree.WaitForExit();
					Main.KillProcessTree(tree.Id);
					Assert.Contains("StandardError ERROR: no process with PID " + tree.Id, log.Text);
				}
				finally
				{
					// PATH is process-wide, so it is restored even when an assertion fails.
					Environment.SetEnvironmentVariable("PATH", path);
					if (!tree.HasExited)
					{
						tree.Kill();
					}
				}
			}
		}
	}
}
