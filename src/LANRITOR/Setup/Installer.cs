#region Using Directives

using System;
using System.Diagnostics;

#endregion

namespace LANRITOR.Setup
{
	/// <summary>
	/// The setup's log: one line a message on the console, which installutil shows and logs.
	/// </summary>
	public class Installer
	{
		public void WriteLogEntry(string message, EventLogEntryType type)
		{
			Console.WriteLine("{0}: {1}", type, message);
		}
	}
}
