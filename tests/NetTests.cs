/*
 * Runs the Net download, post and link-parsing helpers against a LocalSite on a free loopback
 * port, and checks link parsing on fixed HTML without any server. Each site test builds its own
 * LocalSite in a using block. It adds its files with Add before making any request and builds
 * every URL from site.Root, so each test has its own port and file table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Evrelix.Tests
{
    [Collection("LocalSite")]
    public class NetTests
    {
        /// <summary>
        /// Binds a listener to port 0 so the system picks an unused loopback port, reads that
        /// number back, and releases the port for the LocalSite constructor to claim.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void DownloadFilesAndPages()
        {
            using (LocalSite site = new LocalSite(FreePort()))
            {
                byte[] data = CompressionTests.Sample(20000);
                site.Add("files/a.bin", data);
                site.Add("page.html", "<html>hello</html>");
                string folder = TestFiles.Folder();
                string responseUri;

                // With a limit of 100000 the sample fits. The file is written byte for byte, and
                // responseUri is the URL that was asked for, since no redirect took place.
                Assert.True(Net.DownloadFile(site.Root + "files/a.bin", Path.Combine(folder, "plain", "a.bin"), null, 5000, 5000, false, 1, 100000, true, null, out responseUri));
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "plain", "a.bin")));
                Assert.Equal(site.Root + "files/a.bin", responseUri);
                // The same file with the limit lowered to 1000 gives false, because the sample
                // runs past 1000 bytes.
                Assert.False(Net.DownloadFile(site.Root + "files/a.bin", Path.Combine(folder, "small.bin"), null, 5000, 5000, false, 1, 1000, true, null, out responseUri));

                // BackgroundWorker.ReportProgress throws unless WorkerReportsProgress is set, so
                // it is set before the worker overload is called.
                BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
                List<int> progress = new List<int>();
                worker.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
                Assert.True(Net.DownloadFile(worker, site.Root + "files/a.bin", Path.Combine(folder, "worker", "a.bin"), 5000, 5000, false, 1, 100000, true, null, out responseUri));
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "worker", "a.bin")));

                // A body of no stated length that runs past maxSize fails.
                site.Add("chunked/a.bin", data);
                Assert.False(Net.DownloadFile(site.Root + "chunked/a.bin", Path.Combine(folder, "big.bin"), null, 5000, 5000, false, 1, 1000, true, null, out responseUri));
                // The worker overload keeps the same limit on a body of unknown length.
                Assert.False(Net.DownloadFile(worker, site.Root + "chunked/a.bin", Path.Combine(folder, "big2.bin"), 5000, 5000, false, 1, 1000, true, null, out responseUri));

                Assert.Equal("<html>hello</html>", Net.DownloadString(site.Root + "page.html", 5000, 5000, true, null, out responseUri));
                // A 404 page yields an empty string rather than an exception.
                Assert.Equal(string.Empty, Net.DownloadString(site.Root + "missing.html", 5000, 5000, true, null, out responseUri));
                // /moved answers with a redirect to page.html. The status returned is that of the
                // final page, and responseUri names that page.
                Assert.Equal(HttpStatusCode.OK, Net.GetUrlStatus(site.Root + "moved", 5000, 5000, true, null, out responseUri));
                Assert.Equal(site.Root + "page.html", responseUri);
                // A missing file comes back as NotFound instead of throwing.
                Assert.Equal(HttpStatusCode.NotFound, Net.GetUrlStatus(site.Root + "missing.html", 5000, 5000, true, null, out responseUri));
            }
        }

        [Fact]
        public void PostAndGetNameValuePairs()
        {
            using (LocalSite site = new LocalSite(FreePort()))
            {
                Collections.UrlEncodedNameValuePairsCollection values = new Collections.UrlEncodedNameValuePairsCollection();
                values.Add("a", "1 2");
                values.Add("b", "x&y");
                string responseUri;

                // /echo answers method|query|body. The lowercase "post" arrives as POST, with the
                // pairs form-encoded in the body (space as +, & as %26) and no query. GET moves
                // the same text into the query after ? and sends no body.
                Assert.Equal("POST||a=1+2&b=x%26y", Net.DownloadString(site.Root + "echo", 5000, 5000, true, null, "post", values, out responseUri));
                Assert.Equal("GET|?a=1+2&b=x%26y|", Net.DownloadString(site.Root + "echo", 5000, 5000, true, null, "GET", values, out responseUri));
            }
        }

        [Fact]
        public void ParseLinks()
        {
            // GetUrlPath drops everything after the last slash, so a URL that already ends in a
            // slash comes back unchanged.
            Assert.Equal("http://h/a/", Net.GetUrlPath("http://h/a/b.html"));
            Assert.Equal("http://h/a/", Net.GetUrlPath("http://h/a/"));

            string html = "<a href='one.jpg'>1</a> <img src=\"sub/two.jpg\"> <a href=\"skip-thumb.jpg\"></a> <a href=\"page.html\"></a> <a href=\"http://other/x.jpg\"></a>";
            // Single and double quotes both count. skip-thumb.jpg is dropped by the "thumb" word
            // and page.html by the .jpg filter. All href values come before all src values, so the
            // result does not follow the order of the text.
            Assert.Equal(new List<string> { "one.jpg", "http://other/x.jpg", "sub/two.jpg" },
                Net.ParseHtmlAttributes(html, new[] { "href", "src" }, new[] { ".jpg" }, new[] { "thumb" }, new string[0]));

            // ParseHtmlPage puts the page itself first, resolves relative links against its
            // folder, and leaves out the link on another host. With maxDepth 2, sub/two.jpg, one
            // folder below, is kept.
            List<string> links = Net.ParseHtmlPage(new List<string> { "http://h/a/" }, "http://h/a/index.html", html, new[] { "href", "src" }, new[] { ".jpg" }, new[] { "thumb" }, new string[0], 2, 0);
            Assert.Equal(new List<string> { "http://h/a/index.html", "http://h/a/one.jpg", "http://h/a/sub/two.jpg" }, links);
            // With maxDepth 0 no depth is checked.
            links = Net.ParseHtmlPage(new List<string> { "http://h/a/" }, "http://h/a/index.html", "<img src=\"b/c/d/e.jpg\">", new[] { "src" }, new[] { ".jpg" }, new string[0], new string[0], 0, 0);
            Assert.Equal(new List<string> { "http://h/a/index.html", "http://h/a/b/c/d/e.jpg" }, links);
        }
    }
}
