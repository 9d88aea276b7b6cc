/*
 * Loads message-handling entries from an XML file and answers lookups by code name. The
 * constructor calls Load at once, so a missing file or a parse failure surfaces as an exception
 * from construction. Load reads the file into a DataSet, and parse turns each row of its CODE
 * table into an MSGConfiguration appended to configs. getConfiguration and getConfigValue then
 * scan that list.
 */
namespace Fetch.Common.FileTransport
{
    using System;
    using System.IO;
    using System.Data;
	using System.Collections;
	///<summary>
	/// 消息处理配置管理
	///</summary>
	public class MSGConfigurationVector: ConfigurationLoader
	{
        #region 数据成员
        ArrayList configs;
        string xmlPath;
		#endregion

		#region 构造器
		///<summary>
		/// 初始化消息处理配置对象
		///</summary>
		///<param name = "xmlPath">
		///消息处理配置文件通路
		///</param>
		public MSGConfigurationVector( string xmlPath)
		{
            configs = new ArrayList();
			this.xmlPath = xmlPath;
			this.Load();
		}
		#endregion

		#region load
		///<summary>
		///加载配置文件
		///</summary>
		public void Load()
		{	
			// Clearing first means a repeated Load replaces the entries instead of appending a
			// second copy of each.
			if ( configs != null)
				configs.Clear();
		
            if ( File.Exists( xmlPath) == false)
                throw new System.IO.FileNotFoundException( "未找到文件路径:" + xmlPath);
		    DataSet myDS = new DataSet();
		    foreach (DataTable table in myDS.Tables)
		        table.BeginLoadData();
		    myDS.ReadXml( xmlPath);
		    foreach ( DataTable table in myDS.Tables)
		        table.EndLoadData();
			// parse returns false on any exception, including a missing CODE table or column; rows
			// added before the failure stay in configs.
			if ( this.parse( myDS)== false)
				throw new Exception( "消息配置文件解析出错！");
		}
		#endregion
		
		#region 解析配置文件
		///<summary>
		///解析配置文件
		///</summary>
		///<param name = "myDS">
		///消息处理配置DataSet
		///</param>
		private bool parse( DataSet myDS)
		{
		    try
		    {
		        DataTable codeDT = myDS.Tables["CODE"];
		        foreach (DataRow row in codeDT.Rows)
		        {	
		            string codeName = row["NAME"].ToString();
		            string className = row["CLASS"].ToString();
		            string methodName = row["METHOD"].ToString();
		            // CODE_Text is the column DataSet schema inference gives to the text content
		            // of a CODE element that also carries attributes.
		            string msgValue = row["CODE_Text"].ToString();
		            MSGConfiguration config = new MSGConfiguration( codeName, className, methodName, msgValue);
					configs.Add( config);
		        }	
				return true;
		    }
		    catch
		    {	  
		        return false;
			}
		}
		#endregion

		#region 返回配置集合
		///<summary>
		/// 返回配置集合
		///</summary>
		public ArrayList getConfigs()
		{
			return this.configs;
		}
		#endregion

		#region 返回配置对象
		///<summary>
		/// 返回配置对象
		///</summary>
		public object getConfiguration( string codeName)
		{
			// Linear scan with an exact, case-sensitive comparison: when two entries share a code
			// name, the earlier one in file order wins, and no match gives null.
			foreach( MSGConfiguration config in configs)
			{
				if ( config.CodeName == codeName)
					return config;
			}
			return null;
		}

		///<summary>
		/// 返回配置对象值
		///</summary>
		public object getConfigValue( string codeName)
		{
			object config = this.getConfiguration( codeName);
			if ( config != null)
				return ((MSGConfiguration)config).MsgValue;
			return null;
		}
		#endregion
	}
}
