/*
 * Runs parameterized queries on the database of ConnectionStringProvider.CurrentProvider, which
 * must be set first, through the DbProviderFactories factory that its provider name selects. Both
 * execute methods share one helper that opens a connection, copies each SqlParameter into a
 * provider-neutral DbParameter, runs the command and disposes both. When VistaDB is the provider,
 * a failure also raises SqlHelperException.VistaDBExceptionCount before it is rethrown.
 */
#region Using Directives

using System;
using System.Data.Common;
using System.Data.SqlClient;
using Midalin.MW.OM.DataAccess;

#endregion

namespace LANRITOR.DataAccess.Sql
{
	/// <summary>
	/// Runs queries against the database of ConnectionStringProvider.CurrentProvider, through the
	/// ADO.NET provider that its provider name registers.
	/// </summary>
	public static class SqlHelperGeneric
	{
		#region Properties

		/// <summary>
		/// True when the current provider is VistaDB's.
		/// </summary>
		public static bool IsVistaDB
		{
			get
			{
				ConnectionStringProvider provider = ConnectionStringProvider.CurrentProvider;
				// Contains is case-sensitive, so only provider names that hold "VistaDB" in that
				// exact case count.
				return provider != null && provider.ProviderName != null && provider.ProviderName.Contains("VistaDB");
			}
		}

		#endregion

		#region Public Methods

		public static int ExecuteNonQuery(ParameterizedQuery query)
		{
			return Execute(query, command => command.ExecuteNonQuery());
		}

		public static object ExecuteScalar(ParameterizedQuery query)
		{
			return Execute(query, command => command.ExecuteScalar());
		}

		/// <summary>
		/// Opens a connection to the current database; the caller disposes it.
		/// </summary>
		internal static DbConnection OpenConnection()
		{
			ConnectionStringProvider provider = ConnectionStringProvider.CurrentProvider;
			DbConnection connection = DbProviderFactories.GetFactory(provider.ProviderName).CreateConnection();
			try
			{
				connection.ConnectionString = provider.ConnectionString;
				connection.Open();
				return connection;
			}
			catch
			{
				// The caller never receives the connection when setting its string or opening it
				// fails, so it is disposed here.
				connection.Dispose();
				throw;
			}
		}

		#endregion

		#region Private Methods

		private static T Execute<T>(ParameterizedQuery query, Func<DbCommand, T> run)
		{
			try
			{
				using (DbConnection connection = OpenConnection())
				using (DbCommand command = connection.CreateCommand())
				{
					command.CommandText = query.CommandText;
					// Only the name and value are copied, so the SqlParameter's type, size and
					// direction are not carried over.
					foreach (SqlParameter sqlParameter in query.Parameters)
					{
						DbParameter parameter = command.CreateParameter();
						parameter.ParameterName = sqlParameter.ParameterName;
						// A null value is sent as DBNull.Value, which ADO.NET reads as SQL NULL.
						parameter.Value = sqlParameter.Value ?? DBNull.Value;
						command.Parameters.Add(parameter);
					}
					return run(command);
				}
			}
			catch
			{
				if (IsVistaDB)
				{
					SqlHelperException.VistaDBExceptionCount++;
				}
				throw;
			}
		}

		#endregion
	}
}
