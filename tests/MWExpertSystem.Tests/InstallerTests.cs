/*
 * Runs the installer end to end under Mono. Each test writes install-key values into the folder's
 * own registry, runs installutil on a copy of the build output and then loads the config file that
 * the run leaves behind, checking its connection strings, providers and settings. Uninstall and
 * rollback are run one step at a time through the csharp tool, which calls the installer class
 * directly. Every test gets a fresh temp folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace MWExpertSystem.Tests
{
	/// <summary>
	/// The installer, run by Mono's installutil on a copy of the build output.
	/// </summary>
	public class InstallerTests : IDisposable
	{
		/// <summary>
		/// Passing true copies the build output, so installutil and the config it rewrites sit in
		/// this test's temp folder rather than the shared build folder.
		/// </summary>
		private readonly ServiceFolder folder = new ServiceFolder(true);

		private string RootPath
		{
			get { return folder.Combine("root"); }
		}

		private XmlDocument Install(params string[] installKey)
		{
			// The values have to be written before installutil starts, because Start points
			// MONO_REGISTRY_PATH at this folder's reg directory; the config is loaded only after
			// the process has exited with 0.
			folder.InstallKey(installKey);
			Run("mono", "/usr/lib/mono/4.5/installutil.exe MWExpertSystem.exe");
			XmlDocument config = new XmlDocument();
			config.Load(folder.Combine("MWExpertSystem.exe.config"));
			return config;
		}

		/// <summary>
		/// The README's line that runs an installer step under Mono.
		/// </summary>
		private void RunStep(string step)
		{
			// The step name is spliced into the -e expression, so it must name an installer method
			// taking a Hashtable, such as Uninstall or Rollback; an empty Hashtable is passed as
			// its state.
			Run("csharp", "-r:MWExpertSystem.exe -e \"new Midalin.MW.OM.MWExpertSystem.Business.OMExpertSystem.ProjectInstaller()."
				+ step + "(new System.Collections.Hashtable());\"");
		}

		private void Run(string file, string arguments)
		{
			StringBuilder output = new StringBuilder();
			using (var process = folder.Start(file, arguments, output))
			{
				// Gives the process 60 seconds; if it is still running, the failure message is
				// whatever stdout and stderr it has written so far.
				Assert.True(process.WaitForExit(60000), ServiceFolder.Read(output));
				Assert.Equal(0, process.ExitCode);
			}
		}

		private static string Attribute(XmlDocument config, string xpath)
		{
			// SelectSingleNode returns null when the xpath matches nothing, so a missing attribute
			// surfaces as a NullReferenceException rather than an assertion message.
			return config.SelectSingleNode(xpath).Value;
		}

		[Fact]
		public void FreshInstallPointsTheServiceAtTheLocalSqlInstance()
		{
			XmlDocument config = Install("LanritorInstallType", "FRESH", "Path", RootPath,
				"ConnectionString", @"Data Source=HOST\SQLEXPRESS;Integrated Security=True");

			// The host HOST from the registry becomes ".", while the instance name and Integrated
			// Security are kept and the catalog, pool and timeout settings are appended.
			Assert.Equal(@"Data Source=.\SQLEXPRESS;Integrated Security=True;initial catalog=MWData;Max Pool Size=100;Min Pool Size=20;Connect Timeout=15;",
				Attribute(config, "//connectionStrings/add[@name='MWData']/@connectionString"));
			Assert.Equal("System.Data.SqlClient", Attribute(config, "//connectionStrings/add[@name='MWData']/@providerName"));
			Assert.Equal("System.Data.SqlServerCe.3.5.1.50", Attribute(config, "//connectionStrings/add[@name='MWDataSql']/@providerName"));
			Assert.Equal(RootPath, Attribute(config, "//MW/General/add[@key='RootPath']/@value"));
			Assert.True(Directory.Exists(Path.Combine(RootPath, "Logs")));
		}

		[Fact]
		public void OmlInstallExtractsAMissingConfigAndSwapsTheProviders()
		{
			// With no config file left, the later Load can only succeed if the install itself
			// writes one.
			File.Delete(folder.Combine("MWExpertSystem.exe.config"));

			XmlDocument config = Install("LanritorInstallType", "FRESH", "Path", RootPath, "IsOML", "true",
				"ConnectionString", @"Data Source=HOST\SQLEXPRESS;Integrated Security=True");

			// In OML mode MWData points at a file under RootPath/bin, and the providers of MWData
			// and MWDataSql are the reverse of those in the fresh install above.
			Assert.Equal("Data Source=" + Path.Combine(RootPath, "bin", "MWData.sdf"),
				Attribute(config, "//connectionStrings/add[@name='MWData']/@connectionString"));
			Assert.Equal("System.Data.SqlServerCe.3.5.1.50", Attribute(config, "//connectionStrings/add[@name='MWData']/@providerName"));
			Assert.Equal("System.Data.SqlClient", Attribute(config, "//connectionStrings/add[@name='MWDataSql']/@providerName"));
			Assert.Equal("http", Attribute(config, "//MW/Antivirus/add[@key='AvPolicyServiceSchema']/@value"));
		}

		[Fact]
		public void UninstallDeletesTheConfigButNotOnAnUpgradeAndRollbackDeletesIt()
		{
			Install("LanritorInstallType", "FRESH", "Path", RootPath);
			RunStep("Uninstall");
			Assert.False(File.Exists(folder.Combine("MWExpertSystem.exe.config")));

			// After an UPGRADE install, Uninstall keeps the config, and only the following
			// Rollback deletes it.
			Install("LanritorInstallType", "UPGRADE", "Path", RootPath);
			RunStep("Uninstall");
			Assert.True(File.Exists(folder.Combine("MWExpertSystem.exe.config")));
			RunStep("Rollback");
			Assert.False(File.Exists(folder.Combine("MWExpertSystem.exe.config")));
		}

		public void Dispose()
		{
			folder.Dispose();
		}
	}
}
