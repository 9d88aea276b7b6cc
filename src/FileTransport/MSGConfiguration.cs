/*
 * Holds one message-handling configuration entry: a code name, a handler class name, a handler
 * method name and a value string, each freely readable and settable.
 */
namespace Fetch.Common.FileTransport
{
	///<summary>
	/// 消息处理配置单元
	///</summary>
	public class MSGConfiguration
	{
		#region 数据成员定义
		//消息代码名称
		private string codeName;
		//消息处理类全名
		private string className;
		//消息处理方法全名
		private string methodName;
		//消息处理配置参数
		private string msgValue;
		#endregion

		#region 属性定义
		public string CodeName
		{
			get{return this.codeName;}
			set{this.codeName = value;}
		}
		
		public string ClassName
		{
			get{return this.className;}
			set{this.className = value;}
		}
		
		public string MethodName
		{
			get{return this.methodName;}
			set{this.methodName = value;}
		}
		
		public string MsgValue
		{
			get{return this.msgValue;}
			set{this.msgValue = value;}
		}
		#endregion

		#region 构造函数
		/// <summary>
		/// All four values are stored as given, with no null or empty check; MSGConfigurationVector
		/// builds each entry from one row of its CODE table.
		/// </summary>
		public MSGConfiguration( string codeName, string className, string methodName, string msgValue)
		{
			this.codeName = codeName;
			this.className = className;
			this.methodName = methodName;
			this.msgValue = msgValue;
		}
		#endregion
	}
}
