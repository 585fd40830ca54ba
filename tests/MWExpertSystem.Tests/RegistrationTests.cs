/*
 * Tests registration in-process against a database built fresh for each test from MWData.sql.
 * ServiceCenter.xml beside the test binaries is deleted in the constructor, so every test starts
 * unregistered. UseDatabase sets a static connection provider, which the assembly-wide setting
 * that turns off parallel tests keeps from being shared across tests running at once.
 */
using System;
using System.IO;
using Midalin.MW.OM.DataAccess;
using Xunit;

namespace MWExpertSystem.Tests
{
	/// <summary>
	/// Registration with the Service Center stand-in, in-process as MWInstallManager runs it, and the
	/// MWConfig rules it rests on.
	/// </summary>
	public class RegistrationTests : IDisposable
	{
		private readonly ServiceFolder folder = new ServiceFolder(false);
		private readonly string serviceCenterFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceCenter.xml");

		public RegistrationTests()
		{
			// An empty string creates the schema alone, with no rows added.
			folder.CreateDatabase("");
			folder.UseDatabase();
			File.Delete(serviceCenterFile);
		}

		[Fact]
		public void RegistersTheAgentOfACustomer()
		{
			Main main = new Main();

			Assert.True(main.RegisterWithServiceCenter(Guid.NewGuid(), "var.example", new Version(6, 1, 2, 3)));

			Assert.True(main.IsRegistered());
			Assert.Equal("6.1.2.3", OMCommonDataProvider.GetValueFromMWConfig("VersionNumber"));
			Guid agent = DataBaseUtil.GetSiteGUID();
			Assert.NotEqual(Guid.Empty, agent);
			Assert.Contains("<AgentGuid>" + agent + "</AgentGuid>", File.ReadAllText(serviceCenterFile));
		}

		[Fact]
		public void RefusesAnEmptyCustomer()
		{
			Main main = new Main();

			// An empty customer Guid is refused, and Registered is then read back as "false".
			Assert.False(main.RegisterWithServiceCenter(Guid.Empty, "var.example", new Version(6, 1, 2, 3)));

			Assert.Equal("false", OMCommonDataProvider.GetValueFromMWConfig("Registered"));
			Assert.False(main.IsRegistered());
		}

		[Fact]
		public void MWConfigValuesAreUpdatedInPlaceAndMissingOnesReadAsNull()
		{
			Assert.Equal(Guid.Empty, DataBaseUtil.GetSiteGUID());
			Assert.Null(OMCommonDataProvider.GetValueFromMWConfig("NeverSet"));

			OMCommonDataProvider.SetValueInMWConfig("Registered", "false");
			OMCommonDataProvider.SetValueInMWConfig("Registered", "true");

			Assert.Equal("true", OMCommonDataProvider.GetValueFromMWConfig("Registered"));
			// Counting the rows shows that the second set updated the existing row instead of
			// adding a second one; sqlite3 prints the count followed by a newline.
			Assert.Equal("1\n", folder.Sqlite("SELECT COUNT(*) FROM MWConfig WHERE Name = 'Registered';"));
		}

		public void Dispose()
		{
			folder.Dispose();
		}
	}
}
