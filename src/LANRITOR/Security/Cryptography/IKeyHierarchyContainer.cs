#region Using Directives

using System;

#endregion

namespace LANRITOR.Security.Cryptography
{
	/// <summary>
	/// Holds the keys of a site, derived from the site's GUID.
	/// </summary>
	public interface IKeyHierarchyContainer
	{
		void EstablishHierarchy(Guid siteGuid);
	}
}
