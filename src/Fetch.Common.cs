/*
 * Keeps per-caller Ajax state in a Hashtable that survives between requests. The constructor
 * restores the table from the ASP.NET cache or from a binary .myAjax file, keyed by a GUID that
 * comes either from the request's AjaxKey parameter or from an IMyAjaxBeginCaller. During a
 * request, DOM updates and JavaScript snippets are queued as node elements in an XML document.
 * That document's first element, State, carries a Success, Failure or Error status with Base64
 * messages, and Write sends it through the caller. Save puts the state in the cache for 60 seconds
 * and writes it to disk when the cache drops it. NetUse runs ping.exe and net.exe with a polling
 * timeout to check, open and close connections to remote hosts.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Xml;
using System.Collections.Specialized;
using Fetch.Common.FileTransport;

namespace Fetch.Common
{
	/// <summary>
	/// 异步请求(Ajax)的帮助类
	/// </summary>
	public class MyAjajHelper
	{
		/// <summary>
		/// Holds every value that persists across requests, including helperClientID, helperKeyId
		/// and CallerName; it is null until LoadFromCommandParam or the constructor's begin path
		/// assigns it.
		/// </summary>
		private Hashtable state;
		/// <summary>
		/// Supplies request parameters, the ASP.NET cache, the caller name, the download URL
		/// builder and the output writer for every operation.
		/// </summary>
		[NonSerialized] protected IMyAjaxCaller page;
		/// <summary>
		/// Built in the constructor as a root element whose first child is State; the Set methods
		/// reach State through FirstChild.FirstChild, so nothing may be inserted before root or
		/// before State.
		/// </summary>
		[NonSerialized] private XmlDocument XmlOutput ;

		/// <summary>
		/// 获取或设置Ajax异步请求的回调客户端控件的ID
		/// </summary>
		public string ClientControlID
		{
			get
			{
				// The default "__myAjax" is returned without being stored, so it is not persisted
				// until something sets the property.
				object o = state["helperClientID"];
				if(o==null)
				{
					return "__myAjax"; //默认的客户端Ajax控件名称
				}
				return (string)o;
			}
			set
			{
				state["helperClientID"] = value;
			}
		}

		/// <summary>
		/// 获取或设置Ajax状态存储用的键值
		/// </summary>
		public Guid keyId
		{
			get
			{
				// The first read creates a GUID and stores it in state, so later reads, the cache
				// key and the file name all agree.
				object o = state["helperKeyId"];
				if (o == null)
				{
					o = System.Guid.NewGuid();
					state["helperKeyId"] = o;
				}
				return (System.Guid)o;
			}
			set
			{
				state["helperKeyId"] = value;
			}
		}

		/// <summary>
		/// Gives direct read and write access to the persisted table; the keys helperClientID,
		/// helperKeyId and CallerName are shared with the helper's own properties, and a missing
		/// key reads as null.
		/// </summary>
		public object this[string key]
		{
			get
			{
				return state[key];
			}
			set
			{
				state[key] = value;
			}
		}

		/// <summary>
		/// Folder for the .myAjax state files; the constructor ensures a trailing backslash so file
		/// names can be appended directly.
		/// </summary>
		private string _path = null;
		private MyBase64 base64 =new MyBase64();

		/// <summary>
		/// Stays true when this request starts a fresh table; it is set false when state came from
		/// the AjaxKey parameter or from a saved table whose CallerName matches.
		/// </summary>
		public bool isNew = true;

		public MyAjajHelper(IMyAjaxCaller page, string path)
		{
			//初始化MyAjax帮助类
			this.page = page;
			_path = path;
			// For example, "C:\state" becomes "C:\state\"; a null path throws here.
			if(!_path.EndsWith("\\"))
			{
				_path+="\\";
			}
			
			// State is restored here only when a Command parameter exists, AjaxKey is a GUID and
			// Load finds a saved table.
			this.LoadFromCommandParam(); //从http的发送参数读取AjaxKey并从持久层恢复

			if(state == null)//非Ajax请求处理，参数请求记录不存在
			{
				if( ! ( page is IMyAjaxBeginCaller )) //一般处理只能由IMyAjaxBeginCaller对象执行
				{
					throw new System.ApplicationException("MyAjax发现异常，状态文件读取失败。");
				}
				// A begin caller supplies the key itself: a table already saved under that key is
				// reused, otherwise a fresh one is started under the same key.
				Guid key = ((IMyAjaxBeginCaller)page).AjaxKey;
				state = Load(key);

				if(state == null)
				{
					state = new Hashtable();
					keyId = key;
				}
				else
				{
					if((string)state["CallerName"] != page.CallerName ) //恢复的状态不属于当前调用者
					{
						// A fresh table drops the restored helperKeyId too, which is why keyId is
						// reassigned below in both branches.
						state = new Hashtable();
					}
					else
					{
						isNew = false;
					}
					keyId = key;
				}
				// Recording the caller name lets a later begin with the same key check ownership
				// as above.
				state["CallerName"] = page.CallerName;
			}
			else //参数请求存在了
			{
				isNew = false;
			}

			// A non-empty MyAjaxID parameter overrides the client control ID; because it is stored
			// in state, it persists once the state is saved.
			string cid = this.page.GetCommandParam()["MyAjaxID"];
			if(cid!=null && cid!="")
			{
				this.ClientControlID = cid;
			}

			//开启一次MyAjax操作
			this.XmlOutput = new XmlDocument();
			this.XmlOutput.Load(new StringReader("<root xmlns:bk='urn:samples'></root>" ));
			// State is appended before any node. Its attributes State, Message and Detail are
			// created empty in that order, and SetSuccess, SetFailur and SetError address them by
			// index 0, 1 and 2.
			XmlElement node = this.XmlOutput.CreateElement("State");

			XmlAttribute tempAttr = this.XmlOutput.CreateAttribute("State");
			node.Attributes.Append(tempAttr);
			tempAttr = this.XmlOutput.CreateAttribute("Message");
			node.Attributes.Append(tempAttr);
			tempAttr = this.XmlOutput.CreateAttribute("Detail");
			node.Attributes.Append(tempAttr);

			this.XmlOutput.FirstChild.AppendChild(node);
		}

		public void RemovedCallback(string k, Object v, CacheItemRemovedReason r)
		{
			// Registered by Save: whatever the removal reason, the table leaving the cache is
			// handed to _Save and written to disk.
			this._Save((Hashtable)v);
		}

		public void Save()
		{
			// The key concatenates keyId in its default GUID string form, which matches the
			// "AjaxHelpKey_" + taskId.ToString() lookup in Load. Expiry is absolute at 60 seconds
			// with no sliding window, and Cache.Add keeps an existing entry under the same key
			// instead of replacing it.
			CacheItemRemovedCallback cb = new CacheItemRemovedCallback(RemovedCallback);
			this.page.GetCache().Add("AjaxHelpKey_"+keyId, state, null, System.DateTime.Now.AddSeconds(60), System.TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, cb );
		}
		private void _Save(Hashtable ht)
		{
			// The folder is created on demand, so the first save works even when _path does not
			// exist yet.
			if(!Directory.Exists(_path))
			{
				Directory.CreateDirectory(_path);
			}

			// The file name is taken from the table's own helperKeyId. FileMode.Create truncates
			// an older file with the same key.
			using(FileStream fs = new FileStream(_path+ht["helperKeyId"]+".myAjax",FileMode.Create))
			{
				byte[] byteArray = ToByteArray(ht);
				fs.Write(byteArray, 0, byteArray.Length );
				fs.Close();
				MyAjajHelper.ListKey.Remove(keyId);
			}
		}

		public Hashtable Load(Guid taskId)
		{
            // The cache is checked first; the file is read only when the cache has no entry for
            // this GUID.
            Hashtable o = (Hashtable)page.GetCache()["AjaxHelpKey_" + taskId.ToString()];
            if (o == null)
            {
                try
                {
                    byte[] buffer = null;
                    using (FileStream fs = new FileStream(_path + taskId.ToString() + ".myAjax", FileMode.Open))
                    {
                        buffer = new byte[fs.Length];
                        fs.Read(buffer, 0, buffer.Length);
                        fs.Close();
                        o = FromByteArray(buffer);
                    }
                }
                catch (Exception )
                {
                    // Any failure while opening, reading or deserializing, including a missing
                    // file, yields null, which every caller treats as no saved state.
                    return null;
                }
            }
            else
            {
                return o;
            }
            return o;
		}
        public void Remove()
        {
            // Clears the cached copy and the state file for this instance's keyId.
            page.GetCache().Remove("AjaxHelpKey_" + keyId.ToString());
            File.Delete(_path + keyId.ToString() + ".myAjax");
        }
		protected virtual byte[] ToByteArray(Hashtable state)
		{
			// Serializes the whole table, so every value stored through the indexer must be
			// serializable or Serialize throws; the method is virtual, so a subclass may change
			// the format as long as FromByteArray reads it back.
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			formatter.Serialize(ms, state);
			byte[] serializedBytes;
			serializedBytes = ms.GetBuffer();
			return serializedBytes;
		}
		protected virtual Hashtable FromByteArray(byte[] serializedObj)
		{
			MemoryStream ms = new MemoryStream( serializedObj );
			BinaryFormatter formatter = new BinaryFormatter();
			// The cast throws if the bytes hold something other than a Hashtable, and Load turns
			// that into null.
			Hashtable obj = (Hashtable)formatter.Deserialize(ms);
			return obj;
		}


		public void PutControl(System.Web.UI.Control control)
		{
			StringWriter sw1=new StringWriter();		
			HtmlTextWriter hw1=new HtmlTextWriter(sw1);		
			// The control is rendered to an HTML string and queued under its ID with mode
			// "control".
			control.RenderControl(hw1);
			this.AddXmlItem(control.ID, "control", sw1.ToString() );
		}
		public void AddControl(string parent, System.Web.UI.Control control)
		{
			StringBuilder sb11 =new StringBuilder();
			StringWriter sw1=new StringWriter(sb11);		
			HtmlTextWriter hw1=new HtmlTextWriter(sw1);		
			control.RenderControl(hw1);
			// Rendered the same way as PutControl, but the node targets the given parent ID with
			// mode "addControl".
			this.AddXmlItem(parent, "addControl", sb11.ToString() );
		}
		public void PutInnerHTML(string id, string value)
		{
			// These wrappers queue a value for the element with the given id; only the mode string
			// differs: innerHTML, innerText, value or innerXML.
			this.AddXmlItem(id, "innerHTML", value );
		}
		public void PutInnerText(string id, string value)
		{
			this.AddXmlItem(id, "innerText", value );
		}
		public void PutValue(string id, string value)
		{
			this.AddXmlItem(id, "value", value );
		}
		public void PutXml(string id, string value)
		{
			this.AddXmlItem(id, "innerXML", value );
		}

		public void PutScript(string script)
		{
			// Every script node uses target "script", and snippets appear in the XML in call
			// order.
			this.AddXmlItem("script", "script", script );
		}

		public void PutControlTip(string id, string tip)
		{
			string temp="";
			// The id and tip go as is into single-quoted JavaScript literals, so they must not
			// contain a quote. The null test and try/catch make the snippet do nothing when the
			// element is missing.
			temp="try{if(document.all('"+id+"')!=null)document.all('"+id+"').title='"+tip+"';}catch(e){}";
			this.AddXmlItem("script", "script", temp );
		}
		public void HideControl(string id)
		{
			//隐藏控件(设置display为none)
			string temp="";
			// display 'none' removes the element from layout, while HideControl2's visibility
			// 'hidden' keeps its space.
			temp="try{if(document.all('"+id+"')!=null)document.all('"+id+"').style.display='none';}catch(e){}";
			this.AddXmlItem("script", "script", temp );
		}
		public void HideControl2(string id)
		{
			//使控件不可见
			string temp="";
			temp="try{if(document.all('"+id+"')!=null)document.all('"+id+"').style.visibility='hidden';}catch(e){}";
			this.AddXmlItem("script", "script", temp );
		}
		public void ShowControl(string id, string mode)
		{
			string temp="";
			// mode is written directly into style.display, for example 'block' or 'inline'.
			temp="try{if(document.all('"+id+"')!=null)document.all('"+id+"').style.display='"+mode+"';}catch(e){}";
			this.AddXmlItem("script", "script", temp );
		}
		public void ShowControl2(string id)
		{
			string temp="";
			temp="try{if(document.all('"+id+"')!=null)document.all('"+id+"').style.visibility='visible';}catch(e){}";
			this.AddXmlItem("script", "script", temp );
		}

		//文件下载功能（将下载的url发送到客户端执行，以隐藏iframe方式进行下载）
		private int fileCnt=0;
		public void PutFile(string putfile, string fileName)
		{
			// The counter grows on every call, even when the file is missing, so each download
			// gets its own hidden iframe id such as ifr_myajax1, then ifr_myajax2.
			fileCnt++;
            if ( File.Exists(putfile) )
			{
                string targeturl = page.FileDownloadUrl(putfile, fileName);
				string str1 = "";
				// The iframe is inserted only if no element with that id exists, then its src is
				// set to the URL from page.FileDownloadUrl.
				str1 += "if(document.all('ifr_myajax"+fileCnt+"')==null){window.document.body.insertAdjacentHTML('afterBegin', \"<iframe id='ifr_myajax"+fileCnt+"' src='about:blank' style='visibility:hidden'></iframe>\")}";
				str1 += "document.all('ifr_myajax"+fileCnt+"').src='"+targeturl+"'";
				this.AddXmlItem("script","script",str1);
			}
		}
		public void EnableControl(string id)
		{
			// These snippets set the disabled flag, and an error from a missing element is
			// swallowed.
			this.AddXmlItem("script","script","try{document.all('"+id+"').disabled=false;}catch(e){}");
		}
		public void DisableControl(string id)
		{
			this.AddXmlItem("script","script","try{document.all('"+id+"').disabled=true;}catch(e){}");
		}

		public void OpenDialog(string url, string argument, string feature, string caller, string returnCommand, string wait)
		{
			string temp="var ret;ret = window.showModalDialog('"+url+"' ,'"+argument+"','"+feature+"');";
			// Only a non-empty caller gets the follow-up call; a null dialog result is turned into
			// '' and passed to caller.Command with returnCommand and wait.
			if(caller !="")
			{
				temp = temp+"if(ret==null)ret='';"+caller+".Command('"+returnCommand+"',ret,'"+wait+"');";
			}
			this.PutScript(temp);
		}
		public void OpenWindow(string url)
		{
			string temp="window.open('"+url+"');";
			this.PutScript(temp);
		}

		public void ShowMessage(string msg, string caller, string returnCommand, string wait)
		{
			// Only msg is escaped. window.alert returns undefined, which equals null, so ret
			// becomes '' and caller.Command runs once the alert is closed.
			string temp = "var ret=window.alert('"+HttpUtility.JavaScriptStringEncode(msg)+"');if(ret==null)ret='';"+caller+".Command('"+returnCommand+"',ret,'"+wait+"');";
			this.PutScript(temp);			
		}
		public void Confirm(string msg, string caller, string returnCommand, string wait)
		{
			// Doubled braces in the format string produce literal braces for the else block; the
			// answer reaches Command as the string 'true' or 'false'.
			string cmd="if(window.confirm('{0}')){1}.Command('{2}','true','{3}');else{{{1}.Command('{2}','false','{3}');}}";
			this.PutScript (string.Format(cmd, HttpUtility.JavaScriptStringEncode(msg), caller, returnCommand, wait));
		}
		public void InputBox(string msg, string defaultValue, string caller, string returnCommand, string wait)
		{
			// prompt gives null on cancel, and unlike ShowMessage that null is passed on to
			// Command unchanged.
			string temp = "var ret= window.prompt('{0}','{1}');{2}.Command('{3}',ret,'{4}');";
			this.PutScript (string.Format(temp, HttpUtility.JavaScriptStringEncode(msg), HttpUtility.JavaScriptStringEncode(defaultValue), caller, returnCommand, wait));
		}

		//XML输出操作
		private void AddXmlItem(string target, string mode, string value)
		{
			// Each item becomes a node element with target and mode attributes and a CDATA body,
			// appended at the end of root.
			XmlElement node = this.XmlOutput.CreateElement("node");

			XmlAttribute targetAttr = this.XmlOutput.CreateAttribute("target");
			targetAttr.Value = target;
			node.Attributes.Append(targetAttr);

			XmlAttribute modeAttr = this.XmlOutput.CreateAttribute("mode");
			modeAttr.Value = mode;
			node.Attributes.Append(modeAttr);

			// Every "--" is stored as "&-;&-;", for example "a--b" becomes "a&-;&-;b"; a null
			// value throws here.
			value = value.Replace("--", "&-;&-;");
			node.AppendChild(this.XmlOutput.CreateCDataSection(value));

			this.XmlOutput.FirstChild.AppendChild(node);
		}

		public void SetSuccess()
		{
			// Only the status attribute changes; Message and Detail keep any earlier values.
			this.XmlOutput.FirstChild.FirstChild.Attributes[0].Value = "Success";
		}
		public void SetFailur(string errMsg) 
		{
			this.XmlOutput.FirstChild.FirstChild.Attributes[0].Value = "Failure";
			// The message is Base64 of its UTF-8 bytes, for example "ok" becomes "b2s=".
			string methodResult = base64.base64Encode(errMsg);
			this.XmlOutput.FirstChild.FirstChild.Attributes[1].Value = methodResult;
		}
		public void SetError(string errMsg, string detailMsg)
		{
			// All three State attributes are filled: the status Error, the Base64 message and the
			// Base64 detail.
			this.XmlOutput.FirstChild.FirstChild.Attributes[0].Value = "Error";

			string st = base64.base64Encode(errMsg);
			this.XmlOutput.FirstChild.FirstChild.Attributes[1].Value = st;

			st = base64.base64Encode(detailMsg);
			this.XmlOutput.FirstChild.FirstChild.Attributes[2].Value = st;
		}

		//输出ajax操作结果的xml
		public void Write()
		{
			// Sends the whole document as one string; anything queued after this call is sent only
			// if Write is called again.
			this.page.Write(XmlOutput.OuterXml);
		}

		//解析客户端提交的参数信息
		public string GetCommandParam()
		{
			// The local name shadows the field, so the decoder is reached through this.base64. A
			// missing Parameter yields "", and malformed Base64 throws from base64Decode.
			string base64 = this.page.GetCommandParam()["Parameter"];
			if(base64 == null)
				return "";
			// Only '-' is mapped back to '+', for example "a-b=" becomes "a+b=" before decoding.
			base64 = base64.Replace("-","+");
			return this.base64.base64Decode(base64);
		}

		//初始化用户状态信息
		private bool LoadFromCommandParam()
		{
			Guid key;
			// Returns true only when Command is non-empty, AjaxKey passes PowerTools.IsGuidString
			// and Load finds a table; only then is the command handed to page.SetCommand.
			string cmd = this.page.GetCommandParam()["Command"];
			string cid2 = this.page.GetCommandParam()["AjaxKey"];
			

			try
			{
				if(cmd==null || cmd=="") //没有命令时不恢复状态
					return false;

				if(PowerTools.IsGuidString(cid2))
				{
					key = new Guid(cid2);
				}
				else
				{
					return false;
				}

				state = Load(key);
				if(state != null)
				{
					this.page.SetCommand(cmd);
				}
				return state!= null;
			}
			catch(Exception)
			{
				throw;
			}
		}



        /// <summary>
        /// Static, so one table is shared by every helper in the process; _Save removes the saved
        /// key from it.
        /// </summary>
        private static Hashtable ListKey = new Hashtable();

		/// <summary>
		/// Converts between strings and Base64 of their UTF-8 bytes; any failure is rethrown as a
		/// plain Exception whose message joins the method name and the inner message.
		/// </summary>
		public class MyBase64
		{
			public MyBase64()
			{
			}
				
			public string base64Encode(string data)
			{
				try
				{
					byte[] byteArray = new byte[data.Length];
					byteArray = System.Text.Encoding.UTF8.GetBytes(data);
					string encodedString = Convert.ToBase64String(byteArray);
					return encodedString;
				}
				catch (Exception ee)
				{
					throw new Exception("Error in base64Encode" + ee.Message);
				}
			}

			public string base64Decode(string data)
			{
				try
				{
                    UTF8Encoding encoder = new UTF8Encoding();
					System.Text.Decoder utf8Decode = encoder.GetDecoder();
					byte[] todecode_byte = Convert.FromBase64String(data);
					// Counting characters first sizes the array exactly, for example "b2s=" gives
					// 2 bytes and 2 characters, "ok".
					int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
					char[] decoded_char = new char[charCount];
					utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length,decoded_char, 0);
					string result = new String(decoded_char);
					return result;	
				}
				catch (Exception ee)
				{
					throw new Exception("Error in base64Decode" + ee.Message);
				}
			}
		}
	}

	/// <summary>
	/// Host that can begin a session by supplying the GUID under which state is created or resumed
	/// when the request carries no restorable AjaxKey.
	/// </summary>
	public interface IMyAjaxBeginCaller : IMyAjaxCaller
	{
		System.Guid AjaxKey
		{
			get;
		}
	}

	/// <summary>
	/// Everything the helper needs from its host: a name used to check state ownership, a download
	/// URL builder, an output writer, the cache, request parameters and a way to pass on the
	/// restored command.
	/// </summary>
	public interface IMyAjaxCaller
	{
		string CallerName
		{
			get;
		}
		string FileDownloadUrl(string srcfile, string fname);
		void Write(string xml);
		Cache GetCache();
		NameValueCollection GetCommandParam();
		void SetCommand(string cmd);
	}
}

namespace Fetch.Common
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Checks and manages network connections to remote hosts
    /// </summary>
    public class NetUse
    {
        public NetUse()
        {
        }


        /// <summary>
        /// Runs the external command 'ping'
        /// </summary>
        /// <param name="remoteHost"></param>
        /// <param name="waittime"></param>
        /// <returns></returns>
        public static bool Ping(string remoteHost,int waittime)
        {
            // Runs "ping -n 1" with the quoted host and polls every 500 ms. For example, a
            // waittime of 2000 allows four waits before timing out. The result is true only if the
            // output contains "(0% loss)".
            bool pingresult=false;
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            try
            {
                p.StartInfo.FileName = "ping.exe";
                p.StartInfo.Arguments = "-n 1 " + QuoteArgument(remoteHost);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.StandardInput.Close();
                int k = 0;
                while (!p.HasExited)
                {
                    p.WaitForExit(500);
                    k = k + 500;
                    if (k >= waittime) 
                    {
                        pingresult=false;
                        // The timeout is thrown inside the try, so the catch wraps it again and
                        // the caller gets an exception, not false.
                        throw new Exception("连接服务器超时！请联系管理员！P");
                    }
                }
                string strRst = p.StandardOutput.ReadToEnd();
                if (strRst.IndexOf("(0% loss)") != -1) 
                {
                    pingresult=true;
                }
                p.StandardOutput.Close();
            }
            catch (Exception ee) 
            {
                throw new Exception("尝试连接服务器出现错误！请联系管理员！P"+ee.Message);                           
            }
            finally
            {
                // Errors from Close and Dispose are ignored so they cannot replace the result or
                // the exception already thrown.
                try 
                {
                    p.Close();
                    p.Dispose();
                }
                catch{}	
            }
            return pingresult;
        }
        /// <summary>
        /// Runs the external command 'net use'
        /// </summary>
        /// <param name="remoteHost"></param>
        /// <param name="userName"></param>
        /// <param name="passWord"></param>
        /// <param name="waittime"></param>
        /// <returns></returns>
        public static bool Connect(string remoteHost,string userName,string passWord,int waittime)
        {
            // An unreachable host returns false without running net.exe, but a ping timeout still
            // throws.
            if (!Ping(remoteHost,waittime)) 
            {
                return false;
            }
           
            bool connectresult=true;
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            try
            {
                p.StartInfo.FileName = "net.exe";
                // For host srv, password p and user u the arguments are: use "\\srv" "p"
                // /user:"u".
                p.StartInfo.Arguments = "use " + QuoteArgument("\\\\" + remoteHost) + " " + QuoteArgument(passWord) + " /user:" + QuoteArgument(userName);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.StandardInput.Close();
                int k = 0;
                while (!p.HasExited)
                {
                    p.WaitForExit(1000);
                    k = k + 1000;
                    if (k >= waittime) 
                    {
                        connectresult=false;
                        throw new Exception("连接服务器超时！请联系管理员！C");
                    }
                }
                string strRst = p.StandardError.ReadToEnd();
                // Any text on standard error counts as failure, even when net.exe exits on its
                // own.
                if (strRst != "") 
                {
                    connectresult=false;
                }
                p.StandardError.Close();
            }
            catch (Exception ee) 
            {
                throw new Exception("尝试连接服务器出现错误！请联系管理员！C"+ee.Message);                           
            }
            finally
            {
                try 
                {
                    p.Close();
                    p.Dispose();
                }
                catch{}	
            }
            return connectresult;
        }
        /// <summary>
        /// Runs the external command 'net use /del'
        /// </summary>
        /// <param name="remoteHost"></param>
        /// <param name="waittime"></param>
        public static void DelConnection(string remoteHost,int waittime)
        {
            // When the ping fails the method returns silently, and the outcome of "net use /del"
            // is not reported to the caller.
            if (!Ping(remoteHost,waittime)) 
            {
                return;
            }
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            try
            {
                p.StartInfo.FileName = "net.exe";
                p.StartInfo.Arguments = "use " + QuoteArgument("\\\\" + remoteHost) + " /del";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.StandardInput.Close();
                int k = 0;
                while (!p.HasExited)
                {
                    p.WaitForExit(1000);
                    k = k + 1000;
                    if (k >= waittime) 
                    {
                        throw new Exception("连接服务器超时！请联系管理员！D");
                    }
                }
                string strRst = p.StandardError.ReadToEnd();
                p.StandardError.Close();
            }
            catch (Exception ee) 
            {
                throw new Exception("尝试连接服务器出现错误！请联系管理员！D"+ee.Message);                           
            }
            finally
            {
                try 
                {
                    p.Close();
                    p.Dispose();
                }
                catch{}	
            }
        }

        // Quotes a value as a single command line argument
        private static string QuoteArgument(string value)
        {
            // Builds one argument under the Windows command-line rules: quotes are escaped, and
            // backslashes are doubled only before a quote or the closing quote. For example, a"b
            // becomes "a\"b", and C:\dir\ becomes "C:\dir\\". A null value becomes "".
            if (value == null)
            {
                value = "";
            }
            StringBuilder sb = new StringBuilder("\"");
            int slashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    slashes++;
                    continue;
                }
                if (ch == '"')
                {
                    sb.Append('\\', slashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', slashes);
                }
                slashes = 0;
                sb.Append(ch);
            }
            sb.Append('\\', slashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }

    //
    //  Styles for AddConnection
    //
    public enum ConnectionOption
    {
        /// <summary>
        /// Each member is a distinct bit, so values can be combined with bitwise OR.
        /// </summary>
        CONNECT_INTERACTIVE = 0x00000008,
        CONNECT_PROMPT = 0x00000010,
        CONNECT_REDIRECT = 0x00000080,
        CONNECT_UPDATE_PROFILE = 0x00000001,
        CONNECT_COMMANDLINE = 0x00000800,
        CONNECT_CMD_SAVECRED = 0x00001000
    }


    //
    // Styles for CancelConnection
    //
    public enum ConnectionType
    {
        CONNECT_DONT_UPDATE_PROFILE = 0x00000000,
        CONNECT_UPDATE_PROFILE = 0x00000001,
        CONNECT_UPDATE_RECENT = 0x00000002,
        CONNECT_TEMPORARY = 0x00000004,
        CONNECT_INTERACTIVE = 0x00000008,
        CONNECT_PROMPT = 0x00000010,
        CONNECT_NEED_DRIVE = 0x00000020,
        CONNECT_REFCOUNT = 0x00000040,
        CONNECT_REDIRECT = 0x00000080,
        CONNECT_LOCALDRIVE = 0x00000100,
        CONNECT_CURRENT_MEDIA = 0x00000200,
        CONNECT_DEFERRED = 0x00000400,
        /// <summary>
        /// unchecked is needed because 0xFF000000 exceeds int.MaxValue; the cast keeps the bit
        /// pattern as a negative int.
        /// </summary>
        CONNECT_RESERVED = unchecked((int)0xFF000000)
    }


    //
    // Structures for resource enumeration
    //
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct NetResource
    {
        /// <summary>
        /// Sequential layout keeps the field order for native marshaling, and CharSet.Auto picks
        /// the platform's default string encoding for the four string fields.
        /// </summary>
        public ResourceEnumerationScope dwScope;
        public ResourceType            dwType;
        public ResourceDisplayType     dwDisplayType;
        public ResourceUsage           dwUsage;
        public string lpLocalName;
        public string lpRemoteName;
        public string lpComment;
        public string lpProvider;
    }

    public enum ResourceDisplayType
    {
        RESOURCEDISPLAYTYPE_DOMAIN      = 0x00000001,
        RESOURCEDISPLAYTYPE_SERVER      = 0x00000002,
        RESOURCEDISPLAYTYPE_SHARE       = 0x00000003,
        RESOURCEDISPLAYTYPE_GENERIC     = 0x00000000
    }

    public enum ResourceEnumerationScope
    {
        /// <summary>
        /// These scopes are consecutive values, not bits, so they are not meant to be combined.
        /// </summary>
        RESOURCE_CONNECTED              = 0x00000001,
        RESOURCE_GLOBALNET              = 0x00000002,
        RESOURCE_REMEMBERED             = 0x00000003,
    }
    public enum ResourceType
    {
        RESOURCETYPE_ANY                = 0x00000000,
        RESOURCETYPE_DISK               = 0x00000001,
        RESOURCETYPE_PRINT              = 0x00000002,
    }

    public enum ResourceUsage
    {
        RESOURCEUSAGE_CONNECTABLE       = 0x00000001,
        RESOURCEUSAGE_CONTAINER         = 0x00000002
    }

    // Error codes returned from the WNetAddConnection2 API method
    public enum WNetAddConnection2ReturnCode
    {
        /// <summary>
        /// Members are not in numeric order, so a returned code must be matched by value, not by
        /// position.
        /// </summary>
        NO_ERROR = 0,
        ERROR_ACCESS_DENIED = 5,
        ERROR_ALREADY_ASSIGNED = 85,
        ERROR_BAD_DEV_TYPE = 66,
        ERROR_BAD_DEVICE = 1200,
        ERROR_BAD_NET_NAME = 67,
        ERROR_BAD_PROFILE = 1206,
        ERROR_BAD_PROVIDER = 1204,
        ERROR_BUSY = 170,
        ERROR_CANCELLED = 1223,
        ERROR_CANNOT_OPEN_PROFILE = 1205,
        ERROR_DEVICE_ALREADY_REMEMBERED = 1202,
        ERROR_EXTENDED_ERROR = 1208,
        ERROR_INVALID_PASSWORD = 86,
        ERROR_NO_NET_OR_BAD_PATH = 1203,
        ERROR_NO_NETWORK = 1222
    }

    // Error codes returned from the WNetCancelConnection2 API method
    public enum WNetCancelConnection2ReturnCode
    {
        NO_ERROR = 0,
        ERROR_BAD_PROFILE = 1206,
        ERROR_CANNOT_OPEN_PROFILE = 1205,
        ERROR_DEVICE_IN_USE = 2404,
        ERROR_EXTENDED_ERROR = 1208,
        ERROR_NOT_CONNECTED = 2250,
        ERROR_OPEN_FILES = 2401
    }
}
