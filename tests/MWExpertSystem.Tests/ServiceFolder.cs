using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using LANRITOR.DataAccess.Sql;
using LANRITOR.Setup;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MWExpertSystem.Tests
{
	/// <summary>
	/// A temp folder holding a copy of the build output, with its own database, registry and hosts
	/// file, where the service and installutil run as they do after the README's steps.
	/// </summary>
	internal sealed class ServiceFolder : IDisposable
	{
		public static readonly string BuildOutput = Metadata("BuildOutput");

		public static readonly string Stubs = Metadata("Stubs");

		private static string Metadata(string key)
		{
			return typeof(ServiceFolder).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
		}

		public readonly string Dir = Path.Combine(Path.GetTempPath(), "mwes-" + Guid.NewGuid().ToString("N"));

		public ServiceFolder(bool copyBuild)
		{
			Directory.CreateDirectory(Dir);
			if (copyBuild)
			{
				// The build folder's own database, left by a run from the README, is not copied.
				foreach (string file in Directory.GetFiles(BuildOutput).Where(f => Path.GetFileName(f) != "MWData.db"))
				{
					File.Copy(file, Combine(Path.GetFileName(file)));
				}
			}
		}

		public string Combine(string name)
		{
			return Path.Combine(Dir, name);
		}

		public string Database
		{
			get { return Combine("MWData.db"); }
		}

		/// <summary>
		/// Creates MWData.db from MWData.sql, then runs the sql.
		/// </summary>
		public void CreateDatabase(string sql)
		{
			Sqlite(File.ReadAllText(Path.Combine(BuildOutput, "MWData.sql")) + sql);
		}

		/// <summary>
		/// Points the in-process data access at this folder's database.
		/// </summary>
		public void UseDatabase()
		{
			ConnectionStringProvider.CurrentProvider = new DefaultConnectionStringProvider(
				"Data Source=" + Database + ";FailIfMissing=True;BinaryGUID=False", "Mono.Data.Sqlite");
		}

		public string Sqlite(string sql)
		{
			return Run("sqlite3", "-batch \"" + Database + "\"", sql);
		}

		/// <summary>
		/// String values under the install key, in the registry that MONO_REGISTRY_PATH names.
		/// </summary>
		public void InstallKey(params string[] namesAndValues)
		{
			// Mono keeps a key in a folder of the key's path, in lower case.
			string key = Combine("reg/LocalMachine/" + LanritorOMInstallRegistryReader.InstallKey.ToLowerInvariant().Replace('\\', '/'));
			Directory.CreateDirectory(key);
			StringBuilder values = new StringBuilder("<values>\n");
			for (int i = 0; i < namesAndValues.Length; i += 2)
			{
				values.AppendFormat("<value name=\"{0}\" type=\"string\">{1}</value>\n", namesAndValues[i], namesAndValues[i + 1]);
			}
			File.WriteAllText(Path.Combine(key, "values.xml"), values.Append("</values>\n").ToString());
		}

		/// <summary>
		/// Starts the file in this folder, with this folder's registry and hosts file.
		/// </summary>
		public Process Start(string file, string arguments, StringBuilder output)
		{
			ProcessStartInfo start = new ProcessStartInfo(file, arguments);
			start.WorkingDirectory = Dir;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Combine("reg");
			start.EnvironmentVariables["HOSTS_FILE"] = Combine("hosts");
			Process process = Process.Start(start);
			DataReceivedEventHandler append = (sender, e) => { lock (output) output.AppendLine(e.Data); };
			process.OutputDataReceived += append;
			process.ErrorDataReceived += append;
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			return process;
		}

		/// <summary>
		/// What Start's output holds so far.
		/// </summary>
		public static string Read(StringBuilder output)
		{
			lock (output)
			{
				return output.ToString();
			}
		}

		public static string Run(string file, string arguments, string input)
		{
			ProcessStartInfo start = new ProcessStartInfo(file, arguments);
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			using (Process process = Process.Start(start))
			{
				process.StandardInput.Write(input);
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					throw new InvalidOperationException(file + " " + arguments + " exited with " + process.ExitCode);
				}
				return output;
			}
		}

		public void Dispose()
		{
			try
			{
				Directory.Delete(Dir, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
