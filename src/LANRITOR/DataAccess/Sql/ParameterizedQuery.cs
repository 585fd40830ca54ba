#region Using Directives

using System.Data.SqlClient;

#endregion

namespace LANRITOR.DataAccess.Sql
{
	/// <summary>
	/// A command text with the parameters whose values it takes.
	/// </summary>
	public class ParameterizedQuery
	{
		public ParameterizedQuery(string commandText, SqlParameter[] parameters)
		{
			CommandText = commandText;
			Parameters = parameters ?? new SqlParameter[0];
		}

		#region Properties

		public string CommandText { get; private set; }

		public SqlParameter[] Parameters { get; private set; }

		#endregion
	}
}
