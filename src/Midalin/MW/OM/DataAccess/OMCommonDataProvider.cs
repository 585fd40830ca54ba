#region Using Directives

using System;
using System.Data.SqlClient;
using LANRITOR.DataAccess.Sql;

#endregion

namespace Midalin.MW.OM.DataAccess
{
	/// <summary>
	/// Reads and writes the name/value pairs of the MWConfig table.
	/// </summary>
	public static class OMCommonDataProvider
	{
		/// <summary>
		/// The value stored under name, or null when there is none.
		/// </summary>
		public static string GetValueFromMWConfig(string name)
		{
			object value = SqlHelperGeneric.ExecuteScalar(new ParameterizedQuery(
				"SELECT Value FROM MWConfig WHERE Name = @name",
				new SqlParameter[] { new SqlParameter("@name", name) }));
			return value == null || value == DBNull.Value ? null : Convert.ToString(value);
		}

		/// <summary>
		/// Updates the value stored under name, or inserts it when there is none.
		/// </summary>
		public static void SetValueInMWConfig(string name, string value)
		{
			int updated = SqlHelperGeneric.ExecuteNonQuery(new ParameterizedQuery(
				"UPDATE MWConfig SET Value = @value WHERE Name = @name",
				new SqlParameter[] { new SqlParameter("@name", name), new SqlParameter("@value", value) }));
			if (updated == 0)
			{
				SqlHelperGeneric.ExecuteNonQuery(new ParameterizedQuery(
					"INSERT INTO MWConfig (Name, Value) VALUES (@name, @value)",
					new SqlParameter[] { new SqlParameter("@name", name), new SqlParameter("@value", value) }));
			}
		}
	}
}
