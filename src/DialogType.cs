namespace Fetch.Common
{
	/// <summary>
	/// DialogType 的摘要说明。
	/// </summary>
	public enum DialogType
	{
		/// <summary>
		/// Values 1 and 2 are the only ones WebCommonDialog.Type accepts.
		/// </summary>
		Message=1,
		Error	=2,
	}
}
