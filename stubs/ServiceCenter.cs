// Stand-in for the Service Center, the server that the service registers with and reports to.
// It keeps the Service Center's records in a DataSet XML file, whose path is appSettings
// ServiceCenterData (relative to the program's folder), created when it is missing:
//   <ServiceCenter>
//     <Agent><AgentGuid/><CustomerGuid/><VarCode/><Version/><OSVersion/><TimeOnAgent/></Agent>
//     <Device><AgentGuid/><DeviceID/><DeviceGuid/></Device>
//     <ErrorLog><Time/><Message/></ErrorLog>
//   </ServiceCenter>

#region Using Directives

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LANRITOR.Business.Administration.Common;
using LANRITOR.Business.Administration.Common.Install;
using Midalin.MW.OM.Business;
using log4net;

#endregion

namespace Midalin.MW.OM.MWExpertSystem.Business.Communication
{
	public class OMAdminProxy : AdminProxy
	{
		public override IOMInstallerServiceV6 GetInstallerService()
		{
			return new OMInstallerService();
		}
	}

	internal class OMInstallerService : IOMInstallerServiceV6
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Refuses an agent without a customer or a VAR code; else adds or updates its record.
		/// </summary>
		public SCRegistrationResponse RegisterAgent(DeviceManager agent)
		{
			List<string> errors = new List<string>();
			if (agent.CustomerGuid == Guid.Empty)
			{
				errors.Add("The customer GUID is empty. ");
			}
			if (string.IsNullOrEmpty(agent.VarCode))
			{
				errors.Add("The VAR code is empty. ");
			}
			if (errors.Count > 0)
			{
				return new SCRegistrationResponse { Success = false, ErrorMessages = errors.ToArray() };
			}

			ServiceCenterData.Update(data =>
			{
				DataTable agents = data.Tables["Agent"];
				DataRow row = agents.Rows.Find(agent.AgentGuid) ?? agents.Rows.Add(agent.AgentGuid);
				row["CustomerGuid"] = agent.CustomerGuid;
				row["VarCode"] = agent.VarCode;
				row["Version"] = agent.Version;
				row["OSVersion"] = agent.OSVersion;
				row["TimeOnAgent"] = agent.TimeOnAgent;
			});
			logger.InfoFormat("Service Center: agent {0} registered for customer {1}", agent.AgentGuid, agent.CustomerGuid);
			return new SCRegistrationResponse { Success = true, ErrorMessages = new string[0] };
		}

		/// <summary>
		/// The DeviceID and DeviceGuid of each device of a registered agent.
		/// </summary>
		public DataSet GetDeviceGuids(Guid omGuid)
		{
			DataSet data = ServiceCenterData.Load();
			if (data.Tables["Agent"].Rows.Find(omGuid) == null)
			{
				throw new InvalidOperationException("The Service Center has no registered agent " + omGuid);
			}

			DataSet result = new DataSet("DeviceGuids");
			DataTable devices = result.Tables.Add("Device");
			devices.Columns.Add("DeviceID", typeof(int));
			devices.Columns.Add("DeviceGuid", typeof(Guid));
			foreach (DataRow row in data.Tables["Device"].Rows)
			{
				if ((Guid)row["AgentGuid"] == omGuid)
				{
					devices.Rows.Add(row["DeviceID"], row["DeviceGuid"]);
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Appends each line it is given to the Service Center's error log.
	/// </summary>
	public class ServiceCenterErrorLogging : TraceListener
	{
		public override void Write(string message)
		{
			WriteLine(message);
		}

		public override void WriteLine(string message)
		{
			ServiceCenterData.Update(data => data.Tables["ErrorLog"].Rows.Add(DateTime.UtcNow, message));
		}
	}

	/// <summary>
	/// The Service Center's records: a typed DataSet read from and saved to the ServiceCenterData file.
	/// </summary>
	internal static class ServiceCenterData
	{
		private static readonly object fileLock = new object();

		private static string FilePath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ServiceCenterData"]); }
		}

		public static DataSet Load()
		{
			lock (fileLock)
			{
				DataSet data = new DataSet("ServiceCenter");
				DataTable agents = data.Tables.Add("Agent");
				agents.Columns.Add("AgentGuid", typeof(Guid));
				agents.Columns.Add("CustomerGuid", typeof(Guid));
				agents.Columns.Add("VarCode", typeof(string));
				agents.Columns.Add("Version", typeof(string));
				agents.Columns.Add("OSVersion", typeof(string));
				agents.Columns.Add("TimeOnAgent", typeof(DateTime));
				agents.PrimaryKey = new DataColumn[] { agents.Columns["AgentGuid"] };

				DataTable devices = data.Tables.Add("Device");
				devices.Columns.Add("AgentGuid", typeof(Guid));
				devices.Columns.Add("DeviceID", typeof(int));
				devices.Columns.Add("DeviceGuid", typeof(Guid));

				DataTable errors = data.Tables.Add("ErrorLog");
				errors.Columns.Add("Time", typeof(DateTime));
				errors.Columns.Add("Message", typeof(string));

				if (File.Exists(FilePath))
				{
					data.ReadXml(FilePath, XmlReadMode.IgnoreSchema);
				}
				else
				{
					data.WriteXml(FilePath);
				}
				return data;
			}
		}

		public static void Update(Action<DataSet> change)
		{
			lock (fileLock)
			{
				DataSet data = Load();
				change(data);
				data.WriteXml(FilePath);
			}
		}
	}
}
