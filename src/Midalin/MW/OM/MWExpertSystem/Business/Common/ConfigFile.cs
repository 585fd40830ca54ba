#region Using Directives

using System.IO;
using System.Reflection;

#endregion

namespace Midalin.MW.OM.MWExpertSystem.Business.Common
{
	/// <summary>
	/// The exe's configuration file, MWExpertSystem.exe.config, which the exe also carries embedded.
	/// </summary>
	public class ConfigFile
	{
		#region Properties

		private static string FilePath
		{
			get { return Assembly.GetExecutingAssembly().Location + ".config"; }
		}

		public bool Exists
		{
			get { return File.Exists(FilePath); }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Writes the embedded App.config beside the exe.
		/// </summary>
		public bool Extract()
		{
			using (Stream embedded = Assembly.GetExecutingAssembly().GetManifestResourceStream("App.config"))
			{
				if (embedded == null)
				{
					return false;
				}
				using (FileStream file = File.Create(FilePath))
				{
					embedded.CopyTo(file);
				}
			}
			return true;
		}

		public void Delete()
		{
			File.Delete(FilePath);
		}

		#endregion
	}
}
