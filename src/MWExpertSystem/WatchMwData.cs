/*
 * Keeps the service process running only while its database answers, and ends the process on a
 * time-of-day restart rule or when database exceptions grow too fast. The static constructor reads
 * the MW/Checkup settings. It creates a disarmed check timer and, when enabled, a second timer
 * that samples an exception counter. StartWatch arms the check timer for 15-minute ticks. Each
 * tick tests the connection up to three times and then, if restarts are enabled, applies the
 * restart rule. Every shutdown path calls Environment.Exit with a nonzero code instead of
 * returning.
 */
#region Using Directives

using System;
using Midalin.MW.OM.DataAccess;
using System.Threading;
using LANRITOR.Common.Configuration;
using System.Reflection;
using log4net;
using System.Diagnostics;

#endregion

namespace MWExpertSystem
{
	/// <summary>
	/// Periodically checks if database is reachable and exit the service if it's not.
	/// </summary>
	public class WatchMwData
	{
		#region Fields

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static Timer timer;
		private static Timer vistaDBExceptionTimer;

		private const int timeIntervalInMinutes = 15;

		// Check for any exceptions at startup
		private static bool checkForStartupExceptions = true;

		// Check for Restart 
		private static bool macDMRestartEnabled = false;
		private static TimeSpan macDMMinRunTime = new TimeSpan(24, 0, 0);
		private static TimeSpan macDMRestartTime = new TimeSpan(23, 0, 0);

		// Check for VistaDB Exceptions
		private static bool vistaDBRestartEnabled = false;
		private static TimeSpan? vistaDBRestartInterval = null;
		private static long oldVistaDBExceptionCount = 0;
		private static long newVistaDBExceptionCount = 0;
		private static int vistaDBExceptionThreshold;

		private static DateTime? bootTime = null;

		#endregion

		static WatchMwData()
		{
            // Created with Infinite due time and period, so nothing runs until StartWatch or the
            // public CheckDbNow re-arms it.
            timer = new Timer(CheckDbNow, null, Timeout.Infinite, Timeout.Infinite);
			checkForStartupExceptions = true;

			Configurator config = new Configurator();
			//MacDM Restart
			string tempString = config.GetKey("MW/Checkup", "MacDMRestartEnabled");
			// An absent key gives false through Convert.ToBoolean(null); any text other than true
			// or false throws here and fails the type's initialisation.
			macDMRestartEnabled = Convert.ToBoolean(tempString);
			if (macDMRestartEnabled)
			{
				tempString = config.GetKey("MW/Checkup", "MacDMMinRunTime");
				if (!string.IsNullOrEmpty(tempString))
				{
					// Parsed with TimeSpan.Parse, so "1.00:00:00" is one day; without the key the
					// 24-hour default stays.
					macDMMinRunTime = TimeSpan.Parse(tempString);
				}

				tempString = config.GetKey("MW/Checkup", "MacDMRestartTime");
				if (!string.IsNullOrEmpty(tempString))
				{
					macDMRestartTime = TimeSpan.Parse(tempString);
				}
				logger.DebugFormat("CheckForRestart initialized macDMMinRunTime({0}) macDMRestartTime({1})", macDMMinRunTime, macDMRestartTime);
			}

			// VistaDB Exception Tracing
			tempString = config.GetKey("MW/Checkup", "VistaDBRestartEnabled");
			vistaDBRestartEnabled = Convert.ToBoolean(tempString);
			if (vistaDBRestartEnabled)
			{
				tempString = config.GetKey("MW/Checkup", "VistaDBRestartInterval");
				if (!string.IsNullOrEmpty(tempString))
				{
					vistaDBRestartInterval = TimeSpan.Parse(tempString);
				}

				tempString = config.GetKey("MW/Checkup", "VistaDBExceptionThreshold");
				if (!string.IsNullOrEmpty(tempString))
				{
					// Stays at 0 when the key is missing, so any increase of the counter between
					// two samples then exceeds it.
					vistaDBExceptionThreshold = int.Parse(tempString);
				}

                // The first sample comes after 5 minutes, then one every VistaDBRestartInterval;
                // this requires that interval to be configured whenever the feature is enabled,
                // since its Value is read here.
                vistaDBExceptionTimer = new Timer(CheckForTooManyVistaDBExceptions, null, 5 * 60 * 1000, Convert.ToInt64(vistaDBRestartInterval.Value.TotalMilliseconds));

				logger.DebugFormat("CheckForTooManyVistaDBExceptions initialized vistaDBRestartInterval({0}) vistaDBExceptionThreshold({1})", vistaDBRestartInterval, vistaDBExceptionThreshold);
			}
			logger.Debug("Database watcher initialized");
		}

