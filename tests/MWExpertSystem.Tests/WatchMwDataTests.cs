using LANRITOR.DataAccess.Sql;
using Xunit;

namespace MWExpertSystem.Tests
{
	public class WatchMwDataTests
	{
		[Fact]
		public void CheckDbNowFindsAReachableDatabase()
		{
			using (ServiceFolder folder = new ServiceFolder(false))
			using (LogCapture log = new LogCapture())
			{
				folder.CreateDatabase("");
				ConnectionStringProvider.CurrentProvider = new DefaultConnectionStringProvider(
					"Data Source=" + folder.Database + ";FailIfMissing=True;BinaryGUID=False", "Mono.Data.Sqlite");

				WatchMwData.CheckDbNow();

				Assert.Contains("Database is reachable", log.Text);
			}
		}
	}
}
