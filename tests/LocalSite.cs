using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Evrelix.Tests
{
    /// <summary>
    /// A small web site on 127.0.0.1 for the download tests: fixed pages and files, and /echo,
    /// which answers with the method, the query and the body it was sent, and /moved, which
    /// redirects to page.html. Files under /chunked/ are sent without a length.
    /// </summary>
    internal sealed class LocalSite : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly Thread _thread;

        public LocalSite(int port)
        {
            Root = "http://127.0.0.1" + (port == 80 ? "" : ":" + port) + "/";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public string Root { get; private set; }

        /// <summary>Milliseconds to wait before each file answer, so a download can be caught in flight.</summary>
        public int Delay { get; set; }

        public void Add(string path, string text) { Add(path, Encoding.UTF8.GetBytes(text)); }

        public void Add(string path, byte[] data) { lock (_files) { _files["/" + path] = data; } }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch { return; }

                byte[] body;
                string path = context.Request.Url.AbsolutePath;
                if (path == "/echo")
                {
                    string sent = new StreamReader(context.Request.InputStream).ReadToEnd();
                    body = Encoding.UTF8.GetBytes(context.Request.HttpMethod + "|" + context.Request.Url.Query + "|" + sent);
                }
                else if (path == "/moved")
                {
                    context.Response.Redirect(Root + "page.html");
                    body = new byte[0];
                }
                else
                {
                    lock (_files) { _files.TryGetValue(path, out body); }
                    if (body == null) { context.Response.StatusCode = 404; body = new byte[0]; }
                    else if (!path.EndsWith(".html") && Delay > 0) { Thread.Sleep(Delay); }
                }

                try
                {
                    if (path.StartsWith("/chunked/")) context.Response.SendChunked = true;
                    else context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch { }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
