/*
 * Installs, upgrades, uninstalls and rolls back the MWExpertSystem Windows service through the
 * .NET installer framework, steered by an install type read from the registry. Install runs in a
 * fixed order. It first sets up performance counters and version values. An upgrade then stops the
 * running service and re-applies its account and recovery settings. Next it makes sure the
 * executable's .config exists, rewrites it for the local machine and creates a Logs folder. Last,
 * a fresh install registers the service through base.Install and writes its registry values. Most
 * steps catch and log their own errors to the setup log, so one failure does not stop the rest.
 */
#region Using Directives

using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using Midalin.MW.OM.MWExpertSystem.Business.Common;
using System.ServiceProcess;
using System.Management;
using System.Reflection;
using System;
using System.Configuration.Install;
using Microsoft.Win32;
using Midalin.MW.OM.Business.Common;
using LANRITOR.Setup;
using LANRITOR.Common;
using System.IO;
using log4net;
using System.Data.SqlClient;
using LANRITOR.DataAccess.Sql;
using LANRITOR.Security;
using System.Xml;
using LANRITOR.Business.Administration.Common;

#endregion

namespace Midalin.MW.OM.MWExpertSystem.Business.OMExpertSystem
{
	/// <summary>
	/// Summary description for ProjectInstaller.
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		#region Fields
		/// <summary>
		/// Both installers are built in InitializeComponent and added to Installers; base.Install
		/// and base.Uninstall act through them.
		/// </summary>
		private ServiceProcessInstaller serviceProcessInstaller1;
		private ServiceInstaller serviceInstaller1;
		/// <summary>
		/// Stands for the service's .config file: extracted during Install when absent, deleted on
		/// uninstall and rollback.
		/// </summary>
		private ConfigFile assemblyConfigFile;
		/// <summary>
		/// Used here only for WriteLogEntry, the setup log that every caught failure below is
		/// written to.
		/// </summary>
		private LANRITOR.Setup.Installer LanritorSetupInstaller;
		/// <summary>
		/// Supplies the install type, install path, connection string and MBSA path; an install
		/// type of exactly UPGRADE switches Install and Uninstall to upgrade behaviour.
		/// </summary>
		private LanritorOMInstallRegistryReader OMRegistryReader;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region Constructors
		/// <summary>
		/// InitializeComponent runs first so the service installers and the AfterInstall handler
		/// exist before any override uses them.
		/// </summary>
		public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();

