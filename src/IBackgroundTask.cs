using System;

namespace Fetch.Common
{
	/// <summary>
	/// Summary description for IBackgroundTask.
	/// </summary>
	public interface IBackgroundTask
	{
		void Run();
		/// <summary>
		/// ZipFile reports progress and completion to BackgroundTaskContainer under this ID.
		/// </summary>
		Guid BackgroundTaskID{	get;set;}
	}
}
