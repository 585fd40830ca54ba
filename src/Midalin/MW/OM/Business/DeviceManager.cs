#region Using Directives

using System;

#endregion

namespace Midalin.MW.OM.Business
{
	public enum OMLType
	{
		Workstation
	}

	/// <summary>
	/// The agent as it registers with the Service Center.
	/// </summary>
	public class DeviceManager
	{
		public Guid AgentGuid { get; set; }

		public Guid CustomerGuid { get; set; }

		public int MWExpertSystemPort { get; set; }

		public OMLType OMLType { get; set; }

		public string OSVersion { get; set; }

		public DateTime TimeOnAgent { get; set; }

		public string VarCode { get; set; }

		public string Version { get; set; }
	}
}
