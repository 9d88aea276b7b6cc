namespace Fetch.Common
{
	/// <summary>
	/// Summary description for ICanDisableControl.
	/// </summary>
	public interface ICanDisableControl
	{
		/// <summary>
		/// A single read-write flag; true means the implementer is disabled.
		/// </summary>
		bool Disabled {get;set;}
	}
}
