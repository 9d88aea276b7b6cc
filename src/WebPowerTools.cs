/*
 * Static helpers that register scripts, style links and titles on a page and read UTF-8 query
 * values.
 */
using System;
using System.Web;
using System.Web.UI;

namespace Fetch.Common
{
	/// <summary>
	/// WebPowerTools 的摘要说明。
	/// </summary>
	public class WebPowerTools
	{
		public static string GetQueryStringByUTF8(Page page,string paramName)
		{
			string ret = page.Request.QueryString[paramName];
			if(ret == null)
				return null;
			// Re-encodes the already decoded value with the system default code page, then
			// URL-decodes those bytes as UTF-8, so the raw value is reinterpreted as UTF-8.
			byte[] b =System.Text.Encoding.Default.GetBytes(ret);
			ret =System.Web.HttpUtility.UrlDecode(b,System.Text.Encoding.UTF8);
			return ret;
		}
		public static void RegistRootPath(Page page)
		{
			// The block is registered once per page, so repeated calls from several controls add a
			// single global ApplicationRootPath variable.
			if(!page.IsClientScriptBlockRegistered("ApplicationRootPath"))
			{
				string s = "<script language=\"javascript\">var ApplicationRootPath='"+page.Request.ApplicationPath+"'</script>";
				page.RegisterClientScriptBlock("ApplicationRootPath",s);
			}
		}

		public static void RegistScriptFile(Page page,string fileName)
		{
			// The lowercased file name is the registration key, so names differing only in case
			// are included once.
			if(!page.IsClientScriptBlockRegistered(fileName.ToLower()))
			{
				string s = "<script language=\"javascript\" src=\""+page.Request.ApplicationPath+fileName+"\"></script>";
				page.RegisterClientScriptBlock(fileName.ToLower(),s);
			}
		}
		public static void RegistCssFile(Page page,string fileName)
		{
			if(!page.IsClientScriptBlockRegistered(fileName.ToLower()))
			{
				string s = "<LINK href='"+page.Request.ApplicationPath+fileName+"' rel=stylesheet>";
				page.RegisterClientScriptBlock(fileName.ToLower(),s);
			}
		}

		public static void OfficeFramePage(HttpContext context,object o,string docName)
		{
			string  htmlCode= "<script>window.open('"+context.Request.ApplicationPath+
				"/Common/OfficeFramer.aspx?notmastered=yes&office_document_name="+docName+"&rnd="+Guid.NewGuid()+
				"')</script>";
			// The object reaches OfficeFramer.aspx through the session; the new Guid makes each
			// opened URL distinct.
			context.Session.Add("OfficeFrame",o);	
			context.Response.Write(htmlCode);
		}
		
		public static void SetWindowTitle(Page page,string title)
		{
			page.RegisterStartupScript("SetWindowTitle","<script>document.title='"+title+"'</script>");
		}
	}
}
