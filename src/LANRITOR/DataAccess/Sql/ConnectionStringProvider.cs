namespace LANRITOR.DataAccess.Sql
{
	/// <summary>
	/// Supplies the connection string and the ADO.NET provider name that SqlHelperGeneric connects with.
	/// </summary>
	public abstract class ConnectionStringProvider
	{
		#region Properties

		public static ConnectionStringProvider CurrentProvider { get; set; }

		public abstract string ConnectionString { get; }

		public abstract string ProviderName { get; }

		#endregion
	}
}
