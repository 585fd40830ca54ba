namespace Midalin.MW.OM.DataAccess
{
	/// <summary>
	/// Counts the failed database commands while the provider is VistaDB; WatchMwData stops the
	/// service when too many come in one interval.
	/// </summary>
	public static class SqlHelperException
	{
		public static long VistaDBExceptionCount;
	}
}
