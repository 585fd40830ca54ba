namespace Midalin.MW.OM.Business.Common
{
	/// <summary>
	/// The error codes that OMLogger entries carry.
	/// </summary>
	public static class MWErrorCode
	{
		/// <summary>
		/// An exception that ends or endangers the MWExpertSystem process.
		/// </summary>
		public const int OMProcessFatalBaseId = 1000;
	}
}
