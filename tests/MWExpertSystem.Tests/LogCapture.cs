using System;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;

namespace MWExpertSystem.Tests
{
	/// <summary>
	/// Captures what the loggers of the MWExpertSystem namespace (or of the namespaces given) write
	/// while it is open. It hangs on those namespaces' loggers, which the configuration does not
	/// name, so that a reload of the configuration (it is watched) does not remove it.
	/// </summary>
	internal sealed class LogCapture : IDisposable
	{
		private readonly MemoryAppender appender = new MemoryAppender();
		private readonly Logger[] loggers;

		public LogCapture(params string[] namespaces)
		{
			loggers = (namespaces.Length == 0 ? new[] { "MWExpertSystem" } : namespaces)
				.Select(name => (Logger)LogManager.GetLogger(typeof(Main).Assembly, name).Logger).ToArray();
			foreach (Logger logger in loggers)
			{
				logger.AddAppender(appender);
			}
		}

		public string Text
		{
			get { return string.Join("\n", appender.GetEvents().Select(e => e.RenderedMessage)); }
		}

		public void Dispose()
		{
			foreach (Logger logger in loggers)
			{
				logger.RemoveAppender(appender);
			}
		}
	}
}
