/*
 * Builds client scripts that wait for a chosen page element to finish loading, then either alert a
 * message or open a modal page showing an error. ShowMessage puts the text straight into the
 * script. ShowError stores the text and exception in the page cache under a random key and passes
 * only that key in the modal page's query string. Both scripts poll until the element is ready,
 * retrying every Timeout milliseconds.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Text;
using System.Web.Caching;

namespace Fetch.Common
{
	/// <summary>
	/// WebCommonDialog 的摘要说明。
	/// </summary>
	public class WebCommonDialog
	{
		private System.Web.UI.Page page;
		private string text="";
		private System.Exception ex;
		private int timeout=100;
		private int type=(int)DialogType.Message;
		private string displayPage="";
		private string waitObject="";

		/// <summary>
		/// 停顿的时间
		/// </summary>
		public int Timeout
		{
			set{timeout=value;}
			get{return timeout;}
		}

		/// <summary>
		/// 显示框的类型{1,2}
		/// </summary>
		public int Type		
		{
			set
			{
				// Values outside 1 and 2 are ignored, which keeps type within the two cases
				// DisplayPage handles.
				if(value>=1&&value<=2)
					type=value;
			}
			
			get{return type;}
		}

		/// <summary>
		/// 当显示错误发生时，用于显示错误信息的页面
		/// </summary>
		public string DisplayPage
		{
			set
			{
				displayPage=value;
			}
			get 
			{
				// An empty value falls back to a default page chosen by the current type;
				// ShowMessage and ShowError set type before the script is built.
				if(displayPage=="")
					switch(type)
					{
						case (int)DialogType.Message:
							return "/Common/Dialog/WebDialogMessage.aspx";
						case (int)DialogType.Error:
							return "/Common/Dialog/WebDialogErrorCover.aspx";
					}
				
				return displayPage;
				
			}
		}

		/// <summary>
		/// JavaScript代码中用于检测之的文档对象
		/// </summary>
		public string WaitObject
		{
			set
			{
				waitObject=value;
			}

			get{return waitObject;}

		}

		private string waitObjectString
		{
			get
			{
				// An empty name makes the script wait on the whole document; otherwise it looks
				// the element up through document.all, e.g. "grid1" gives document.all.grid1.
				if(waitObject=="")
					return "document";
				else
					return "document.all."+waitObject;
			}
		}

		private string url
		{
			get
			{
				// Each read caches a new MessageObject, so read this only once per dialog. The
				// entry expires 10 seconds after insertion with no sliding renewal, so the display
				// page must fetch it within that time. Example: rndId 12345 gives "<app
				// path><display page>?CacheId=CommDialogMessage_12345".
				System.Text.StringBuilder sb =new System.Text.StringBuilder();
				sb.Append(page.Request.ApplicationPath);
				sb.Append(DisplayPage);

				Random r = new Random(Guid.NewGuid().GetHashCode());
				int rndId =r.Next();
				MessageObject messageObject =new MessageObject();
				messageObject.Text=text;
				messageObject.Ex=ex;
				page.Cache.Insert("CommDialogMessage_"+rndId.ToString(),messageObject,null,DateTime.Now.AddSeconds(10),TimeSpan.Zero);

				sb.Append("?CacheId=CommDialogMessage_");
				sb.Append(rndId);

				return sb.ToString();
			}
		}

		public WebCommonDialog(Page _page)
		{
			page=_page;
		}

		
		/// <summary>
		/// 显示信息
		/// </summary>
		public void ShowMessage(string msg)
		{
			type=(int)DialogType.Message;
			// Apostrophes become spaces before the text is also escaped for a JavaScript string
			// literal.
			text=msg.Replace("'"," ");

			if(type!=(int)DialogType.Message)
				return;

			StringBuilder sb=new StringBuilder();
			
			sb.Append("<Script>\r\n");
			
			sb.Append("		function WebCommonDialog_Message()\r\n");
			sb.Append("			{\r\n");
			sb.Append("				try{\r\n");
			sb.Append("				var waitObj="+waitObjectString+"; //waitObject\r\n");
			sb.Append("				if(waitObj==null)\r\n");
			sb.Append("				{\r\n");
			sb.Append("						window.setTimeout('WebCommonDialog_Message()',"+Timeout+");\r\n");
			sb.Append("					return;\r\n");
			sb.Append("				}\r\n");
			// Elements that expose no readyState count as ready once they exist.
			sb.Append("				if(waitObj.readyState!=null)\r\n");
			sb.Append("					if(waitObj.readyState!='complete')\r\n");
			sb.Append("					{\r\n");
			sb.Append("						window.setTimeout('WebCommonDialog_Message()',"+Timeout+");\r\n");
			sb.Append("						return;\r\n");
			sb.Append("					}\r\n");
			sb.Append("					alert('"+HttpUtility.JavaScriptStringEncode(text)+"');");
			sb.Append("				}catch(e){alert(e.message);}\r\n");
			sb.Append("			}\r\n");
			
			sb.Append("			WebCommonDialog_Message();\r\n");
			
			sb.Append("</Script>\r\n");
			
			// A fresh Guid in the key registers each call's block separately, so a second call
			// does not replace the first.
			page.RegisterStartupScript("MessageBlock"+Guid.NewGuid().ToString(),sb.ToString());
		}

		/// <summary>
		/// 显示错误
		/// </summary>
		public void ShowError(string msg,System.Exception ex)
		{
			type=(int)DialogType.Error;
			// The message and exception reach the display page through the cache entry made by
			// url, not through the script.
			text=msg;
			this.ex=ex;

			StringBuilder sb=new StringBuilder();
			
			sb.Append("<Script>\r\n");
			
			sb.Append("		function WebCommonDialog_Message()\r\n");
			sb.Append("			{\r\n");
			sb.Append("				try{\r\n");
			sb.Append("				var waitObj="+waitObjectString+"; //waitObject\r\n");
			sb.Append("				if(waitObj==null)\r\n");
			sb.Append("				{\r\n");
			sb.Append("						window.setTimeout('WebCommonDialog_Message()',"+Timeout+");\r\n");
			sb.Append("					return;\r\n");
			sb.Append("				}\r\n");
			sb.Append("				if(waitObj.readyState!=null)\r\n");
			sb.Append("					if(waitObj.readyState!='complete')\r\n");
			sb.Append("					{\r\n");
			sb.Append("						window.setTimeout('WebCommonDialog_Message()',"+Timeout+");\r\n");
			sb.Append("						return;\r\n");
			sb.Append("					}\r\n");
			sb.Append("				window.showModalDialog('"+url+"',null,'"+
				"scroll=no; center: Yes; help: No; resizable: No; status: No;');//url\r\n");
			sb.Append("				}catch(e){alert(e.message);}\r\n");
			sb.Append("			}\r\n");
			
			sb.Append("			WebCommonDialog_Message();\r\n");
			
			sb.Append("</Script>\r\n");
			
			page.RegisterStartupScript("MessageBlock"+Guid.NewGuid().ToString(),sb.ToString());
		}
		

	}

	/// <summary>
	/// MessageObject的摘要说明。
	/// </summary>
	public class MessageObject
	{
		public string Text;
		public Exception Ex;
	}
}
