/*
 * Drives the GalleryDownloader main window through its controls, as a user would, and checks the
 * queue, the options, the saved settings and the files a crawl writes. Each test opens a MainForm,
 * finds controls by name and clicks buttons. It reaches the private SiteDownloader and the
 * settings class through reflection to read state the window does not show. Before every test the
 * constructor points the per-user config and data folders at a fresh folder and resets the
 * settings, so a queue or options saved by another test are not seen. Crawls run against a
 * LocalSite serving generated pages and images, and the asserts placed right after a Start click
 * rely on that click returning only once the crawl has stopped.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GalleryDownloader;
using Xunit;
using DownloadOptionsInfo = GalleryDownloader.SiteDownloader.DownloadOptionsInfo;
using DownloadState = GalleryDownloader.SiteDownloader.DownloadState;

namespace Evrelix.Tests
{
    /// <summary>
    /// Tests in the same named xUnit collection run one at a time, never in parallel with each
    /// other.
    /// </summary>
    [Collection("LocalSite")]
    public class GalleryDownloaderTests
    {
        public GalleryDownloaderTests()
        {
            // The queue file and the settings go to a fresh folder, not the user's own.
            string home = TestFiles.Folder();
            // Both variables are set before Settings.Reset and before any MainForm is created, so
            // both see the new folders.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            Settings.Reset();
        }

        /// <summary>The program's own settings, AutoSaveUrls and ShutdownAppOnCompletion.</summary>
        private static ApplicationSettingsBase Settings
        {
            // The type is found by its full name in MainForm's assembly, and its static Default
            // instance is returned.
            get { return (ApplicationSettingsBase)typeof(MainForm).Assembly.GetType("GalleryDownloader.Properties.Settings").GetProperty("Default").GetValue(null, null); }
        }

        private static MainForm Open()
        {
            MainForm form = new MainForm();
            // Show creates the window and its controls without blocking, unlike ShowDialog.
            form.Show();
            return form;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Controls.Find with true also searches nested containers, and Single throws unless
            // exactly one control has the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static SiteDownloader Downloader(MainForm form)
        {
            // Reads the private _downloader field by reflection to reach the window's
            // SiteDownloader.
            return (SiteDownloader)typeof(MainForm).GetField("_downloader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static List<string> Queue(MainForm form)
        {
            return Find<ListBox>(form, "listBoxQueue").Items.Cast<string>().ToList();
        }

        private static void Click(Form form, string button)
        {
            Find<Button>(form, button).PerformClick();
        }

        private static DownloadOptionsInfo Options(string folder, long minSize, long maxSize, int throttleFiles = 0, int throttleInterval = 0)
        {
            // Only the folder, the two size limits and the two throttle values vary; every other
            // argument is the same for all tests. The tests rely on folder showing up as
            // LocalStoragePath and maxSize as MaximumFileSize.
            return new DownloadOptionsInfo("jpg|png", string.Empty, folder, 2, 0, maxSize, minSize, false, "html", string.Empty, false, 5000, 5000, string.Empty, 0, throttleFiles, throttleInterval);
        }

        [Fact]
        public void StartsWithTheSavedQueueAndOptions()
        {
            using (MainForm form = Open())
            {
                // A fresh folder starts with an empty queue and the default extension list.
                Assert.Empty(Queue(form));
                Assert.Equal("jpg|jpeg|gif|png", Downloader(form).Options.DownloadExtensions);
                Downloader(form).Options = Options("/tmp/saved", 10, 20);
                // URLs are separated by line breaks, here a bare newline.
                Find<TextBox>(form, "textBoxUrls").Text = "http://h/a.html\nhttp://h/b.html";
                Click(form, "buttonAdd");
                form.Close();
            }

            // This second window is opened after the first was closed and disposed, and it must
            // show the same queue and options loaded back from the folder.
            using (MainForm form = Open())
            {
                Assert.Equal(new List<string> { "http://h/a.html", "http://h/b.html" }, Queue(form));
                Assert.Equal("/tmp/saved", Downloader(form).Options.LocalStoragePath);
                Assert.Equal(20, Downloader(form).Options.MaximumFileSize);
            }
        }

        [Fact]
        public void AddRemoveAndClearTheQueue()
        {
            using (MainForm form = Open())
            {
                // The bracketed range p[1-3] expands into p1, p2 and p3. The empty line between
                // the CRLF pairs is skipped, and the text box is cleared after adding.
                Find<TextBox>(form, "textBoxUrls").Text = "http://h/p[1-3].html\r\n\r\nhttp://h/x.html";
                Click(form, "buttonAdd");
                Assert.Equal(new List<string> { "http://h/p1.html", "http://h/p2.html", "http://h/p3.html", "http://h/x.html" }, Queue(form));
                Assert.Equal(string.Empty, Find<TextBox>(form, "textBoxUrls").Text);

                ListBox queue = Find<ListBox>(form, "listBoxQueue");
                // Selecting the item through SelectedItems and clicking Remove must drop it from
                // both the list box and the downloader.
                queue.SelectedItems.Add("http://h/p2.html");
                Click(form, "buttonRemove");
                Assert.Equal(new List<string> { "http://h/p1.html", "http://h/p3.html", "http://h/x.html" }, Queue(form));
                Assert.False(Downloader(form).Contains("http://h/p2.html"));

                Click(form, "buttonClear");
                Assert.Empty(Queue(form));
                // Clear empties the list and sets the downloader's file count back to zero.
                Assert.Equal(0, Downloader(form).CurrentFilesCount);
            }
        }

        [Fact]
        public void OptionsDialogShowsAndAppliesTheOptions()
        {
            using (MainForm form = Open())
            {
                // This is set before the dialog opens, so the dialog's checkbox must reflect the
                // stored value.
                Settings["AutoSaveUrls"] = true;
                string shown = null, keptOpen = null;
                // The asserts after the Options click expect the dialog to have closed by then, so
                // a Windows Forms timer, ticking on the UI thread while the dialog runs, does the
                // work inside the dialog. shown and keptOpen carry its findings out to those
                // asserts.
                Timer timer = new Timer { Interval = 100 };
                timer.Tick += delegate
                {
                    OptionsDialog dialog = Application.OpenForms.OfType<OptionsDialog>().FirstOrDefault();
                    // Ticks that come before the dialog is open do nothing; the first tick that
                    // finds it stops the timer, so the work runs once.
                    if (dialog == null) return;
                    timer.Stop();
                    shown = Find<TextBox>(dialog, "textBoxDownloadExtensions").Text;
                    foreach (string name in new[] { "MaximumCrawlDepth", "MaximumCrawlHeight" })
                    {
                        // Each numeric field must start 0 to 20 pixels to the right of its label,
                        // so the label neither overlaps it nor drifts away from it.
                        int gap = Find<NumericUpDown>(dialog, "numericUpDown" + name).Left - Find<Label>(dialog, "label" + name).Right;
                        Assert.InRange(gap, 0, 20);
                    }
                    Assert.True(Find<CheckBox>(dialog, "checkBoxAutosaveUrls").Checked);

                    // An empty page extensions field is refused and the dialog stays open.
                    Find<TextBox>(dialog, "textBoxPageExtensions").Text = string.Empty;
                    Click(dialog, "buttonOK");
                    // Visible is read right after the refused OK; "open" means the dialog kept
                    // running.
                    keptOpen = dialog.Visible ? "open" : "closed";

                    Find<TextBox>(dialog, "textBoxPageExtensions").Text = "htm";
                    Find<TextBox>(dialog, "textBoxDownloadExtensions").Text = "bmp";
                    Find<CheckBox>(dialog, "checkBoxShutdownOnCompletion").Checked = true;
                    // This second OK closes the dialog, and the asserts after the click check that
                    // all three changes were applied.
                    Click(dialog, "buttonOK");
                };
                timer.Start();
                Click(form, "buttonOptions");

                Assert.Equal("jpg|jpeg|gif|png", shown);
                Assert.Equal("open", keptOpen);
                Assert.Equal("bmp", Downloader(form).Options.DownloadExtensions);
                Assert.Equal("htm", Downloader(form).Options.PageExtensions);
                Assert.True((bool)Settings["ShutdownAppOnCompletion"]);
            }
        }

        private static LocalSite Gallery(int images)
        {
            LocalSite site = new LocalSite(80);
            // deep/x/y/z.jpg lies four levels below the start path, past a maximum crawl depth of 2.
            string links = "<a href=\"page2.html\">next</a><img src=\"big.jpg\"><img src=\"tiny.png\"><img src=\"deep/x/y/z.jpg\">";
            string links2 = string.Empty;
            // page2.html links img1 to imgN, each Sample(2000 + i) bytes long, so they fall
            // between the test limits of 1000 and 5000. big.jpg at 9000 bytes is above that range
            // and tiny.png at 100 bytes is below it.
            for (int i = 1; i <= images; i++)
            {
                site.Add("gallery/img" + i + ".jpg", CompressionTests.Sample(2000 + i));
                links2 += "<a href=\"img" + i + ".jpg\">" + i + "</a>";
            }
            site.Add("gallery/index.html", "<html>" + links + "</html>");
            site.Add("gallery/page2.html", "<html>" + links2 + "</html>");
            site.Add("gallery/big.jpg", CompressionTests.Sample(9000));
            site.Add("gallery/tiny.png", CompressionTests.Sample(100));
            site.Add("gallery/deep/x/y/z.jpg", CompressionTests.Sample(3000));
            return site;
        }

        private static string Local(string folder, string name)
        {
            return Path.Combine(folder, "127.0.0.1", "gallery", name);
        }

        [Fact]
        public void CrawlDownloadsTheFilesWithinTheLimits()
        {
            using (LocalSite site = Gallery(3))
            using (MainForm form = Open())
            {
                string folder = TestFiles.Folder();
                // With a minimum of 1000 and a maximum of 5000 bytes, img1 to img3 at 2001 to 2003
                // bytes pass, while big.jpg and tiny.png do not.
                Downloader(form).Options = Options(folder, 1000, 5000);
                List<DownloadState> states = new List<DownloadState>();
                // Every state change is recorded, so the test can show that Downloading was
                // reached even though the crawl ends Inactive.
                Downloader(form).DownloadStateChanged += delegate { states.Add(Downloader(form).CurrentDownloadState); };
                Find<TextBox>(form, "textBoxUrls").Text = site.Root + "gallery/index.html";
                Click(form, "buttonAdd");

                // The asserts below run right after this click, so they rely on Start returning
                // only once the crawl has stopped.
                Click(form, "buttonStart");

                for (int i = 1; i <= 3; i++)
                {
                    Assert.Equal(CompressionTests.Sample(2000 + i), File.ReadAllBytes(Local(folder, "img" + i + ".jpg")));
                }
                Assert.False(File.Exists(Local(folder, "big.jpg")));
                Assert.False(File.Exists(Local(folder, "tiny.png")));
                Assert.False(File.Exists(Local(folder, "deep/x/y/z.jpg")));
                // A finished crawl removes its URL from the queue, and the status label begins
                // with the state name.
                Assert.Empty(Queue(form));
                Assert.Contains(DownloadState.Downloading, states);
                Assert.Equal(DownloadState.Inactive, Downloader(form).CurrentDownloadState);
                Assert.StartsWith("Inactive", Find<Label>(form, "labelStatus").Text);
            }
        }

        [Fact]
        public void ACrawlThatFailsLeavesTheDownloaderFree()
        {
            using (LocalSite site = new LocalSite(80))
            using (MainForm form = Open())
            {
                // A page link that no URI can hold stops the crawl.
                site.Add("broken/index.html", "<html><a href=\"https://[broken/p.html\">p</a></html>");
                Downloader(form).Options = Options(TestFiles.Folder(), 1000, 5000);
                Find<TextBox>(form, "textBoxUrls").Text = site.Root + "broken/index.html";
                Click(form, "buttonAdd");

                Click(form, "buttonStart");

                // The crawl must end Inactive rather than staying busy, and the queue can still be
                // cleared afterwards.
                Assert.Equal(DownloadState.Inactive, Downloader(form).CurrentDownloadState);
                Click(form, "buttonClear");
                Assert.Empty(Queue(form));
            }
        }

        [Fact]
        public void PauseResumeCancelAndThrottle()
        {
            using (LocalSite site = Gallery(6))
            using (MainForm form = Open())
            {
                // With Delay set on the site and throttle values of 2 and 300 passed to Options,
                // the test expects a DownloadingThrottled state to appear during the crawl.
                site.Delay = 200;
                string folder = TestFiles.Folder();
                Downloader(form).Options = Options(folder, 1000, 5000, 2, 300);
                List<DownloadState> states = new List<DownloadState>();
                int removed = 0;
                Downloader(form).DownloadStateChanged += delegate
                {
                    DownloadState state = Downloader(form).CurrentDownloadState;
                    states.Add(state);
                    // The current state was already added, so the check looks for an earlier
                    // pause: only the first Downloading pauses, and the Downloading that follows
                    // the resume does not pause again.
                    if (state == DownloadState.Downloading && !states.Contains(DownloadState.DownloadingPaused))
                    {
                        Click(form, "buttonPause");
                        // While paused, the Pause button reads Resume, and a second click on it
                        // after 500 ms resumes the crawl.
                        Assert.Equal("Resume", Find<Button>(form, "buttonPause").Text);
                        Timer resume = new Timer { Interval = 500 };
                        resume.Tick += delegate { resume.Stop(); Click(form, "buttonPause"); };
                        resume.Start();
                    }
                };
                Downloader(form).QueueChanged += (s, e) =>
                {
                    // The && keeps removed from counting other actions; on the third
                    // DownloadRemove the crawl is cancelled.
                    if (e.Action == SiteDownloader.QueueChangedEventArgs.QueueAction.DownloadRemove && ++removed == 3)
                    {
                        Click(form, "buttonCancel");
                    }
                };
                Find<TextBox>(form, "textBoxUrls").Text = site.Root + "gallery/index.html";
                Click(form, "buttonAdd");

                Click(form, "buttonStart");

                Assert.Equal(DownloadState.Inactive, Downloader(form).CurrentDownloadState);
                Assert.Contains(DownloadState.DownloadingPaused, states);
                Assert.Contains(DownloadState.DownloadingThrottled, states);
                // A Downloading state after the first pause shows that the resume took effect.
                Assert.True(states.IndexOf(DownloadState.DownloadingPaused) < states.LastIndexOf(DownloadState.Downloading));
                // img1 was fetched before the cancel and img6 was not, and the queue is not empty
                // after cancelling.
                Assert.True(File.Exists(Local(folder, "img1.jpg")));
                Assert.False(File.Exists(Local(folder, "img6.jpg")));
                Assert.NotEmpty(Queue(form));
            }
        }
    }
}
