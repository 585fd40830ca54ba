/*
 * Runs as a ServiceBase service named MWExpertSystem. OnStart does quick process-level setup and
 * hands the slow start-up to Init on a background thread, so the service control manager isn't
 * kept waiting. Init redirects tracing into log4net, sets the database provider, waits for the
 * database, checks a VistaDB store when one is used, waits for the Registered flag outside the
 * IsOML case, optionally resyncs device GUIDs, and then LoadProjects starts the subsystems and the
 * Manager. The static logger is set only by the constructor, and AdminProxy.CurrentAdminProxy by
 * Init, before later members use them. OnStop and OnShutdown stop the subsystems again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

using Midalin.MW.OM.Business;
using Midalin.MW.OM.Business.Common;
using Midalin.MW.OM.Business.Security.Cryptography;
using Midalin.MW.OM.DataAccess;
using Midalin.MW.OM.MWExpertSystem.Business.Alerting;
using Midalin.MW.OM.MWExpertSystem.Business.Automation;
using Midalin.MW.OM.MWExpertSystem.Business.Communication;
using Midalin.MW.OM.MWExpertSystem.Business.Monitoring;
using Midalin.MW.OM.MWExpertSystem.Business.RemoteControl.PremiumRC;
using Midalin.MW.OM.MWExpertSystem.Business.OMExpertSystem;
using Midalin.MW.OM.MWExpertSystem.Business.OMExpertSystem.WUAPatchManagmenet;
using LANRITOR.Business.Administration.Common;
using LANRITOR.Business.Administration.Common.Install;
using LANRITOR.Common;
using LANRITOR.Common.Configuration;
using LANRITOR.Common.OMInstall;
using LANRITOR.DataAccess.Sql;
using LANRITOR.ExpertSystem.Factories;
using LANRITOR.ExpertSystem.ManagerNS;
using LANRITOR.OM.Desktop;
using LANRITOR.SelfHealth.MemoryManagement;
using LANRITOR.Security.Cryptography;

using log4net;

namespace MWExpertSystem
{
   
    /// <summary>
    /// Service class whose overrides answer service control requests; InitializeComponent gives it
    /// its service name and turns on session-change notifications.
    /// </summary>
    public class Main : ServiceBase
    {
        /// <summary>
        /// Static but assigned only in the constructor, so static members such as KillProcessTree
        /// can log only after a Main has been constructed.
        /// </summary>
        private static ILog logger;
        /// <summary>
        /// Holds the Manager singleton once LoadProjects has run; its Init is the method
        /// LoadProjects runs on a background thread.
        /// </summary>
        private Manager mainService;
        private IContainer components;

        private static RemoteCertificateValidationCallback certificateValidation;
        private static RemoteCertificateValidationCallback prevCertificateValidation;

        public Main()
        {
            InitializeComponent();
            // The global LogName property is set before the logger is fetched and before any other
            // member of this class logs.
            log4net.GlobalContext.Properties["LogName"] = "TraceExpertSystem";
            logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        /// <summary>
        /// Called at the end of Init, after the database is reachable and registration is settled.
        /// The Manager.Init thread is created first but started last, after the bug-check handlers,
        /// automation, monitoring, alerting, services monitoring and premium remote control entry
        /// points have all returned, so Manager.Init always runs after those subsystems have been
        /// started.
        /// </summary>
        public void LoadProjects()
        {
            this.mainService = Manager.Instance();

            ActionManagerFactory.Instance().ActionManagersLoaded += new ActionManagersLoadedEventHandler(Main_ActionManagersLoaded);
            
            Thread t = new Thread(new ThreadStart(this.mainService.Init));
            // A background thread doesn't keep the process alive once the foreground threads have
            // ended.
            t.IsBackground = true;

            Guid siteGUID = DataBaseUtil.GetSiteGUID();
            
            IKeyHierarchyContainer keyManager = new OnsiteManagerKeyContainer();
            // The key hierarchy is established for the site GUID read from the database before any
            // subsystem entry point below runs.
            keyManager.EstablishHierarchy(siteGUID);

            LANRITOR.ExpertSystem.DefaultHandlers.BugChecks.BugCheckActionRequestor.Instance().SubscribeEvent();
            LANRITOR.ExpertSystem.DefaultHandlers.BugChecks.BugCheckEventHandler.Instance().SubscribeEvent();

            Midalin.MW.OM.MWExpertSystem.Business.Automation.Entry.Main();

            var monitoringComponentList = new List<string>();

            // On Mono five monitoring components are listed; the Windows branch lists thirteen,
            // adding cloud service, printer discovery, performance counter, both plugin monitors,
            // SCE, Windows event and Windows service monitoring. The names are handed unchanged to
            // the monitoring entry point below.
            if (LANRITOR.Common.Utils.IsRunningOnMono())
            {
                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.Asset.AssetMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.Bandwidth.BandwidthMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.SnmpCounter.SnmpCounterMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.Snmp.SnmpTrapMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.Syslog.SyslogMonitoringComponent");
            }
            else // For Windows
            {
                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.Asset.AssetMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.Bandwidth.BandwidthMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.CloudService.CloudServiceMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.MPS.PrinterDiscoveryComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.PerformanceCounter.PerformanceCounterMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.PluginMonitor.PluginMonitorComponent_Legacy");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.PluginMonitor.PollingMonitoringComponentForPlugins");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.SnmpCounter.SnmpCounterMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.SCE.SCEMonitoringComponent");
                
                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.Snmp.SnmpTrapMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.Syslog.SyslogMonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.WindowsEventNT6.WindowsEventNT6MonitoringComponent");

                monitoringComponentList.Add(
                    "Midalin.MW.OM.MWExpertSystem.Business.Monitoring.WindowsService.WindowsServiceMonitoringComponent");
            }

            // Start the monitoring subsystem
            Midalin.MW.OM.MWExpertSystem.Business.Monitoring.Entry.Main(monitoringComponentList);

            // Start the alerting subsystem
            Midalin.MW.OM.MWExpertSystem.Business.Alerting.Entry.Main();

            LANRITOR.ExpertSystem.ManagerNS.ServicesMonitor.Entry.Main();
                        
            // Start the premium remote control 
            Midalin.MW.OM.MWExpertSystem.Business.RemoteControl.PremiumRC.Entry.Main();

            // Started only after every subsystem entry point above has returned.
            t.Start();
        }

        void Main_ActionManagersLoaded(object sender, System.EventArgs args)
        {           
        }

        /// <summary>
        /// Finds processes through a WMI (WQL) query whose LIKE pattern uses % wildcards on the
        /// command line, then kills those whose command line contains any of the listed markers.
        /// Each kill has its own try, so one failure doesn't stop the rest of the loop.
        /// </summary>
        private void CleanUpChildProcessesLaunchedByOM()
        {
            // The query asks only for ProcessID and CommandLine, the two properties read below.
            string processGen = "select ProcessID, CommandLine  from Win32_Process where CommandLine like \"%Level Platform%\"";
            Console.WriteLine("Query = {0}.", processGen);

            ManagementObjectSearcher searcherProcessGen = new ManagementObjectSearcher(processGen);
            ManagementObjectCollection processCollectionGen = searcherProcessGen.Get();
            foreach (ManagementObject process in processCollectionGen)
            {
                // Rows where WMI returns a null CommandLine or ProcessID are skipped, since both
                // are needed to match and kill.
                if (process["CommandLine"] != null && process["ProcessID"] != null)
                {
                    string processCommandLine = Convert.ToString(process["CommandLine"]);
                    int processId = Convert.ToInt32(process["ProcessID"]);
                    // Upper-case the command line so the matches below ignore case.
                    string commandLine = processCommandLine.ToUpper();
                    // Matching is by substring on the upper-cased copy, e.g. a command line
                    // containing ...\bin\monitors\x.exe matches BIN\MONITORS.
                    bool lplControlledProcess = commandLine.Contains("REMCOM")
                                                || commandLine.Contains(
                                                    "ONSITE MANAGER\\SCRIPTS")
                                                || commandLine.Contains("BIN\\MONITORS")
                                                || commandLine.Contains("LPISCRIPTS")
                                                || commandLine.Contains("MWAUTOMATIONRUNNER");

                    if (lplControlledProcess)
                    {
                        logger.InfoFormat(
                            "CleanUpChildProcessesLaunchedByOM: Process found. ID = {0}. CommandLine = {1}.",
                            processId,
                            processCommandLine);
                        try
                        {
                            // GetProcessById throws when the process has exited between the query
                            // and this call; the catch logs that at Info level and the loop moves
                            // on to the next row.
                            Process processToKill = Process.GetProcessById(processId);
                            if (processToKill != null)
                            {
                                processToKill.Kill();
                                logger.InfoFormat(
                                    "CleanUpChildProcessesLaunchedByOM: Successfully kill process {0}.",
                                    processId);
                            }
                        }
                        catch (Exception e)
                        {
                            logger.InfoFormat(
                                              "CleanUpChildProcessesLaunchedByOM: failed to kill process {0}. " +
                                              "Error = {1}.",
                                              processId,
                                              e.Message);
                        }
                    }
                }
            }

            CleanUpAdditionalChildProcessesLaunchedByOM();
        }

        private void CleanUpAdditionalChildProcessesLaunchedByOM()
        {
        }

        /// <summary>
        /// Runs taskkill with /T, which also ends child processes, and /F, which forces
        /// termination; e.g. processId 4120 gives the arguments "/PID 4120 /T /F". The exit code
        /// isn't checked, so a failed kill shows up only in the logged output and error text.
        /// </summary>
        public static void KillProcessTree(int processId)
        {
            Process process = new Process();

            // UseShellExecute must be false for standard output and error to be redirected.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.FileName = "taskkill";
            process.StartInfo.Arguments = "/PID " + processId + " /T /F";
            process.Start();

            string output = process.StandardOutput.ReadToEnd() ?? string.Empty;
            string err = process.StandardError.ReadToEnd() ?? string.Empty;

            process.WaitForExit();
            process.StandardOutput.Close();
            process.StandardError.Close();
            process.Close();

            logger.Info("taskkill PID " + processId + " returned with the following: StandartOut: " + output + " -- StandardError " + err);
        }

        /// <summary>
        /// Public wrapper so code outside the class can run the protected OnStart without the
        /// service control manager; StopService does the same for OnStop.
        /// </summary>
        public void StartService(string[] args)
        {
            OnStart(args);
        }

        /// <summary>
        /// Keeps its own work short: the blocking start-up in Init runs on a background thread, and
        /// base.OnStart is called last.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Subscribed first, so exceptions from the Init thread started below, including the
            // VistaDB abort, reach the handler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Set the ServerCertificateValidationCallback used for server certificate checks
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            
            // The list includes this process too, so more than one entry means another
            // MWExpertSystem instance is running. Every other instance is killed, and an exception
            // from Kill, such as one for a process that has already gone, is swallowed.
            Process[] processList = Process.GetProcessesByName("MWExpertSystem");
            if (processList.Length > 1)
            {
                // Kill other MWExpertSystem.exe processes
                foreach (var process in processList)
                {
                    try
                    {
                        if (process.Id != Process.GetCurrentProcess().Id)
                        {
                            process.Kill();
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }

                // Polls once a second until only this process remains; there is no time limit, so
                // an instance that can't be killed keeps OnStart waiting here.
                while (Process.GetProcessesByName("MWExpertSystem").Length > 1)
                {
                    Thread.Sleep(1000);
                }
            }
            
            
            // In the IsOML case the working set manager and desktop reporter are started here and
            // stopped again in OnShutdown. Otherwise MDPrep is launched only when its run key
            // exists, and the run-once key is set only when LaunchMDPrep returns true.
            if (OMHelpers.IsOML())
            {
                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat(
                        "OnStart: tid({0}) argc({1})",
                        Thread.CurrentThread.ManagedThreadId,
                        args.Length);
                }

                WorkingSetManager.Instance.Start();
                DesktopReporter.Instance.StartReporting();
            }
            else
            {
                if (OMInstallHelper.DoesMDPrepRunKeyExist())
                {
                    if (OMInstallHelper.LaunchMDPrep())
                    {
                        OMInstallHelper.SetMWMDPrepRunOnceKey(true);
                    }
                }
            }

            // Init blocks on the database and on registration, so it runs on a background thread
            // to let OnStart return promptly.
            Thread t = new Thread(new ThreadStart(this.Init));
            t.IsBackground = true;
            t.Start();

            // Check for additional startup time needed.
            int startupTimeInSeconds;
            // AdditionalStartUpTime is read in seconds and requested in milliseconds, e.g. "30"
            // requests 30000 ms; a missing or non-numeric value requests nothing.
            if (ConfigurationManager.AppSettings["AdditionalStartUpTime"] != null
                && int.TryParse(ConfigurationManager.AppSettings["AdditionalStartUpTime"], out startupTimeInSeconds))
            {
                RequestAdditionalTime(startupTimeInSeconds * 1000);
            }

            // Fire the on-start before we actually run the maintenance tasks...Else,
            // OM is likely to be killed by the Service Control manager.
            base.OnStart(args);
        }

        /// <summary>
        /// Each wait below has no retry limit, so Init can block indefinitely; it ends by running
        /// LoadProjects and then the loopback script.
        /// </summary>
        public void Init()
        {
            // Removes every existing Trace listener so System.Diagnostics.Trace output goes only
            // to log4net, and AutoFlush flushes after each write.
            Trace.Listeners.Clear();
            Trace.Listeners.Add(new Log4NetTraceListener());
            Trace.AutoFlush = true;

            logger.Info("MWExpertSystem starting...");

            string providerName = ConfigurationManager.ConnectionStrings["MWData"].ProviderName;
            string connectionString = ConfigurationManager.ConnectionStrings["MWData"].ConnectionString;

            // An empty provider name on the MWData connection string falls back to the SQL Server
            // client provider.
            if (string.IsNullOrEmpty(providerName))
            {
                providerName = "System.Data.SqlClient";
            }

            // Set the connectionstring for the common provider
            LANRITOR.DataAccess.Sql.ConnectionStringProvider.CurrentProvider =
                new DefaultConnectionStringProvider(connectionString, providerName);

            // An instance of this class listens out for log entries and logs them
            OMLogger.Instance.Listeners.Add(new MwLogEntryTraceListener());

            // Set here so DoDeviceGuidResync, called later in Init, can get its installer service
            // from it.
            AdminProxy.CurrentAdminProxy = new OMAdminProxy();

            // Check the connection to the database every 10 seconds, until we see that we can connect.
            // Log an error every time the connection fails.
            int attempts = 0;
            while (true)
            {
                try
                {
                    DataBaseUtil.TestDbConnection();
                    break;
                }
                catch (Exception e)
                {
                    // attempts only feeds the log message; it never ends the loop.
                    attempts++;
                    logger.Warn("The attempt to connect to the DB on service initialization failed. Retrying in 10 seconds. Attempt count: " + attempts +  ". Error message was: " + e);
                    Thread.Sleep(10000);
                }
            }

            logger.Info("DB connection OK " + DateTime.Now);

            // Only for a VistaDB store: a failed consistency check triggers recovery from backup,
            // and if recovery also reports failure the thrown ApplicationException is unhandled on
            // this background thread, reaches CurrentDomain_UnhandledException, and ends the
            // process.
            if (SqlHelperGeneric.IsVistaDB)
            {
                bool databaseConsistent = VistaDBHelper.DatabaseConsistencyCheck();
                if (!databaseConsistent)
                {
                    logger.Info("DatabaseConsistencyCheck failed, try and recovery from backup " + DateTime.Now);
                    databaseConsistent = VistaDBHelper.RecoveryBackupDatabase();
                    if (!databaseConsistent)
                    {
                        logger.Fatal("Init - VistaDB Database Consistency check failed. Throwing unhandled exception as the application should not proceed.");
                        throw new ApplicationException("VistaDB Database Consistency Check failed. Aborting application.");
                    }
                }
            }

            WatchMwData.StartWatch();

            if (!OMHelpers.IsOML())
            {
                string registered = Midalin.MW.OM.DataAccess.OMCommonDataProvider.GetValueFromMWConfig("Registered");
                // Loops while Registered is empty or "false" in any letter case; any other value,
                // such as "true" or "0", ends the loop. RegisterWithServiceCenter writes the
                // lowercase "true" or "false" compared here.
                while (string.IsNullOrEmpty(registered) || registered.Equals("false", StringComparison.OrdinalIgnoreCase))
                {
                    // Starts the installer only when no MWInstallManager process is running, waits
                    // for it to exit, and if the flag is still unset re-reads it after 50 seconds;
                    // when one is already running it waits 180 seconds before reading the flag
                    // again.
                    if (!IsMWInstallManagerRunning())
                    {
                        logger.Warn("OM still not registered. Attempting to register");
                        // The installer is started from the application base directory with the
                        // OMSilentRegistration argument.
                        ProcessStartInfo startInfo = new ProcessStartInfo(
                            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MWInstallManager.exe"),
                            "OMSilentRegistration");
                        Process installManager = Process.Start(startInfo);
                        installManager.WaitForExit();
                        installManager.Close();

                        registered = Midalin.MW.OM.DataAccess.OMCommonDataProvider.GetValueFromMWConfig("Registered");
                        if (string.IsNullOrEmpty(registered) || registered.Equals("false", StringComparison.OrdinalIgnoreCase))
                        {
                            Thread.Sleep(50000);
                            registered = Midalin.MW.OM.DataAccess.OMCommonDataProvider.GetValueFromMWConfig("Registered");
                        }
                    }
                    else
                    {
                        Thread.Sleep(180000);
                        logger.Warn("OM is not registered yet. MWInstallManager.exe is still running.");
                        registered = Midalin.MW.OM.DataAccess.OMCommonDataProvider.GetValueFromMWConfig("Registered");
                    }
                }

                logger.Info("OM is registered");
                // A further 60-second pause follows once registration is confirmed, before the
                // retention logger is added and the projects load.
                Thread.Sleep(60000);
            }

            // Add another logger that will be used for log retention.
            OMLogger.Instance.Listeners.Add(new ServiceCenterErrorLogging());

            string resync = Midalin.MW.OM.DataAccess.OMCommonDataProvider.GetValueFromMWConfig("ResyncDeviceGuids");

            // bool.Parse accepts only true or false in any case; any other non-empty value throws
            // here on the Init thread.
            if (!string.IsNullOrEmpty(resync) && bool.Parse(resync))
            {
                DoDeviceGuidResync();
                // The flag is cleared only after DoDeviceGuidResync returns, which happens only on
                // success, so an interrupted resync runs again on the next start.
                Midalin.MW.OM.DataAccess.OMCommonDataProvider.SetValueInMWConfig("ResyncDeviceGuids", bool.FalseString);
            }

            LoadProjects();
            // Runs after LoadProjects has returned, by which point the Manager thread has been
            // started.
            AddLoopBackEntryForMacDM.AddLoopBack();
        }

        /// <summary>
        /// Downloads the device GUID table for this installation and writes each DeviceGuid onto
        /// its Device row by DeviceID. The installer service comes from
        /// AdminProxy.CurrentAdminProxy, so that must already be set, as Init does before calling
        /// this.
        /// </summary>
        public void DoDeviceGuidResync()
        {
            logger.Info("Starting DeviceGuid Resync");

            LANRITOR.Common.Configuration.Configurator config =
                        new Configurator();

            string primaryUrl = config.GetKey("MW/Primary", "ServiceCenterURL");
            // Replaces the last path segment of the primary URL with Installer.svc, e.g.
            // a/b/Main.svc becomes a/b/Installer.svc; with no slash or backslash LastIndexOfAny
            // gives -1, the prefix is empty and the result is just Installer.svc. The result is
            // only logged.
            string url = primaryUrl.Substring(0, primaryUrl.LastIndexOfAny(new char[] { '/', '\\' }) + 1) + "Installer.svc";
            logger.Info("Hitting URL " + url + " for downloading of DeviceGuids");
            var installerService = AdminProxy.CurrentAdminProxy.GetInstallerService();

            string omGuidString = Midalin.MW.OM.DataAccess.OMCommonDataProvider.GetValueFromMWConfig("InstallationID");

            logger.Info("Using OMGuid: " + omGuidString);
            
            bool success = false;
            // Any failure, including a malformed InstallationID rejected by new Guid, is logged
            // and retried every 20 seconds with no limit. Rows updated before a failure are
            // written again on the next attempt, which sets the same GUID once more.
            while (!success)
            {
                try
                {
                    // Get and Update the device;
                    var devices = installerService.GetDeviceGuids(new Guid(omGuidString));
                    logger.Info("DeviceGuids successfully downloaded");

                    foreach (DataRow row in devices.Tables[0].Rows)
                    {
                        var parameters = new List<SqlParameter>();
                        // A DBNull in DeviceGuid or DeviceID fails these casts, which sends the
                        // whole download into the retry path.
                        parameters.Add(new SqlParameter("@deviceGuid", (Guid)row["DeviceGuid"]));
                        parameters.Add(new SqlParameter("@deviceID", (int)row["DeviceID"]));
                        var commandText = "Update Device SET DeviceGuid = @deviceGuid where DeviceID = @deviceID";

                        SqlHelperGeneric.ExecuteNonQuery(new ParameterizedQuery(commandText, parameters.ToArray()));
                    }

                    success = true;
                    logger.Info("DeviceGuid synchronization complete");
                }
                catch (Exception e)
                {
                    logger.Error("Could not synchronize DeviceGuids. The MWExpertSystem cannot start. Retrying in 20 seconds" + Environment.NewLine + e.ToString());
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(20));
                }
            }
        }

        /// <summary>
        /// Logs the exception to log4net and to OMLogger. Only an OutOfMemoryException ends the
        /// process from here, with exit code 1; a ReflectionTypeLoadException additionally logs
        /// each of its loader exceptions, which hold the per-type load failures. Any error while
        /// logging is caught so the handler itself doesn't throw.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                logger.Fatal("------AN UNHANDLED EXCEPTION HAS OCCURRED------");
                logger.Error("Exception", (Exception)e.ExceptionObject);
                OMLogger.Write(MWErrorCode.OMProcessFatalBaseId, (Exception)e.ExceptionObject);

                // if enough memory is not available for the OM to proceed, lets stop it from running
                if (e.ExceptionObject is OutOfMemoryException)
                {
                    Environment.Exit(1);
                }
                else if (e.ExceptionObject is ReflectionTypeLoadException)
                {
                    var te = e.ExceptionObject as ReflectionTypeLoadException;
                    if (te.LoaderExceptions != null)
                    {
                        foreach (var le in te.LoaderExceptions)
                        {
                            logger.Error(le.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Fatal("Error logging exception in CurrentDomain_UnhandledException", ex);
            }
        }

        /// <summary>
        /// Accepts a server certificate only when TLS reported no policy errors, so a name
        /// mismatch, chain error or missing certificate makes the connection fail. OnStart and
        /// RegisterWithServiceCenter install it as the process-wide callback.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// GetProcessesByName takes the name without .exe and returns an empty array when nothing
        /// matches.
        /// </summary>
        private static bool IsMWInstallManagerRunning()
        {
            bool isProcessRunning = false;
            
            // Check process name without the extension
            Process [] installerProcessList = Process.GetProcessesByName("MWInstallManager");

            if (installerProcessList != null && installerProcessList.Length > 0)
            {
                isProcessRunning = true;
            }

            return isProcessRunning;
        }

        /// <summary>
        /// Registers this agent through the installer service and records the result in config. A
        /// missing site GUID (Guid.Empty) is first replaced by a new one saved as InstallationID. A
        /// rejected or failed RegisterAgent call only sets status to false: CustomerGuid,
        /// Registered and VersionNumber are still written, so Registered becomes "false". Returns
        /// that same status.
        /// </summary>
        public bool RegisterWithServiceCenter(Guid customerGuid, string varDomainName, Version omVersion)
        {
            bool status = true;
            string errorMessage = string.Empty;

            try
            {
                string osVersion = Environment.OSVersion.Version.ToString();
                // Port 0 and the Workstation level are fixed values sent with every registration.
                int port = 0;

                Guid omGuid = DataBaseUtil.GetSiteGUID();
                
                // Generate a new registration GUID if there isn't one (first time registering his customer agent)                
                if (omGuid.CompareTo(Guid.Empty) == 0)
                {
                    omGuid = Guid.NewGuid();
                    Midalin.MW.OM.DataAccess.OMCommonDataProvider.SetValueInMWConfig("InstallationID", omGuid.ToString());
                }

                // Set the ServerCertificateValidationCallback used for server certificate checks
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                
                try
                {
                    // Replaces the process-wide admin proxy before asking it for the installer
                    // service.
                    AdminProxy.CurrentAdminProxy = new OMAdminProxy();

                    IOMInstallerServiceV6 omInstallerService = AdminProxy.CurrentAdminProxy.GetInstallerService();

                    OMLType omLevel = OMLType.Workstation;

                    DeviceManager omAgent = new DeviceManager();

                    omAgent.AgentGuid = omGuid;
                    omAgent.CustomerGuid = customerGuid;
                    omAgent.MWExpertSystemPort = port;
                    omAgent.OMLType = omLevel;
                    omAgent.OSVersion = osVersion;
                    omAgent.TimeOnAgent = DateTime.UtcNow;
                    omAgent.VarCode = varDomainName;
                    omAgent.Version = omVersion.ToString();

                    SCRegistrationResponse response = omInstallerService.RegisterAgent(omAgent);

                    if (response.Success == false)
                    {
                        status = false;
                        string errorMessages = string.Empty;
                        // Messages are joined with no separator, e.g. "A" and "B" give "AB".
                        foreach (string error in response.ErrorMessages)
                        {
                            errorMessages += error;
                        }

                        errorMessage = errorMessages;
                        logger.Error("Unable to register with the Service Center - RegisterAgent response ErrorMessage: " + errorMessages);
                    }
                }
                catch (Exception registerException)
                {
                    status = false;
                    logger.Error("Unable to register with the Service Center - RegisterAgent Exception: " + registerException.ToString());
                }

                Midalin.MW.OM.DataAccess.OMCommonDataProvider.SetValueInMWConfig("CustomerGuid", customerGuid.ToString());
                // Written as lowercase "true" or "false", the form Init's registration loop
                // compares against.
                Midalin.MW.OM.DataAccess.OMCommonDataProvider.SetValueInMWConfig("Registered", status.ToString().ToLower());
                Midalin.MW.OM.DataAccess.OMCommonDataProvider.SetValueInMWConfig("VersionNumber", omVersion.ToString());                
            }
            catch (Exception ex)
            {
                status = false;
                logger.Error("Error occurred while trying to registerLight Agent: " + ex.ToString());
            }

            return status;
        }
        
        /// <summary>
        /// Only a value that parses as true in any letter case counts; a missing or unparseable
        /// value gives false. This is stricter than Init's loop, which treats any value other than
        /// empty or "false" as registered.
        /// </summary>
        public bool IsRegistered()
        {
            bool registered = false;

            bool.TryParse(Midalin.MW.OM.DataAccess.OMCommonDataProvider.GetValueFromMWConfig("Registered"), out registered);

            return registered;
        }

        public void StopService()
        {
            OnStop();
        }

        /// <summary>
        /// Stops the Manager first, then aborts automation tasks except on Mono, then stops
        /// monitoring, then kills unsecapp processes, and calls base.OnStop last. OnShutdown also
        /// ends by calling this.
        /// </summary>
        protected override void OnStop()
        {
            logger.Debug("Main.cs - LANRITOR.ExpertSystem.ManagerNS.Manager.OnStop() - Start:" + DateTime.Now);
            
            LANRITOR.ExpertSystem.ManagerNS.Manager.Instance().StopAndCleanup();

            if(!Utils.IsRunningOnMono())
            {
                AutomationTaskManager.Instance().AbortAutomationTasks();
            }

            logger.Info(" LANRITOR.ExpertSystem.ManagerNS.Manager.OnStop() - Start stopping all monitoring component.");
            MonitoringService.Instance.Stop();
            logger.Info(" LANRITOR.ExpertSystem.ManagerNS.Manager.OnStop() - Stopped all monitoring component.");

            // Kill unsecapp process before service stop to make sure it won't block the OM upgrade on Windows Server 2012 OS
            // with UAC
            try
            {
                Process[] unsecappList = Process.GetProcessesByName("unsecapp");
                // All kills share one try, so the first Kill that throws skips any remaining
                // unsecapp processes; the error is logged and the stop continues.
                foreach (Process unsecapp in unsecappList)
                {
                    unsecapp.Kill();
                }
            }
            catch(Exception e)
            {
                logger.Error("Service OnStop() killing 'unsecapp': ", e);
            }

            base.OnStop();
            
            logger.DebugFormat("Main.cs - LANRITOR.ExpertSystem.ManagerNS.Manager.OnStop() - End: threads({0})", 
                Process.GetCurrentProcess().Threads.Count);
        }

        /// <summary>
        /// In the IsOML case it stops the desktop reporter and working set manager started in
        /// OnStart, which OnStop doesn't stop, and then runs the normal OnStop.
        /// </summary>
        protected override void OnShutdown()
        {
            if (OMHelpers.IsOML())
            {
                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("OnShutdown: tid({0})", Thread.CurrentThread.ManagedThreadId);
                }

                DesktopReporter.Instance.StopReporting();
                WorkingSetManager.Instance.Stop();
            }

            OnStop();
        }

        /// <summary>
        /// Returns true for every power status and takes no other action.
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return true;
        }

        /// <summary>
        /// Resuming only restarts desktop reporting, and only in the IsOML case.
        /// </summary>
        protected override void OnContinue()
        {
            if (OMHelpers.IsOML())
            {
                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("OnContinue: tid({0})", Thread.CurrentThread.ManagedThreadId);
                }
        
                DesktopReporter.Instance.StartReporting();
            }
        }
        
        /// <summary>
        /// Pausing only stops desktop reporting, and only in the IsOML case.
        /// </summary>
        protected override void OnPause()
        {
            if (OMHelpers.IsOML())
            {
                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("OnPause: tid({0})", Thread.CurrentThread.ManagedThreadId);
                }

                DesktopReporter.Instance.StopReporting();
            }
        }

        /// <summary>
        /// Called only because InitializeComponent sets CanHandleSessionChangeEvent. In the IsOML
        /// case, logon, remote connect and console connect start a WUA session for the session ID,
        /// and the matching logoff and disconnect reasons end it; logon and logoff also refresh the
        /// reporter's active servers. Reasons without a case are ignored.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            if (OMHelpers.IsOML())
            {
                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat(
                        "OnSessionChange: tid({0}) session({1}) reason({2})",
                        Thread.CurrentThread.ManagedThreadId,
                        changeDescription.SessionId,
                        changeDescription.Reason.ToString());
                }

                switch (changeDescription.Reason)
                {
                    case SessionChangeReason.SessionLogon:

                        DesktopReporter.Instance.ReFreshActiveServers();
                        WUAAPI.SessionStart(changeDescription.SessionId);
                        break;

                    case SessionChangeReason.SessionLogoff:
                        DesktopReporter.Instance.ReFreshActiveServers();
                        WUAAPI.SessionEnd(changeDescription.SessionId);
                        break;

                    case SessionChangeReason.SessionLock:
                        // no support
                        break;

                    case SessionChangeReason.SessionUnlock:
                        // no support
                        break;

                    case SessionChangeReason.RemoteConnect:
                        WUAAPI.SessionStart(changeDescription.SessionId);
                        break;

                    case SessionChangeReason.RemoteDisconnect:
                        WUAAPI.SessionEnd(changeDescription.SessionId);
                        break;

                    case SessionChangeReason.ConsoleConnect:
                        WUAAPI.SessionStart(changeDescription.SessionId);
                        break;

                    case SessionChangeReason.ConsoleDisconnect:
                        WUAAPI.SessionEnd(changeDescription.SessionId);
                        break;
                }
            }
        }

        protected override void OnCustomCommand(int command)
        {
            /* Custom commands are service control (SC) commands that are invoked through the Win32 API 
             * (generally through the utility sc.exe) using an identifier in the range 128 to 256. 
             * For more information, see ControlService and OnCustomCommand. */
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing is true, i.e. on an explicit Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// CanHandleSessionChangeEvent must be true for OnSessionChange to be called; ServiceName
        /// is the name the service control manager uses for this service.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanHandleSessionChangeEvent = true;
            this.ServiceName = "MWExpertSystem";
        }
    }
}
