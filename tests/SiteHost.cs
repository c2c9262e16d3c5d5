using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using GarbeRex.NET;

namespace GarbeRexNET.Tests
{
    /// <summary>
    /// Runs a copy of a web site in its own ASP.NET application domain, with the site's own
    /// web.config, modules and pages, and sends requests to it.
    /// </summary>
    public sealed class SiteHost
    {
        public static readonly string Root = FindRoot();
        public string Dir { get; private set; }
        readonly AppHost host;

        SiteHost(string dir, string virtualDir)
        {
            Dir = dir;
            host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), virtualDir, dir);
        }

        /// <summary>
        /// Copies the site (samples by default), lets <paramref name="settings"/> rewrite the
        /// attributes of its &lt;garberex.net&gt;&lt;settings/&gt;, and starts it behind the licence
        /// unless <paramref name="licensed"/> is false.
        /// </summary>
        public static SiteHost Start(string settings = null, bool licensed = true, string site = "GarbeRexNETSamples/src", string virtualDir = "/GarbeRexNETProSamples")
        {
            // The samples write to C:\Temp\, which MONO_IOMAP maps to ./C:/Temp/; the start
            // command creates the same folders.
            Directory.CreateDirectory("C:/Temp/GarbeRexTemp");
            // Each site's domain would take inotify instances for its file watchers, and a run
            // of sites reaches the user's limit (128); the tests need no restarts on change.
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "disabled");
            string dir = Path.Combine(Path.GetTempPath(), "garberex-site-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Root, site), dir);
            string bin = Path.Combine(dir, "bin");
            Directory.CreateDirectory(bin);
            File.Copy(typeof(SiteHost).Assembly.Location, Path.Combine(bin, Path.GetFileName(typeof(SiteHost).Assembly.Location)), true);
            File.WriteAllText(Path.Combine(dir, "Probe.aspx"), "<%@ Page Language=\"C#\" AutoEventWireup=\"false\" Inherits=\"GarbeRexNET.Tests.ProbePage\" %>");
            if (settings != null)
            {
                string config = Path.Combine(dir, "web.config");
                string text = File.ReadAllText(config);
                int start = text.IndexOf("<settings ");
                int end = text.IndexOf("/>", start) + 2;
                File.WriteAllText(config, text.Substring(0, start) + "<settings " + settings + " />" + text.Substring(end));
            }
            var siteHost = new SiteHost(dir, virtualDir);
            if (licensed)
            {
                siteHost.host.AllowLicense();
            }
            return siteHost;
        }

        public Reply Get(string page, params string[] headers)
        {
            return host.Send(new Request { Method = "GET", Page = page, Headers = headers });
        }

        public Reply Head(string page)
        {
            return host.Send(new Request { Method = "HEAD", Page = page, Headers = new string[0] });
        }

        /// <summary>
        /// Posts a multipart/form-data body; each part is (field name, file name or null for a
        /// text field, content).
        /// </summary>
        public Reply Post(string page, params Part[] parts)
        {
            string boundary = "----GarbeRexTestBoundary" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            foreach (Part part in parts)
            {
                string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + part.Name + "\""
                    + (part.FileName != null ? "; filename=\"" + part.FileName + "\"\r\nContent-Type: " + part.ContentType : "")
                    + "\r\n\r\n";
                body.Write(Encoding.UTF8.GetBytes(head), 0, Encoding.UTF8.GetByteCount(head));
                body.Write(part.Content, 0, part.Content.Length);
                body.Write(new byte[] { 13, 10 }, 0, 2);
            }
            byte[] tail = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);
            return host.Send(new Request
            {
                Method = "POST",
                Page = page,
                ContentType = "multipart/form-data; boundary=" + boundary,
                Body = body.ToArray(),
                Headers = new string[0]
            });
        }

        public T Run<T>(Func<T> action)
        {
            return host.Run(action);
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "GarbeRexNET.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    /// <summary>
    /// Probe.aspx?probe=Name answers with what the static method Probes.Name returns, run in the
    /// site's request.
    /// </summary>
    public class ProbePage : System.Web.UI.Page
    {
        protected override void OnLoad(EventArgs e)
        {
            Response.Write(typeof(Probes).GetMethod(Request.QueryString["probe"]).Invoke(null, null));
        }
    }

    public class Part
    {
        public string Name, FileName, ContentType = "application/octet-stream";
        public byte[] Content;

        public static Part File(string name, string fileName, byte[] content, string contentType = "application/octet-stream")
        {
            return new Part { Name = name, FileName = fileName, Content = content, ContentType = contentType };
        }

        public static Part Field(string name, string value)
        {
            return new Part { Name = name, Content = Encoding.UTF8.GetBytes(value) };
        }
    }

    [Serializable]
    public class Request
    {
        public string Method, Page, ContentType;
        public byte[] Body;
        public string[] Headers;
    }

    [Serializable]
    public class Reply
    {
        public int Status;
        public string StatusDescription;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
        public string Text { get { return Encoding.UTF8.GetString(Body); } }
    }

    /// <summary>
    /// Lives in the site's application domain.
    /// </summary>
    public class AppHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        public void AllowLicense()
        {
            LicenseState.Result = LicenseResultType.Ok;
        }

        public T Run<T>(Func<T> action)
        {
            return action();
        }

        public Reply Send(Request request)
        {
            int q = request.Page.IndexOf('?');
            var wr = new TestWorkerRequest(request, q < 0 ? request.Page : request.Page.Substring(0, q), q < 0 ? "" : request.Page.Substring(q + 1));
            HttpRuntime.ProcessRequest(wr);
            wr.Done.WaitOne(TimeSpan.FromSeconds(60));
            wr.Reply.Body = wr.Output.ToArray();
            return wr.Reply;
        }
    }

    /// <summary>
    /// Serves the request as Mono's FastCGI host does: the whole body preloaded, the lengths
    /// only in the Content-Length header.
    /// </summary>
    class TestWorkerRequest : SimpleWorkerRequest
    {
        readonly Request request;
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public readonly MemoryStream Output = new MemoryStream();
        public readonly Reply Reply = new Reply();

        public TestWorkerRequest(Request request, string page, string query)
            : base(page, query, TextWriter.Null)
        {
            this.request = request;
        }

        public override string GetHttpVerbName() { return request.Method; }
        public override string GetFilePath() { return GetUriPath(); }
        public override string GetPathInfo() { return ""; }

        public override string GetKnownRequestHeader(int index)
        {
            if (index == HeaderContentType) return request.ContentType;
            if (index == HeaderContentLength) return request.Body == null ? null : request.Body.Length.ToString();
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return request.Headers.Where(h => h.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                .Select(h => h.Substring(name.Length + 1).Trim()).FirstOrDefault();
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return request.Headers.Select(h => new[] { h.Substring(0, h.IndexOf(':')), h.Substring(h.IndexOf(':') + 1).Trim() }).ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return request.Body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription) { Reply.Status = statusCode; Reply.StatusDescription = statusDescription; }
        public override void SendKnownResponseHeader(int index, string value) { Reply.Headers[GetKnownResponseHeaderName(index)] = value; }
        public override void SendUnknownResponseHeader(string name, string value) { Reply.Headers[name] = value; }
        public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Position = offset;
                var buffer = new byte[length];
                int read = file.Read(buffer, 0, buffer.Length);
                Output.Write(buffer, 0, read);
            }
        }

        public override void EndOfRequest() { Done.Set(); }
    }
}
