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
		private readonly ServiceFolder folder = new ServiceFolder(true);

		private string RootPath
		{
			get { return folder.Combine("root"); }
		}

		private XmlDocument Install(params string[] installKey)
		{
			folder.InstallKey(installKey);
			StringBuilder output = new StringBuilder();
			using (var installutil = folder.StartMono("/usr/lib/mono/4.5/installutil.exe MWExpertSystem.exe", output))
			{
				Assert.True(installutil.WaitForExit(60000), output.ToString());
				Assert.Equal(0, installutil.ExitCode);
			}
			XmlDocument config = new XmlDocument();
			config.Load(folder.Combine("MWExpertSystem.exe.config"));
			return config;
		}

		private static string Attribute(XmlDocument config, string xpath)
		{
			return config.SelectSingleNode(xpath).Value;
		}

		[Fact]
		public void FreshInstallPointsTheServiceAtTheLocalSqlInstance()
		{
			XmlDocument config = Install("LanritorInstallType", "FRESH", "Path", RootPath,
				"ConnectionString", @"Data Source=HOST\SQLEXPRESS;Integrated Security=True");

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
			File.Delete(folder.Combine("MWExpertSystem.exe.config"));

			XmlDocument config = Install("LanritorInstallType", "FRESH", "Path", RootPath, "IsOML", "true",
				"ConnectionString", @"Data Source=HOST\SQLEXPRESS;Integrated Security=True");

			Assert.Equal("Data Source=" + Path.Combine(RootPath, "bin", "MWData.sdf"),
				Attribute(config, "//connectionStrings/add[@name='MWData']/@connectionString"));
			Assert.Equal("System.Data.SqlServerCe.3.5.1.50", Attribute(config, "//connectionStrings/add[@name='MWData']/@providerName"));
			Assert.Equal("System.Data.SqlClient", Attribute(config, "//connectionStrings/add[@name='MWDataSql']/@providerName"));
			Assert.Equal("http", Attribute(config, "//MW/Antivirus/add[@key='AvPolicyServiceSchema']/@value"));
		}

		public void Dispose()
		{
			folder.Dispose();
		}
	}
}
