/*
 * Supplies the code-behind classes that the test pages inherit. Each class drives one helper from
 * OnLoad and writes name=value; markers for the tests to match. The dialog and tools pages leave
 * cache or session entries that ErrorCoverPage and OfficeFramerPage read back on a second request.
 * ViewStatePage keeps view state of a requested size. The two Ajax pages act as callers of
 * MyAjajHelper and differ only in whether they supply an AjaxKey for beginning new state.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web.Caching;
using System.Web.UI;

namespace Fetch.Common.Tests
{
    // The caller's side of the web page helpers: the pages of WebPages/ inherit these

    public class DialogPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            WebCommonDialog dialog = new WebCommonDialog(this);
            // The default text contains an apostrophe, which the test expects to be made harmless
            // inside the generated alert script.
            if (Request["kind"] == "error")
                dialog.ShowError("保存失败", new InvalidOperationException("磁盘已满"));
            else
                dialog.ShowMessage(Request["msg"] ?? "It's saved");
        }
    }

    // The error page that WebCommonDialog.ShowError opens
    public class ErrorCoverPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // CacheId comes from the dialog's script URL, and the entry has to be still in the
            // cache when this page loads.
            MessageObject message = (MessageObject)Cache[Request["CacheId"]];
            Response.Write("text=" + message.Text + ";error=" + message.Ex.Message + ";");
        }
    }

    public class ToolsPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Response.Write("name=" + WebPowerTools.GetQueryStringByUTF8(this, "name") + ";");
            // Every registration runs twice so that the test can check that each block is written
            // only once.
            for (int i = 0; i < 2; i++)
            {
                WebPowerTools.RegistRootPath(this);
                WebPowerTools.RegistScriptFile(this, "/js/Common.js");
                WebPowerTools.RegistCssFile(this, "/css/Salary.css");
            }
            WebPowerTools.SetWindowTitle(this, "工资查询");
            // The frame is opened only when office is in the query; the content given here is what
            // OfficeFramerPage later reads from the session under OfficeFrame.
            if (Request["office"] != null)
                WebPowerTools.OfficeFramePage(Context, "工资表内容", "pay.xls");
        }
    }

    // The page that WebPowerTools.OfficeFramePage opens
    public class OfficeFramerPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The session entry exists only if the tools request's cookie was sent back with this
            // request.
            Response.Write("document=" + Request["office_document_name"] + ";frame=" + Session["OfficeFrame"] + ";");
        }
    }

    // Keeps a view state of the size that the query asks for, and shows its length on postback
    public class ViewStatePage : ViewStateToFilePage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The first load fills the view state with size 'x' characters. A postback reports the
            // restored length, so 40000 shows that nothing was lost on the trip through the file.
            if (IsPostBack)
                Response.Write("restored=" + ((string)ViewState["data"]).Length + ";");
            else
                ViewState["data"] = new string('x', int.Parse(Request["size"]));
        }
    }

    // A plain Ajax caller: it may only continue state that exists
    public class AjaxCallerPage : Page, IMyAjaxCaller
    {
        /// <summary>
        /// Filled through SetCommand, and stays empty when the request carries no command.
        /// </summary>
        private string command = "";

        public string CallerName
        {
            get { return "AjaxPage"; }
        }

        public string FileDownloadUrl(string srcfile, string fname)
        {
            return "Download.aspx?name=" + fname;
        }

        public void Write(string xml)
        {
            Response.Write(xml);
        }

        public Cache GetCache()
        {
            return Cache;
        }

        public NameValueCollection GetCommandParam()
        {
            // The helper reads its arguments, such as Command and Parameter, from the query
            // string.
            return Request.QueryString;
        }

        public void SetCommand(string cmd)
        {
            command = cmd;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Removes the cached entry named after the key, without building a helper, so that the
            // test can show that state survives eviction.
            if (Request["evict"] != null)
            {
                Cache.Remove("AjaxHelpKey_" + Request["AjaxKey"]);
                return;
            }
            MyAjajHelper helper = new MyAjajHelper(this, Path.Combine(Request.PhysicalApplicationPath, "ajax"));
            // The summary line comes before any helper output so that tests can match it as a
            // prefix; pay stays empty until state saved by an earlier request is loaded.
            Response.Write("isNew=" + helper.isNew + ";command=" + command + ";param=" + helper.GetCommandParam() + ";pay=" + helper["pay"] + ";client=" + helper.ClientControlID + ";");
            // A request that carries a command only reports the state; a request without one saves
            // pay and writes the full set of client actions.
            if (Request["Command"] != null)
                return;
            helper["pay"] = "5000";
            // Saved before the actions are queued, so later requests with the same key read 5000.
            helper.Save();
            helper.PutInnerHTML("total", "<b>5000</b>");
            helper.PutInnerText("name", "张三");
            helper.PutValue("amount", "5000");
            helper.PutXml("data", "<row a='1'/>");
            helper.PutScript("recalc();");
            helper.PutControlTip("amount", "实发");
            helper.HideControl("save");
            helper.HideControl2("undo");
            helper.ShowControl("print", "block");
            helper.ShowControl2("redo");
            helper.ShowMessage("已保存", "grid", "reload", "yes");
            helper.Confirm("删除吗", "grid", "delete", "no");
            helper.InputBox("金额", "100", "grid", "amount", "no");
            helper.SetError("保存失败", "磁盘已满");
            helper.Write();
        }
    }

    // The caller that begins Ajax state under the AjaxKey it is sent, or a new one
    public class AjaxPage : AjaxCallerPage, IMyAjaxBeginCaller
    {
        public Guid AjaxKey
        {
            get
            {
                Guid key;
                // A missing or malformed key yields a new GUID on every read, so such a request
                // always begins fresh state.
                return Guid.TryParse(Request["AjaxKey"], out key) ? key : Guid.NewGuid();
            }
        }
    }
}