		private static void CheckDbNow(object state)
		{
			try
			{
				// Disarming first keeps a slow check (three attempts with two 2-second waits) from
				// overlapping the next tick; the finally block re-arms it for another 15 minutes
				// even after an exception.
				timer.Change(Timeout.Infinite, Timeout.Infinite);

				int attemptsLeft = 3;
				while (attemptsLeft > 0)
				{
					try
					{
						DataBaseUtil.TestDbConnection();
						logger.Debug("Database is reachable");
						break;
					}
					catch (Exception ex)
					{
						// Three attempts in total: failures one and two sleep 2 seconds and retry,
						// and the third ends the process with exit code 55.
						attemptsLeft--;
						if (attemptsLeft == 0)
						{
							logger.Error("Database is unreachable after 3 attempts. Last exception was: " + ex + "." + Environment.NewLine + "Exiting MWExpertSystem");
							System.Environment.Exit(55);
						}
						else
						{
							System.Threading.Thread.Sleep(2000);
							logger.Error("Database was unreachable. Trying again");
						}
					}
				}
				RunHeapCorruptionCheck();
				// Only reached after a successful connection test, since the failure path exits
				// the process.
				if (macDMRestartEnabled)
				{
					CheckForRestart();
				}
			}
			finally
			{
				timer.Change(TimeSpan.FromMinutes(timeIntervalInMinutes), TimeSpan.FromMinutes(timeIntervalInMinutes));
			}
		}

		private static void RunHeapCorruptionCheck()
		{
		}

		/// <summary>
		/// Checks if db is reachable
		/// </summary>
		public static void CheckDbNow()
		{
			// Runs a check on the caller's thread and, through the finally block, also arms the
			// periodic timer.
			CheckDbNow(null);
		}

		/// <summary>
		/// Starts the db watch. Every 15 minutes the software 
		/// will check if db is reachable.
		/// </summary>
		public static void StartWatch()
		{
			timer.Change(TimeSpan.FromMinutes(timeIntervalInMinutes), TimeSpan.FromMinutes(timeIntervalInMinutes));
			logger.Info("Database watcher started");
		}

		public static void CheckForRestart()
		{
			// The first call only records the reference time, so run time is measured from the
			// first check, not from process start.
			if (!bootTime.HasValue)
			{
				bootTime = DateTime.Now;
				return;
			}

			DateTime now = DateTime.Now;
			// Example with the defaults: reference at 10:00 on day one; a check at 10:15 on day
			// two has run over 24 hours but is before 23:00, so it continues; the first check
			// after 23:00 that day exits.
			if (bootTime.HasValue && bootTime < now.AddHours(-macDMMinRunTime.TotalHours) && now.TimeOfDay > macDMRestartTime)
			{
				logger.InfoFormat("CheckForRestart: Restarting .... macDMMinRunTime({0}) macDMRestartTime({1}) ", macDMMinRunTime, macDMRestartTime);
				Environment.Exit(55);
			}
		}

		public static void CheckForTooManyVistaDBExceptions(object state)
		{
			long exceptionDelta = 0;
			newVistaDBExceptionCount = SqlHelperException.VistaDBExceptionCount;

			if (logger.IsDebugEnabled)
			{
				logger.DebugFormat("CheckForTooManySqlExceptions: oldVistaDBlExceptionCount({0}) newVistaDBExceptionCount({1}) vistaDBExceptionThreshold({2})", oldVistaDBExceptionCount, newVistaDBExceptionCount, vistaDBExceptionThreshold);
			}

			// A smaller new count is treated as the counter having wrapped past long.MaxValue.
			// Example: old 40, new 55, threshold 10 gives a delta of 15, which exceeds 10 and
			// exits with code 146621.
			if (oldVistaDBExceptionCount > newVistaDBExceptionCount)
			{
				// this is the case of overFold
				exceptionDelta = long.MaxValue - oldVistaDBExceptionCount + newVistaDBExceptionCount;
			}
			else
			{
				exceptionDelta = (newVistaDBExceptionCount - oldVistaDBExceptionCount);
			}

			if (exceptionDelta > vistaDBExceptionThreshold)
			{
				logger.ErrorFormat("CheckForTooManySqlExceptions: sqlException error threshold exceed {0}  stopping)", newVistaDBExceptionCount - oldVistaDBExceptionCount);
				Environment.Exit(146621);
			}
			// Only stored when the process keeps running, so the next sample measures growth since
			// this one.
			oldVistaDBExceptionCount = newVistaDBExceptionCount;
		}
	}
}
