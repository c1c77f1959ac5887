// Stand-in for SharePoint's web front end: serves the web applications of the farm (Central
// Administration and the others, each on its URL) through in-process ASP.NET, from the site folder
// (_admin and _layouts pages, bin, App_GlobalResources).
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace SharePointHost
{
    /// <summary>Lives in the ASP.NET application's domain and hands it what the listener receives.</summary>
    public class Server : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>Runs a host command here, so that it works on the farm the pages see.</summary>
        public string Run(string[] command)
        {
            var output = new StringWriter();
            Commands.Run(command, output);
            return output.ToString();
        }

        /// <summary>
        /// Does what SharePoint's web site setup does for pages: _vti_bin and _controltemplates are
        /// folders of the setup folder, list item forms and views are its stock pages, and
        /// assemblies named by a strong name or by SharePoint's own name for its web services
        /// (stssoap) come from bin, as from the global assembly cache.
        /// </summary>
        public void Prepare(string hive)
        {
            HostingEnvironment.RegisterVirtualPathProvider(new SetupFiles(hive));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string name = new System.Reflection.AssemblyName(args.Name).Name;
                string path = Path.Combine(HttpRuntime.BinDirectory, (name.Equals("stssoap", StringComparison.OrdinalIgnoreCase) ? "Microsoft.SharePoint" : name) + ".dll");
                return File.Exists(path) ? System.Reflection.Assembly.LoadFrom(path) : null;
            };
        }

        public void Listen(string[] prefixes)
        {
            var listener = new HttpListener();
            foreach (string prefix in prefixes)
            {
                listener.Prefixes.Add(prefix);
            }
            listener.Start();
            // The loop never ends, so Listen never returns. Each request is handed to a pool
            // thread, and an exception there is printed and answered with status 500.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context));
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }
                });
            }
        }
    }

    /// <summary>Files that every web serves: /_vti_bin/ and /_controltemplates/ of the setup folder, the site's /_layouts/, and the stock list pages.</summary>
    internal class SetupFiles : VirtualPathProvider
    {
        private readonly string hive;

        internal SetupFiles(string hive)
        {
            this.hive = hive;
        }

        private string Map(string virtualPath)
        {
            foreach (var folder in new[] { new[] { "/_vti_bin/", "ISAPI" }, new[] { "/_controltemplates/", Path.Combine("Template", "CONTROLTEMPLATES") } })
            {
                int at = virtualPath.IndexOf(folder[0], StringComparison.OrdinalIgnoreCase);
                if (at >= 0)
                {
                    return Path.Combine(hive, folder[1], virtualPath.Substring(at + folder[0].Length));
                }
            }
            int layouts = virtualPath.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase);
            if (layouts > 0)
            {
                return Path.Combine(HostingEnvironment.ApplicationPhysicalPath, virtualPath.Substring(layouts + 1));
            }
            string page = VirtualPathUtility.GetFileName(virtualPath).ToLowerInvariant();
            bool form = page == "dispform.aspx" || page == "editform.aspx" || page == "newform.aspx";
            return (form || page == "allitems.aspx") && !File.Exists(HostingEnvironment.MapPath(virtualPath))
                ? Path.Combine(hive, "Template", "Pages", form ? "form.aspx" : "viewpage.aspx") : null;
        }

        public override bool FileExists(string virtualPath)
        {
            string path = Map(virtualPath);
            return path == null ? Previous.FileExists(virtualPath) : File.Exists(path);
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            string path = Map(virtualPath);
            return path == null ? Previous.GetFile(virtualPath) : new SetupFile(virtualPath, path);
        }

        private class SetupFile : VirtualFile
        {
            private readonly string path;

            internal SetupFile(string virtualPath, string path)
                : base(virtualPath)
            {
                this.path = path;
            }

            public override Stream Open()
            {
                return File.OpenRead(path);
            }
        }
    }

    /// <summary>An ASP.NET request made from an HttpListener request: GET or POST, headers, body, cookies.</summary>
    internal class ListenerWorkerRequest : HttpWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly byte[] body;

        internal ListenerWorkerRequest(HttpListenerContext context)
        {
            this.context = context;
            using (var buffer = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
        }

        public override string GetUriPath() { return Uri.UnescapeDataString(context.Request.Url.AbsolutePath); }
        public override string GetQueryString() { return context.Request.Url.Query.TrimStart('?'); }
        public override string GetRawUrl() { return context.Request.RawUrl; }
        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        /// <summary>
        /// Always reports HTTP/1.1, whatever version the client sent.
        /// </summary>
        public override string GetHttpVersion() { return "HTTP/1.1"; }
        public override string GetRemoteAddress() { return context.Request.RemoteEndPoint.Address.ToString(); }
        public override int GetRemotePort() { return context.Request.RemoteEndPoint.Port; }
        public override string GetLocalAddress() { return context.Request.LocalEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return context.Request.LocalEndPoint.Port; }
        public override string GetServerName() { return context.Request.Url.Host; }
        public override string GetAppPath() { return HttpRuntime.AppDomainAppVirtualPath; }
        public override string GetAppPathTranslated() { return HttpRuntime.AppDomainAppPath; }
        public override string GetFilePath() { return GetUriPath(); }
        public override string GetFilePathTranslated() { return MapPath(GetUriPath()); }
        /// <summary>
        /// Path info is always empty, so ASP.NET takes the whole URL path as the file path.
        /// </summary>
        public override string GetPathInfo() { return string.Empty; }
        public override string MapPath(string virtualPath) { return Path.Combine(HttpRuntime.AppDomainAppPath, virtualPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar)); }
        /// <summary>
        /// Only plain http is served, and IsSecure is always false.
        /// </summary>
        public override string GetProtocol() { return "http"; }
        public override bool IsSecure() { return false; }

        public override string GetKnownRequestHeader(int index)
        {
            return context.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return context.Request.Headers[name];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return context.Request.Headers.AllKeys.Where(k => GetKnownRequestHeaderIndex(k) < 0).Select(k => new[] { k, context.Request.Headers[k] }).ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return body; }
        public override int GetPreloadedEntityBodyLength() { return body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int GetTotalEntityBodyLength() { return body.Length; }
        /// <summary>
        /// The constructor reads the whole body and hands it over as preloaded, so nothing is left
        /// to read here.
        /// </summary>
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            // HttpListener frames the body itself, so these two headers are not passed on as plain
            // headers.
            if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) || name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            context.Response.AppendHeader(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            context.Response.OutputStream.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[length];
                int read = file.Read(buffer, 0, buffer.Length);
                SendResponseFromMemory(buffer, read);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            // Sending from a file handle is not supported; only the overload that takes a file
            // name works.
            throw new NotSupportedException();
        }

        public override void FlushResponse(bool finalFlush)
        {
            // Output goes straight to the listener's stream, so a non-final flush does nothing and
            // the final one closes the response; EndOfRequest has no work left to do.
            if (finalFlush)
            {
                context.Response.Close();
            }
        }

        public override void EndOfRequest()
        {
        }
    }
}
