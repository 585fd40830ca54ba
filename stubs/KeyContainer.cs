// Stand-in for the site's cryptographic key container: it logs the key hierarchy it is asked to
// establish.

#region Using Directives

using System;
using System.Reflection;
using LANRITOR.Security.Cryptography;
using log4net;

#endregion

namespace Midalin.MW.OM.Business.Security.Cryptography
{
	public class OnsiteManagerKeyContainer : IKeyHierarchyContainer
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public void EstablishHierarchy(Guid siteGuid)
		{
			logger.InfoFormat("Key hierarchy established for site {0}", siteGuid);
		}
	}
}
