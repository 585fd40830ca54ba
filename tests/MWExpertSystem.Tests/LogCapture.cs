using System;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;

namespace MWExpertSystem.Tests
{
	/// <summary>
	/// Captures what the loggers of the MWExpertSystem namespace write while it is open. It hangs
	/// on that namespace's logger, which the configuration does not name, so that a reload of the
	/// configuration (it is watched) does not remove it.
	/// </summary>
	internal sealed class LogCapture : IDisposable
	{
		private readonly MemoryAppender appender = new MemoryAppender();
		private readonly Logger logger;

		public LogCapture()
		{
			logger = (Logger)LogManager.GetLogger(typeof(Main).Assembly, "MWExpertSystem").Logger;
			logger.AddAppender(appender);
		}

		public string Text
		{
			get { return string.Join("\n", appender.GetEvents().Select(e => e.RenderedMessage)); }
		}

		public void Dispose()
		{
			logger.RemoveAppender(appender);
		}
	}
}
