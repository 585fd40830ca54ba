#region Using Directives

using System;
using System.Data;
using Midalin.MW.OM.Business;

#endregion

namespace LANRITOR.Business.Administration.Common.Install
{
	/// <summary>
	/// The Service Center's installer service: agent registration and the device GUIDs it keeps.
	/// </summary>
	public interface IOMInstallerServiceV6
	{
		SCRegistrationResponse RegisterAgent(DeviceManager agent);

		/// <summary>
		/// A table of DeviceID and DeviceGuid for the devices of the agent omGuid.
		/// </summary>
		DataSet GetDeviceGuids(Guid omGuid);
	}
}
