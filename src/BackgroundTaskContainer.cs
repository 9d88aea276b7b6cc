/*
 * Keeps the latest message, progress percent and finished flag of each background task in three
 * static tables keyed by its Guid; each setter locks only its own table, and a repeated id
 * overwrites the earlier value.
 */
using System;
using System.Collections;

namespace Fetch.Common
{
	/// <summary>
	/// 记录各后台任务最近的消息、进度和完成状态
	/// </summary>
	public class BackgroundTaskContainer
	{
		private static Hashtable messages = new Hashtable();
		private static Hashtable percents = new Hashtable();
		private static Hashtable finished = new Hashtable();

		public static void SetMessage(Guid id, string message)
		{
			lock (messages) messages[id] = message;
		}

		public static void SetPercent(Guid id, int percent)
		{
			lock (percents) percents[id] = percent;
		}

		public static void TaskFinished(Guid id)
		{
			lock (finished) finished[id] = true;
		}
	}
}
