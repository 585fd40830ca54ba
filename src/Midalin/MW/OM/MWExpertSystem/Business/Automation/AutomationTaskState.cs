namespace Midalin.MW.OM.MWExpertSystem.Business.Automation
{
	/// <summary>
	/// How an automation task ended.
	/// </summary>
	public enum AutomationTaskState
	{
		Ok,
		Failed
	}
}
