#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace Midalin.MW.OM.Business.Common
{
	/// <summary>
	/// Hands each log entry to every listener in Listeners.
	/// </summary>
	public class OMLogger
	{
		#region Fields

		private static readonly OMLogger instance = new OMLogger();

		private readonly List<TraceListener> listeners = new List<TraceListener>();

		#endregion

		#region Properties

		public static OMLogger Instance
		{
			get { return instance; }
		}

		public List<TraceListener> Listeners
		{
			get { return listeners; }
		}

		#endregion

		/// <summary>
		/// Writes one line with the error code and the exception to each listener.
		/// </summary>
		public static void Write(int errorCode, Exception e)
		{
			string line = string.Format("{0:u} Error {1}: {2}", DateTime.UtcNow, errorCode, e);
			lock (instance.listeners)
			{
				foreach (TraceListener listener in instance.listeners)
				{
					listener.WriteLine(line);
				}
			}
		}
	}
}
