/*
 * Checks that CheckDbNow logs that the database is reachable when pointed at a freshly created
 * database that holds only the schema.
 */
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
				folder.UseDatabase();

				WatchMwData.CheckDbNow();

				Assert.Contains("Database is reachable", log.Text);
			}
		}
	}
}
