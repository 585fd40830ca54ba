#region Using Directives

using System.Reflection;
using LANRITOR.Common;
using log4net;

#endregion

namespace Midalin.MW.OM.Business.Common
{
	/// <summary>
	/// Listens for the OMLogger's log entries and logs them under its own logger name.
	/// </summary>
	public class MwLogEntryTraceListener : Log4NetTraceListener
	{
		#region Fields

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		public MwLogEntryTraceListener() : base(logger)
		{
		}
	}
}