			// Initialize local fields
			this.assemblyConfigFile = new ConfigFile();
			this.LanritorSetupInstaller = new LANRITOR.Setup.Installer();
			this.OMRegistryReader = new LanritorOMInstallRegistryReader();
		}
		#endregion

		#region Public Methods
		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Install
		public override void Install(System.Collections.IDictionary stateSaver)
		{
			bool Success = true;

			// Compared against the exact string UPGRADE; any other value, including empty, takes
			// the fresh-install path.
			string strLanritorInstallType = OMRegistryReader.LanritorInstallType;

			LanritorSetupInstaller.WriteLogEntry("Installing MWExpertSystem service", EventLogEntryType.Information);
			LanritorSetupInstaller.WriteLogEntry("LanritorInstallType = " + strLanritorInstallType, EventLogEntryType.Information);

			//Install performance counters here
			InstallPerformanceCounters();

			//This is required irrespective of fresh install or upgrade.
			//Normally, the version info is saved to registry at the upgrade as well as the end of the fresh install.
			//As we had found an issue, where the version info was not written to registry in Fresh install,
			//just calling the save to registry here.
			//Note: Calling it here doesn't cause any issues even in fresh install as the WriteRegistryValue command used to update the registry
			//udates the registry if already exists or creates a new entry, if it doesn't exist.
			SaveVersionInfoToRegistry();

			// On an upgrade the service is already registered, so instead of base.Install it is
			// stopped and its account, recovery settings and ImagePath are updated in place.
			if (strLanritorInstallType == "UPGRADE")
			{

				serviceInstaller1.StartType = ServiceStartMode.Automatic;
				serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;

				//Stop the exiting MWExpertSystem service
				ServiceController sc = null;
				try
				{
					sc = new ServiceController("MWExpertSystem", ".");
					// WaitForStatus throws System.ServiceProcess.TimeoutException after 30 seconds
					// without reaching Stopped, which leads to the process kill below.
					if (sc != null && (sc.Status == ServiceControllerStatus.Running))
					{
						sc.Stop();
						sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
					}
				}
				catch (System.ServiceProcess.TimeoutException)
				{
					//Attempt to kill the MWExpertSystem Process
					try
					{
						Process[] processes = Process.GetProcessesByName("MWExpertSystem");
						// Only the first process with that name is killed; any others keep
						// running.
						if (processes.Length >= 1)
						{
							Process psProc = processes[0];
							psProc.Kill();
						}
					}
					catch
					{
						LanritorSetupInstaller.WriteLogEntry("Unable to stop MWExpertSystem service with timeout Exception ", EventLogEntryType.Error);
					}
				}
				catch (Exception exc)
				{
					// Any other failure, such as the service not being registered, is logged and
					// the upgrade goes on.
					LanritorSetupInstaller.WriteLogEntry("Unable to stop MWExpertSystem service. " + exc.Message, EventLogEntryType.Error);
					// continue with upgrade
				}
				finally
				{
					// ServiceController holds a service handle, so it is disposed on every path.
					if (sc != null)
						sc.Dispose();
				}

				// Update the service to run under LocalSystem
				WindowsServiceUpdater.SetServiceAccountToLocalSystem("MWExpertSystem");

				// Update Service Recovery Settings
				UpdateMWExpertSystemServiceRecoverySettings();
			}
			else
			{
				// Fresh install: the account is set here, before base.Install further down
				// registers the service.
				serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
			}

			// Make sure we extract the required config file
			if (!this.assemblyConfigFile.Exists)
			{
				try
				{
					// Extraction runs only when the file is absent, so an existing config from an
					// earlier install is kept and only has its values rewritten below.
					Success = assemblyConfigFile.Extract();
				}
				catch (Exception exc)
				{
					LanritorSetupInstaller.WriteLogEntry(exc.Source.ToString() + exc.Message, EventLogEntryType.Error);
				}
			}

			// Update the service.config file with the correct attribute values
			UpdateMWExpertSystemConfigFile(strLanritorInstallType);

			// Ensure the logs folder is created
			try
			{
				// The Logs folder sits directly under the registry install path, with a trailing
				// backslash trimmed first; a failure here is logged and the registry step still
				// runs.
				string strPath = OMRegistryReader.Path;
				strPath = strPath.TrimEnd('\\');
				strPath = System.IO.Path.Combine(strPath, "Logs");

				if (!System.IO.Directory.Exists(strPath))
				{
					System.IO.Directory.CreateDirectory(strPath);
				}

				//Give Everyone account Read access
				GrantEveryoneAccessForFolder(strPath);
			}
			catch (Exception exc)
			{
				LanritorSetupInstaller.WriteLogEntry(exc.Source.ToString() + exc.ToString(), EventLogEntryType.Error);
			}

			// Each opened level of the System\CurrentControlSet\Services chain has its own
			// variable, so the finally block can close every key that was opened, even after a
			// partial failure.
			RegistryKey LocalMachine, SystemKey, CurrentControlSet, Services, subServices = null, Parameters = null;
			LocalMachine = SystemKey = CurrentControlSet = Services = subServices = null;
			// Add aditional info to the registry
			// Otherwise Add the new service keys to the registry

			try
			{
				/*Creation of HKLM\System\CurrentControlSet\Services\<service>\Parameters is done because MW6.8 beta and Earlier didn't have this. So anyone who upgrades the service from 6.8 beak or earlier wont have the Parameters key.
				* This is added to the reg setup for MWExpertSystem and MWDataService. This was not required to be added for OMMaintenanceService as this key exists in MW6.8 beta as well which means this key would be present before running CA(if OMMaintenanceService is installed)
				*/
				if (strLanritorInstallType != "UPGRADE")
				{
					// Registers the service through the two child installers, whose AfterInstall
					// event then applies recovery settings; only after this does the service key
					// exist for the writes below.
					base.Install(stateSaver);
					LocalMachine = Registry.LocalMachine.OpenSubKey("System");
					SystemKey = LocalMachine.OpenSubKey("CurrentControlSet");
					Services = SystemKey.OpenSubKey("Services");
					// Opened writable (second argument true); the parent keys are opened read-only
					// since nothing is written to them.
					subServices = Services.OpenSubKey(serviceInstaller1.ServiceName, true);
					subServices.SetValue("Description", "Performs Managed Workplace maintenance and scheduled activities.");
					// The path is wrapped in quotes so that an executable path containing spaces
					// is read as one path by the service control manager.
					subServices.SetValue("ImagePath", "\"" + Assembly.GetExecutingAssembly().Location + "\"");
					// CreateSubKey opens the key when it already exists, so this does not fail on
					// a repeated install.
					Parameters = subServices.CreateSubKey("Parameters");
				}
				else
				{
					//For upgrade of MWExpertSystem Windows service - We should add "" around ImagePath(Mainly for newer OS like Windows 10/Windows 2016)
					//If it is already added, it will ignore.
					AddQuotesToImagePathForAnUpgrade();
				}
			}
			catch (Exception exc)
			{
				// A message containing "The specified service already exists" is not logged, every
				// other one is; in both cases the registry writes after the failing call are
				// skipped.
				if (exc.Message.IndexOf("The specified service already exists") == -1)
				{
					LanritorSetupInstaller.WriteLogEntry(exc.ToString() + exc.Message, EventLogEntryType.Error);
				}
			}
			finally
			{
				// Closed innermost first, the reverse of the order they were opened.
				if (Parameters != null)
					Parameters.Close();
				if (subServices != null)
					subServices.Close();
				if (Services != null)
					Services.Close();
				if (SystemKey != null)
					SystemKey.Close();
				if (LocalMachine != null)
					LocalMachine.Close();
			}
		}

		private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
		{
			// Raised by serviceInstaller1 once base.Install has registered the service, so fresh
			// installs get recovery settings here; the upgrade branch calls the same method
			// directly.
			UpdateMWExpertSystemServiceRecoverySettings();
		}

		// Update the Service Recovery settings for MWExpertSystem Service.
		private void UpdateMWExpertSystemServiceRecoverySettings()
		{
			LanritorSetupInstaller.WriteLogEntry("Setting MWExpertSystem service recovery configurations.", EventLogEntryType.Information);

			string retStr;
			// The out string carries the reason text for the log when the update reports failure;
			// the install continues either way.
			if (!WindowsServiceUpdater.UpdateRecoverySettings("MWExpertSystem", out retStr))
			{
				LanritorSetupInstaller.WriteLogEntry("Failed to set Recovery configurations for MWExpertSystem Windows Service - " + retStr, EventLogEntryType.Error);
			}
		}
		#endregion

		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

			this.serviceInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);

			// 
			// serviceProcessInstaller1
			//
			this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			// 
			// serviceInstaller1
			// 
			this.serviceInstaller1.DisplayName = "MWExpertSystem";
			this.serviceInstaller1.ServiceName = "MWExpertSystem";
			this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Manual;

			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																this.serviceProcessInstaller1,
																this.serviceInstaller1});
		}
		#endregion

		#region Methods
		#region Uninstall
		public override void Uninstall(IDictionary savedState)
		{
			//Check the LanritorInstallType. If it is an upgrade, skip the uninstall
			string strLanritorInstallType = OMRegistryReader.LanritorInstallType;

			// With the install type UPGRADE nothing is removed, neither the service registration
			// nor the config file.
			if (strLanritorInstallType == "UPGRADE")
				return;

			LanritorSetupInstaller.WriteLogEntry("Uninstalling MWExpertSystem service", EventLogEntryType.Information);
			try
			{
				// Errors from unregistering are ignored so that the config file is still deleted.
				base.Uninstall(savedState);
			}
			catch
			{
			}

			try
			{
				if (this.assemblyConfigFile.Exists)
				{
					this.assemblyConfigFile.Delete();
				}
			}
			catch (Exception exc)
			{
				LanritorSetupInstaller.WriteLogEntry(exc.Source.ToString() + exc.Message, EventLogEntryType.Error);
			}
		}
		#endregion

		#region Rollback
		public override void Rollback(IDictionary savedState)
		{
			try
			{
				// A failing base rollback is logged and the config file is still deleted
				// afterwards.
				base.Rollback(savedState);
			}
			catch (Exception exc)
			{
				LanritorSetupInstaller.WriteLogEntry(exc.Source.ToString() + exc.Message, EventLogEntryType.Error);
			}

			try
			{
				if (this.assemblyConfigFile.Exists)
				{
					this.assemblyConfigFile.Delete();
				}
			}
			catch (Exception exc)
			{
				LanritorSetupInstaller.WriteLogEntry(exc.Source.ToString() + exc.Message, EventLogEntryType.Error);
			}
		}
		#endregion

		#region GetMBSAInstallationPath
		private string GetMBSAInstallationPath(string strInstallType)
		{
			String mbsaInstallPath = String.Empty;
			String logLoc = "MBSA is not installed on this machine. If you install MBSA later, you have to restart MWExpertSystem Windows service.";
			try
			{
				mbsaInstallPath = OMRegistryReader.MBSAInstallationPath;
				// Example: an empty path on a fresh install logs the warning and returns empty; on
				// an upgrade the same case returns empty without a warning.
				if ((mbsaInstallPath.Length == 0) && (strInstallType != "UPGRADE"))
				{
					LanritorSetupInstaller.WriteLogEntry(logLoc, EventLogEntryType.Warning);
				}
			}
			catch
			{
				// Any exception from the registry reader, including a null path whose Length
				// throws, also yields an empty path.
				mbsaInstallPath = String.Empty;
				if (strInstallType != "UPGRADE")
				{
					LanritorSetupInstaller.WriteLogEntry(logLoc, EventLogEntryType.Warning);
				}
			}

			return mbsaInstallPath;
		}
		#endregion

		#region SaveVersionInfoToRegistry
		private void SaveVersionInfoToRegistry()
		{
			// Writes the assembly's file version and build number under the product's registry
			// key; a failure is logged and Install continues.
			try
			{
				//Versioning Control
				LANRITOR.Common.Utils.WriteRegistryValue("SOFTWARE\\QuaveNo\\Managed Workplace\\Onsite Manager",
																 "VersionNumber",
																 LANRITOR.Setup.VersioningControl.GetFileVersionNumberFromAssembly());

				LANRITOR.Common.Utils.WriteRegistryValue("SOFTWARE\\QuaveNo\\Managed Workplace\\Onsite Manager",
																"BuildNumber",
																LANRITOR.Setup.VersioningControl.GetFileBuildNumberFromAssembly());
			}
			catch (Exception exc)
			{
				LanritorSetupInstaller.WriteLogEntry("SaveVersionInfoToRegistry() Exception: " + exc.ToString(), EventLogEntryType.Error);
			}
		}
		#endregion

		#region InstallPerformanceCounters
		private void InstallPerformanceCounters()
		{
			try
			{
				//First check and delete if the category exists
				if (PerformanceCounterCategory.Exists("Managed Workplace Thread Pool"))
				{
					// PerformanceCounterCategory.Create throws when the category already exists,
					// so an earlier copy is removed first, which also replaces its counter
					// definitions with the two below.
					PerformanceCounterCategory.Delete("Managed Workplace Thread Pool");
				}

				CounterCreationData objThreadCounters = new CounterCreationData(
					"Number of Threads in the Pool", "Number of Threads in the Pool", PerformanceCounterType.NumberOfItems32);

				CounterCreationData objThreadCounters1 = new CounterCreationData(
					"Number of Threads managed by this Pool", "Number of Threads managed by this Pool", PerformanceCounterType.NumberOfItems32);

				CounterCreationDataCollection colThreadCounterToCreate = new CounterCreationDataCollection();
				colThreadCounterToCreate.Add(objThreadCounters);
				colThreadCounterToCreate.Add(objThreadCounters1);

				// MultiInstance lets each pool report under its own instance name within the
				// category; both counters are plain 32-bit item counts.
				PerformanceCounterCategory.Create("Managed Workplace Thread Pool",
					"Onsite Manager Thread Pool", PerformanceCounterCategoryType.MultiInstance, colThreadCounterToCreate);

				// Any exception anywhere in this method, including this registry write, is logged
				// and Install continues without the counters.
				Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Managed Workplace Thread Pool\Performance", "FileMappingSize", 1310720, RegistryValueKind.DWord);
			}
			catch (Exception exc)
			{
				LanritorSetupInstaller.WriteLogEntry(exc.ToString(), EventLogEntryType.Error);
			}

			return;
		}
		#endregion

		#region UpdateMWExpertSystemConfigFile
		private bool UpdateMWExpertSystemConfigFile(string strLanritorInstallType)
		{
			try
			{
				//Get the currently running file
				Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
				// The config path is the executing assembly's path with .config appended; if that
				// file is missing the method logs and returns false before any change.
				FileInfo config = new FileInfo(thisExe.Location + ".config");

				if (!config.Exists)
				{
					LanritorSetupInstaller.WriteLogEntry("Missing config file.", EventLogEntryType.Error);
					return false;
				}

				string consoleInstallPath = OMRegistryReader.Path;

				// fishForMBSA is true when OMHelpers.IsOML() is false; it selects the SQL client
				// setup (true) or the local MWData.sdf file setup (false) in every switch below.
				Boolean fishForMBSA = !OMHelpers.IsOML();
				string mbsaInstallPath = string.Empty;
				string strConnectionString = OMRegistryReader.ConnectionString;
				if (fishForMBSA)
				{
					mbsaInstallPath = GetMBSAInstallationPath(strLanritorInstallType);

					//Generate Connection String to point to the named instances(SQLExpress) - instead of the default instance(SQL2005)
					try
					{
						SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(strConnectionString);
						string dataSource = builder.DataSource;
						string[] dataSourceNameSplit = dataSource.Split('\\');
						// Only a server\instance data source whose server part is not "." is
						// rewritten. Example: HOST\SQLEXPRESS becomes .\SQLEXPRESS, while HOST
						// alone and .\SQLEXPRESS stay as they are.
						if (dataSourceNameSplit.Length > 1 && !(dataSourceNameSplit[0].Equals(".")))
						{
							builder.DataSource = ".\\" + dataSourceNameSplit[1];
							strConnectionString = builder.ConnectionString;
						}
					}
					catch (Exception exc)
					{
						// A connection string the builder cannot parse is logged and used
						// unchanged.
						LanritorSetupInstaller.WriteLogEntry("UpdateMWExpertSystemConfigFile() SqlConnectionStringBuilder Exception: " + exc.Message, EventLogEntryType.Error);
					}
				}

				XmlDocument doc = new XmlDocument();
				doc.Load(config.FullName);


				// Trimmed so RootPath and the bin path below carry no trailing backslash.
				consoleInstallPath = consoleInstallPath.TrimEnd('\\');

				//6.8 upgrade fix to locate MWData.sdf file in Bin folder.
				string dbFilePathInBin = System.IO.Path.Combine(consoleInstallPath, "bin");
				dbFilePathInBin = System.IO.Path.Combine(dbFilePathInBin, "MWData.sdf");

				string strDataSource = "Data Source={0}";
				// strDataSource points at bin\MWData.sdf under the install path and is the value
				// used for the local-file setup.
				strDataSource = String.Format(strDataSource, dbFilePathInBin);

				// All trailing semicolons are removed before appending, so "a=b;" and "a=b" both
				// give "a=b;initial catalog=MWData;..." with pool sizes 20 to 100 and a 15-second
				// connect timeout.
				strConnectionString = strConnectionString.TrimEnd(';');
				string tempString = strConnectionString + ";initial catalog=MWData;Max Pool Size=100;Min Pool Size=20;Connect Timeout=15;";

				// doc[...] returns null for a missing element, so a config without one of these
				// sections throws and is logged by the outer catch, and nothing is saved because
				// Save is the last step.
				foreach (XmlNode node in doc["configuration"]["connectionStrings"])
				{
					if (node.Name == "add")
					{
						switch (node.Attributes.GetNamedItem("name").Value)
						{
							// MWData and MWDataSql always get opposite setups: one takes the SQL
							// client string, the other the local file with the SqlServerCe
							// provider.
							case "MWData":
								if (!fishForMBSA)
								{
									node.Attributes.GetNamedItem("connectionString").Value = strDataSource;
									node.Attributes.GetNamedItem("providerName").Value = "System.Data.SqlServerCe.3.5.1.50";
								}
								else
								{
									node.Attributes.GetNamedItem("connectionString").Value = tempString;
									node.Attributes.GetNamedItem("providerName").Value = "System.Data.SqlClient";
								}
								break;

							case "MWDataSql":
								if (fishForMBSA)
								{
									node.Attributes.GetNamedItem("connectionString").Value = strDataSource;
									node.Attributes.GetNamedItem("providerName").Value = "System.Data.SqlServerCe.3.5.1.50";
								}
								else
								{
									node.Attributes.GetNamedItem("connectionString").Value = tempString;
									node.Attributes.GetNamedItem("providerName").Value = "System.Data.SqlClient";
								}
								break;
							default:
								break;
						}
					}
				}

				// Server and primary names become this machine's name, and both URL values are
				// cleared to empty.
				foreach (XmlNode node in doc["configuration"]["MW"]["Primary"])
				{
					if (node.Name == "add")
					{
						switch (node.Attributes.GetNamedItem("key").Value)
						{
							case "DataServerName":
								node.Attributes.GetNamedItem("value").Value = Environment.MachineName;
								break;
							case "DataConnectionString":
								if (!fishForMBSA)
								{
									node.Attributes.GetNamedItem("value").Value = strDataSource;
								}
								else
								{
									node.Attributes.GetNamedItem("value").Value = tempString;
								}
								break;
							case "DataConnectionStringSql":
								if (fishForMBSA)
								{
									node.Attributes.GetNamedItem("value").Value = strDataSource;
								}
								else
								{
									node.Attributes.GetNamedItem("value").Value = tempString;
								}
								break;
							case "ServiceCenterURL":
								node.Attributes.GetNamedItem("value").Value = string.Empty;
								break;
							case "AutoUpdateURL":
								node.Attributes.GetNamedItem("value").Value = string.Empty;
								break;
							default:
								break;
						}
					}
				}

				foreach (XmlNode node in doc["configuration"]["MW"]["General"])
				{
					if (node.Name == "add")
					{
						switch (node.Attributes.GetNamedItem("key").Value)
						{
							case "RootPath":
								node.Attributes.GetNamedItem("value").Value = consoleInstallPath;
								break;
							case "PrimaryName":
								node.Attributes.GetNamedItem("value").Value = Environment.MachineName;
								break;
							default:
								break;
						}
					}
				}

				foreach (XmlNode node in doc["configuration"]["MW"]["Checkup"])
				{
					if (node.Name == "add")
					{
						switch (node.Attributes.GetNamedItem("key").Value)
						{
							case "MBSAInstallationPath":
								// Gets the empty string when fishForMBSA is false, since no MBSA
								// lookup happens then.
								node.Attributes.GetNamedItem("value").Value = mbsaInstallPath;
								break;
							default:
								break;
						}
					}
				}

				foreach (XmlNode node in doc["configuration"]["appSettings"])
				{
					if (node.Name == "add")
					{
						switch (node.Attributes.GetNamedItem("key").Value)
						{
							case "DbProviderName":
								if (!fishForMBSA)
								{
									node.Attributes.GetNamedItem("value").Value = "System.Data.SqlServerCe.3.5.1.50";
								}
								else
								{
									node.Attributes.GetNamedItem("value").Value = "System.Data.SqlClient";
								}
								break;
							default:
								break;
						}
					}
				}

				// The Antivirus section is only read in the local-file setup, where its policy
				// schema is set to http; a config lacking it fails only in that setup.
				if (!fishForMBSA)
				{
					foreach (XmlNode node in doc["configuration"]["MW"]["Antivirus"])
					{
						if (node.Name == "add")
						{
							switch (node.Attributes.GetNamedItem("key").Value)
							{
								case "AvPolicyServiceSchema":
									node.Attributes.GetNamedItem("value").Value = "http";
									break;
								default:
									break;
							}
						}
					}
				}

				// Only reached when every section and attribute was found; the whole document is
				// written back in this one Save.
				doc.Save(config.FullName);
			}
			catch (Exception exc)
			{
				LanritorSetupInstaller.WriteLogEntry("UpdateMWExpertSystemConfigFile() Exception: " + exc.Message, EventLogEntryType.Error);
				return false;
			}

			return true;
		}
		#endregion

		#region GetServiceAccountName
		private string GetServiceAccountName()
		{
			string regSubKey = "SYSTEM\\CurrentControlSet\\Services\\MWExpertSystem";
			string svcAccount = string.Empty;

			// Opened read-only; a missing service key yields null and the fallback account name
			// below.
			RegistryKey reg = Registry.LocalMachine.OpenSubKey(regSubKey, false);

			if (reg != null)
			{
				svcAccount = reg.GetValue("ObjectName").ToString();
				reg.Close();
			}
			else
			{
				LanritorSetupInstaller.WriteLogEntry("Failed to get Managed Workplace service account info. - Service is not installed", EventLogEntryType.Warning);
				svcAccount = "MWService";
			}

			return svcAccount;
		}
		#endregion

		#region AddQuotesToImagePathForAnUpgrade
		private void AddQuotesToImagePathForAnUpgrade()
		{
			try
			{
				string imagePathKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\MWExpertSystem";
				string imagePathValue = "ImagePath";

				//return value will be null if the below registry value doesn't exist else it will be either of the below.
				object imagePath = Microsoft.Win32.Registry.GetValue(imagePathKey, imagePathValue, null);


				// Rewritten only when the value exists and is not already quoted, so a second run
				// changes nothing; the new value is the current assembly path in quotes and
				// replaces the old text entirely.
				if (imagePath != null && (!(imagePath.ToString().StartsWith("\""))))
				{
					Microsoft.Win32.Registry.SetValue(imagePathKey, imagePathValue, "\"" + Assembly.GetExecutingAssembly().Location + "\"", RegistryValueKind.String);
				}
			}
			catch (Exception exc)
			{
				LanritorSetupInstaller.WriteLogEntry("Onsite Manager upgrade failed to update ImagePath to MWExpertSystem Windows Service: " + exc.Message, EventLogEntryType.Warning);
			}
		}
		#endregion

		#region GrantEveryoneAccessForFolder
		private void GrantEveryoneAccessForFolder(String strPath)
		{
			// WD is the SDDL alias for the Everyone SID; translating it gives the account name in
			// the system's own language instead of a fixed English name.
			try
			{
				//Create Security Identifier for Everyone account
				System.Security.Principal.SecurityIdentifier everyone = new System.Security.Principal.SecurityIdentifier("WD");
				//Get the account name for the Everyone SID
				System.Security.Principal.NTAccount everyOneAccount = (System.Security.Principal.NTAccount)everyone.Translate(typeof(System.Security.Principal.NTAccount));

				// SetFolderSecurity receives the account name, not the SID; any failure is logged
				// as a warning asking for manual setup, and Install continues.
				SecurityDescriptor.SetFolderSecurity(strPath, everyOneAccount.Value);
			}
			catch (Exception exc)
			{
				string currError = exc.Source.ToString() + " Unable to set security permissions on " + strPath + " for Everyone account Configure the permissions manually, granting read access to Everyone." + exc.Message;

				LanritorSetupInstaller.WriteLogEntry(currError, EventLogEntryType.Warning);
			}	
		}
		#endregion
		#endregion
	}
}
