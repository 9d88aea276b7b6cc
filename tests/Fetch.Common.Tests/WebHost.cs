/*
 * Builds an application folder once, with the test assemblies copied into bin/ and the WebPages/
 * tree copied beside them, and creates an ASP.NET application host there. The resulting WebHost
 * proxy serves every test. Request wraps a page path, query, optional form body and cookie in a
 * Worker and hands it to HttpRuntime.ProcessRequest. It then waits for the worker's end-of-request
 * signal and returns everything that was written to the output writer. The worker's overrides
 * supply the paths, verb and headers that ASP.NET asks for, and they capture Set-Cookie so that a
 * session can be carried into the next request.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace Fetch.Common.Tests
{
    // Hosts the pages of WebPages/ in-process as the application /salary, with this folder's
    // assemblies in its bin/, and runs requests through HttpRuntime.ProcessRequest
    public class WebHost : MarshalByRefObject
    {
        /// <summary>
        /// Set once under startLock and reused afterwards, so all callers share one application and
        /// its cache and session state.
        /// </summary>
        private static WebHost host;
        private static readonly object startLock = new object();

        public static WebHost Instance
        {
            get
            {
                lock (startLock)
                {
                    if (host == null)
                    {
                        // A new folder from TestFolders.New means that the File.Copy calls, which
                        // would fail on existing targets, never meet files from an earlier run.
                        string dir = TestFolders.New();
                        string bin = Path.Combine(dir, "bin");
                        Directory.CreateDirectory(bin);
                        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                            File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
                        string pages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebPages");
                        foreach (string file in Directory.GetFiles(pages, "*", SearchOption.AllDirectories))
                        {
                            // Strips the WebPages prefix and its separator so that each file keeps
                            // its relative path; for example, WebPages/Common/Dialog/X.aspx lands
                            // at dir/Common/Dialog/X.aspx.
                            string target = Path.Combine(dir, file.Substring(pages.Length + 1));
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            File.Copy(file, target);
                        }
                        // CreateApplicationHost creates the object inside the new application's
                        // domain, loading WebHost from bin/, and returns a proxy; Request calls
                        // then run in that domain.
                        host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/salary", dir);
                    }
                    return host;
                }
            }
        }

        /// <summary>
        /// Returning null gives the remote object an unlimited lease, so the proxy stays usable
        /// however long the tests take between calls.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        // Runs one request; post, when not null, is sent as a form body. cookie is sent, and
        // replaced by the session cookie that the response sets
        public string Request(string page, string query, string post, ref string cookie)
        {
            StringWriter output = new StringWriter();
            Worker worker = new Worker(page, query, output, post, cookie);
            // Processing may finish on another thread, so the call waits up to ten seconds on Done
            // before reading the output; after a timeout it returns whatever has been written so
            // far.
            HttpRuntime.ProcessRequest(worker);
            worker.Done.WaitOne(10000);
            // Keeps only the name=value pair before the first ';' and drops attributes such as
            // path, so the value can be sent back as a Cookie header. When no cookie is set, the
            // caller's value is left unchanged.
            if (worker.SetCookie != null)
                cookie = worker.SetCookie.Split(';')[0];
            return output.ToString();
        }

        /// <summary>
        /// A GET with no cookie; any cookie set by the response is discarded.
        /// </summary>
        public string Request(string page, string query)
        {
            string cookie = null;
            return Request(page, query, null, ref cookie);
        }

        private class Worker : SimpleWorkerRequest
        {
            private readonly string page;
            /// <summary>
            /// UTF-8 bytes of the form post, or null for a GET; whether it is present decides the
            /// verb and the content headers.
            /// </summary>
            private readonly byte[] body;
            private readonly string cookie;
            public string SetCookie;
            public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

            public Worker(string page, string query, TextWriter output, string post, string cookie)
                : base(page, query, output)
            {
                this.page = page;
                body = post == null ? null : Encoding.UTF8.GetBytes(post);
                this.cookie = cookie;
            }

            // The page may lie in a sub-folder: no part of its path is path info
            public override string GetFilePath()
            {
                // For the page Common/OfficeFramer.aspx this gives
                // /salary/Common/OfficeFramer.aspx.
                return HttpRuntime.AppDomainAppVirtualPath + "/" + page;
            }

            public override string GetUriPath()
            {
                return GetFilePath();
            }

            public override string GetPathInfo()
            {
                return "";
            }

            public override string GetFilePathTranslated()
            {
                // Maps the page to its copied file under the application folder.
                return Path.Combine(HttpRuntime.AppDomainAppPath, page);
            }

            public override string GetHttpVerbName()
            {
                return body == null ? "GET" : "POST";
            }

            public override string GetKnownRequestHeader(int index)
            {
                // The cookie goes with every request and is null when none is held. Content type
                // and length are added only for a POST, so that ASP.NET parses the body as form
                // fields.
                if (index == HeaderCookie)
                    return cookie;
                if (body != null && index == HeaderContentType)
                    return "application/x-www-form-urlencoded";
                if (body != null && index == HeaderContentLength)
                    return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return body;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                // The whole body is already available from GetPreloadedEntityBody, so ASP.NET has
                // nothing further to read.
                return true;
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                // The cookie may come as either an unknown or a known header, and the last value
                // seen is the one kept.
                if (name == "Set-Cookie")
                    SetCookie = value;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                if (index == HeaderSetCookie)
                    SetCookie = value;
            }

            public override void EndOfRequest()
            {
                // Releases the wait in Request once the response is complete.
                Done.Set();
            }
        }
    }
}
