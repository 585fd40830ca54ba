/*
 * Passes trace output to log4net at Info level, through this class's own logger or through one
 * that a subclass hands to the protected constructor.
 */
#region Using Directives

using System.Diagnostics;
using System.Reflection;
using log4net;

#endregion

namespace LANRITOR.Common
{
	/// <summary>
	/// Sends what is written to it on to log4net.
	/// </summary>
	public class Log4NetTraceListener : TraceListener
	{
		#region Fields

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly ILog target;

		#endregion

		public Log4NetTraceListener() : this(logger)
		{
		}

		protected Log4NetTraceListener(ILog target)
		{
			this.target = target;
		}

		/// <summary>
		/// Write adds no line break, yet each call still becomes a separate log entry.
		/// </summary>
		public override void Write(string message)
		{
			target.Info(message);
		}

		public override void WriteLine(string message)
		{
			target.Info(message);
		}
	}
}
