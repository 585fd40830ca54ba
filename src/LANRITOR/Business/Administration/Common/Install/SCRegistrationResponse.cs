namespace LANRITOR.Business.Administration.Common.Install
{
	/// <summary>
	/// The Service Center's answer to a registration.
	/// </summary>
	public class SCRegistrationResponse
	{
		public bool Success { get; set; }

		public string[] ErrorMessages { get; set; }
	}
}
