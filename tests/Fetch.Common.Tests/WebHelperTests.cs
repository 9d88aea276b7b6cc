/*
 * Exercises the web page helpers end to end by sending requests through the shared in-process
 * WebHost to the pages of WebPages.cs and matching the returned HTML with regular expressions. The
 * tests chain requests: a URL, hidden field or key found in one response is fed into the next one.
 * A session cookie is passed back by ref so that a follow-up page sees the same session. Cache
 * entries and Ajax state stay in the one hosted application across the requests of a test, and the
 * assertions rely on that.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Fetch.Common.Tests
{
    public class WebHelperTests
    {
        /// <summary>
        /// Every test shares one hosted application, so cache and session entries set by one
        /// request remain visible to later requests.
        /// </summary>
        private static WebHost Host
        {
            get { return WebHost.Instance; }
        }

        [Fact]
        public void WebCommonDialogShowsMessagesAndCachesErrorsForItsErrorPage()
        {
            // With no msg, the page's default text loses its apostrophe inside the alert script.
            // The second request checks that a backslash is doubled and a real newline (%0A)
            // becomes \n within the JavaScript string.
            string message = Host.Request("Dialog.aspx", "");
            Assert.Contains("alert('It s saved');", message);
            Assert.Contains(@"alert('C:\\pay\nsaved');", Host.Request("Dialog.aspx", "msg=C%3A%5Cpay%0Asaved"));

            // The error dialog opens its cover page through showModalDialog with a CacheId. That
            // id is captured and sent to the cover page, which reads the stored text and exception
            // message back from the application cache.
            string error = Host.Request("Dialog.aspx", "kind=error");
            Match url = Regex.Match(error, @"showModalDialog\('/salary/Common/Dialog/WebDialogErrorCover\.aspx\?CacheId=(CommDialogMessage_\d+)'");
            Assert.True(url.Success, error);
            string cover = Host.Request("Common/Dialog/WebDialogErrorCover.aspx", "CacheId=" + url.Groups[1].Value);
            Assert.True(cover.StartsWith("text=保存失败;error=磁盘已满;"), cover);
        }
    
        /// <summary>
        /// Counts literal occurrences; Regex.Escape keeps characters such as '(', '.' or '?' in the
        /// markup from acting as pattern syntax.
        /// </summary>
        private static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        [Fact]
        public void WebPowerToolsRegistersEachBlockOnceAndOpensOfficeFrames()
        {
            // The value's UTF-8 escapes are escaped once more, as clients do against a server that
            // decodes queries with another encoding; Mono's UrlDecode of raw bytes takes them as Latin-1
            string page = Host.Request("Tools.aspx", "name=%25E5%25BC%25A0%25E4%25B8%2589");
            Assert.StartsWith("name=张三;", page);
            Assert.StartsWith("name=;", Host.Request("Tools.aspx", ""));
            // The page registers the root path, script and stylesheet twice, so a count of one
            // shows that a repeated registration writes its block only once.
            Assert.Equal(1, Count(page, "<script language=\"javascript\">var ApplicationRootPath='/salary'</script>"));
            Assert.Equal(1, Count(page, "<script language=\"javascript\" src=\"/salary/js/Common.js\"></script>"));
            Assert.Equal(1, Count(page, "<LINK href='/salary/css/Salary.css' rel=stylesheet>"));
            Assert.Contains("<script>document.title='工资查询'</script>", page);

            // OfficeFramePage leaves the frame content in session state, so the cookie set by this
            // response must go with the framer request for it to find the content.
            string cookie = null;
            string office = Host.Request("Tools.aspx", "name=pay&office=1", null, ref cookie);
            // rnd is 36 characters of hex digits and hyphens, as a GUID has; the captured query is
            // replayed unchanged to the framer page.
            Match url = Regex.Match(office, @"<script>window.open\('/salary/Common/OfficeFramer\.aspx\?(notmastered=yes&office_document_name=pay\.xls&rnd=[-0-9a-f]{36})'\)</script>");
            Assert.True(url.Success, office);
            Assert.NotNull(cookie);
            Assert.Equal("document=pay.xls;frame=工资表内容;", Host.Request("Common/OfficeFramer.aspx", url.Groups[1].Value, null, ref cookie));
        }

        /// <summary>
        /// Takes the value attribute from the first tag whose name attribute matches, provided that
        /// name comes before value in the tag; returns null when no such field exists.
        /// </summary>
        private static string Field(string page, string name)
        {
            Match m = Regex.Match(page, "name=\"" + name + "\"[^>]*value=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        [Fact]
        public void ViewStateToFilePageKeepsLargeStateInAFileAndRestoresIt()
        {
            // A 40000-character state makes the page keep it in a file: the form carries a
            // 36-character key field, and its __VIEWSTATE stays under 1000 characters.
            string large = Host.Request("ViewState.aspx", "size=40000");
            string key = Field(large, "__MSPVSTATE_KEY");
            Assert.Matches("^[-0-9a-f]{36}$", key);
            string state = Field(large, "__VIEWSTATE") ?? "";
            Assert.True(state.Length < 1000, state);

            string cookie = null;
            // Posting the short view state back together with its key makes the page restore the
            // full state, so it reports the original length of 40000.
            string post = "__VIEWSTATE=" + HttpUtility.UrlEncode(state) + "&__MSPVSTATE_KEY=" + key;
            Assert.StartsWith("restored=40000;", Host.Request("ViewState.aspx", "size=40000", post, ref cookie));

            // A 100-character state stays inline: no key field is written, and the hidden view
            // state is longer than the data it holds.
            string small = Host.Request("ViewState.aspx", "size=100");
            Assert.Null(Field(small, "__MSPVSTATE_KEY"));
            Assert.True(Field(small, "__VIEWSTATE").Length > 100);
        }

        [Fact]
        public void MyAjajHelperKeepsStateAcrossRequestsAndWritesItsCalls()
        {
            // A fresh GUID key starts new Ajax state. The first response holds the page's summary
            // line and then the helper's XML, with the error message and detail in encoded form as
            // attributes of State.
            string key = Guid.NewGuid().ToString();
            string first = Host.Request("Ajax.aspx", "AjaxKey=" + key);
            Assert.StartsWith("isNew=True;command=;param=;pay=;client=__myAjax;<root xmlns:bk=\"urn:samples\"><State State=\"Error\" Message=\"5L+d5a2Y5aSx6LSl\" Detail=\"56OB55uY5bey5ruh\" />", first);
            Assert.Contains("<node target=\"total\" mode=\"innerHTML\"><![CDATA[<b>5000</b>]]></node>", first);
            Assert.Contains("<node target=\"name\" mode=\"innerText\"><![CDATA[张三]]></node>", first);
            Assert.Contains("<node target=\"amount\" mode=\"value\"><![CDATA[5000]]></node>", first);
            Assert.Contains("<node target=\"data\" mode=\"innerXML\"><![CDATA[<row a='1'/>]]></node>", first);
            Assert.Contains("<![CDATA[recalc();]]>", first);
            Assert.Contains("document.all('amount').title='实发'", first);
            Assert.Contains("document.all('save').style.display='none'", first);
            Assert.Contains("document.all('undo').style.visibility='hidden'", first);
            Assert.Contains("document.all('print').style.display='block'", first);
            Assert.Contains("document.all('redo').style.visibility='visible'", first);
            Assert.Contains("window.alert('已保存');if(ret==null)ret='';grid.Command('reload',ret,'yes');", first);
            Assert.Contains("if(window.confirm('删除吗'))grid.Command('delete','true','no');else{grid.Command('delete','false','no');}", first);
            Assert.Contains("var ret= window.prompt('金额','100');grid.Command('amount',ret,'no');", first);

            // The command parameter is sent encoded with every '+' turned into '-', because in a
            // query string '+' decodes to a space; the helper turns it back into the text that
            // param shows.
            string parameter = "Parameter=" + "6KGl5Y+RfuW3pei1hD4+".Replace("+", "-");
            // A second request with the same key continues the saved state: isNew is False and pay
            // comes back as the 5000 saved by the first request.
            Assert.StartsWith("isNew=False;command=recalc;param=补发~工资>>;pay=5000;",
                Host.Request("Ajax.aspx", "Command=recalc&AjaxKey=" + key + "&" + parameter));

            // The evict request removes this key's cache entry, yet the next call still reads pay,
            // so the state outlives its cache entry.
            Host.Request("Ajax.aspx", "evict=1&AjaxKey=" + key);
            Assert.StartsWith("isNew=False;command=again;param=;pay=5000;", Host.Request("Ajax.aspx", "Command=again&AjaxKey=" + key));
            // MyAjaxID names the client control; without it the client is __myAjax, as in the
            // first response.
            Assert.StartsWith("isNew=False;command=again;param=;pay=5000;client=grid;", Host.Request("Ajax.aspx", "Command=again&MyAjaxID=grid&AjaxKey=" + key));
            // A new key combined with MyAjaxID still reports that client, even though no state
            // existed before.
            Assert.Contains(";client=grid;", Host.Request("Ajax.aspx", "MyAjaxID=grid&AjaxKey=" + Guid.NewGuid()));

            // An AjaxKey that is not a GUID makes AjaxPage use a new GUID, so state starts fresh;
            // the Command parameter stops the page before anything is saved.
            Assert.StartsWith("isNew=True;command=;param=;pay=;", Host.Request("Ajax.aspx", "Command=recalc&AjaxKey=not-a-guid"));
            // AjaxCallerPage cannot begin state, so with an unknown key the response carries the
            // helper's error text instead of state.
            Assert.Contains("MyAjax发现异常", Host.Request("AjaxCaller.aspx", "AjaxKey=" + Guid.NewGuid()));
        }
    }
}
