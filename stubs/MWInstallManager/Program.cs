// Stand-in for the MWInstallManager program, which the service starts as
// "MWInstallManager.exe OMSilentRegistration" while it is not registered. It registers the agent
// with the customer and VAR of appSettings CustomerGuid and VarDomainName, and exits 0 on success,
// else 1.

#region Using Directives

using System;
using System.Configuration;
using LANRITOR.DataAccess.Sql;

#endregion

namespace MWInstallManager
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 0 || args[0] != "OMSilentRegistration")
			{
				Console.Error.WriteLine("Usage: MWInstallManager.exe OMSilentRegistration");
				return 1;
			}

			ConnectionStringSettings mwData = ConfigurationManager.ConnectionStrings["MWData"];
			string providerName = string.IsNullOrEmpty(mwData.ProviderName) ? "System.Data.SqlClient" : mwData.ProviderName;
			ConnectionStringProvider.CurrentProvider = new DefaultConnectionStringProvider(mwData.ConnectionString, providerName);

			bool registered = new MWExpertSystem.Main().RegisterWithServiceCenter(
				new Guid(ConfigurationManager.AppSettings["CustomerGuid"]),
				ConfigurationManager.AppSettings["VarDomainName"],
				typeof(MWExpertSystem.Main).Assembly.GetName().Version);
			return registered ? 0 : 1;
		}
	}
}
