#region Using Directives

using System.Collections.Specialized;
using System.Configuration;

#endregion

namespace LANRITOR.Common.Configuration
{
	/// <summary>
	/// Reads the name/value sections of the application configuration file, such as "MW/Checkup".
	/// </summary>
	public class Configurator
	{
		/// <summary>
		/// Returns the value of key in the section, or null when the section or the key is missing.
		/// </summary>
		public string GetKey(string section, string key)
		{
			NameValueCollection values = ConfigurationManager.GetSection(section) as NameValueCollection;
			return values == null ? null : values[key];
		}
	}
}
