namespace LANRITOR.DataAccess.Sql
{
	/// <summary>
	/// A connection string provider holding a fixed connection string and provider name.
	/// </summary>
	public class DefaultConnectionStringProvider : ConnectionStringProvider
	{
		#region Fields

		private readonly string connectionString;
		private readonly string providerName;

		#endregion

		public DefaultConnectionStringProvider(string connectionString, string providerName)
		{
			this.connectionString = connectionString;
			this.providerName = providerName;
		}

		#region Properties

		public override string ConnectionString
		{
			get { return connectionString; }
		}

		public override string ProviderName
		{
			get { return providerName; }
		}

		#endregion
	}
}
