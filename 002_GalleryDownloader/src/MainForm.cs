/*
 * Hosts the download queue window. Its buttons send URLs, removals, options and start, pause and
 * cancel requests to one SiteDownloader, and the downloader's events flow back to update the list
 * box, status label and progress bar. The options and queue are kept as XML under the user's
 * application data folder. They are read once at construction, and written on closing and, when
 * the AutoSaveUrls setting is on, after each queue change. Crawl runs on the UI thread, so the
 * window stays responsive only because the ApplicationUpdate event pumps messages.
 */
namespace GalleryDownloader
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Evrelix;
    using static GalleryDownloader.SiteDownloader;

    /// <summary>
    /// The main window: the download queue and the controls that drive the downloader.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// The downloader that crawls and downloads the queue.
        /// </summary>
        private SiteDownloader _downloader = new SiteDownloader ();

        /// <summary>
        /// The file that keeps the options and the queue between runs.
        /// </summary>
        private string _queueFilename = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData), "GalleryDownloader", "Queue.xml");

        /// <summary>
        /// Initializes a new instance of the <see cref="MainForm"/> class, with the saved queue.
        /// </summary>
        public MainForm ()
        {
            this.InitializeComponent ();

            // Pumping messages here lets Pause, Cancel and the progress handlers take effect while
            // Crawl still blocks the click handler that started it.
            this._downloader.ApplicationUpdate += delegate { Application.DoEvents (); };
            this._downloader.QueueChanged += this.downloader_QueueChanged;
            this._downloader.DownloadStateChanged += this.downloader_DownloadStateChanged;
            this._downloader.DownloadProgress += this.downloader_DownloadProgress;

            // Plain defaults, which a saved queue replaces with its own options.
            string home = Environment.GetFolderPath (Environment.SpecialFolder.Personal);
            this._downloader.Options = new DownloadOptionsInfo ("jpg|jpeg|gif|png", string.Empty, Path.Combine (home, "GalleryDownloader") + Path.DirectorySeparatorChar,
                5, 0, 10000000, 5000, false, "htm|html|php|asp|aspx", string.Empty, true, 30000, 600000, string.Empty, 10000000, 100, 60000);

            // The handlers are attached before loading, so any queue events raised while
            // deserializing already reach the list box; without a saved file the defaults stay.
            if (File.Exists (this._queueFilename))
            {
                this._downloader.Deserialize (File.ReadAllText (this._queueFilename));
            }
        }

        /// <summary>
        /// Writes the options and the queue to the queue file.
        /// </summary>
        private void SaveQueue ()
        {
            // CreateDirectory does nothing when the folder exists but is needed on a first save,
            // since WriteAllText does not create missing folders.
            Directory.CreateDirectory (Path.GetDirectoryName (this._queueFilename));
            File.WriteAllText (this._queueFilename, this._downloader.Serialize ());
        }

        private void buttonAdd_Click (object sender, EventArgs e)
        {
            foreach (string line in this.textBoxUrls.Lines)
            {
                // Blank or whitespace-only lines are skipped and each URL is trimmed, so a line
                // holding "  a.jpg " is queued as "a.jpg".
                if (line.Trim () != string.Empty)
                {
                    this._downloader.Add (line.Trim ());
                }
            }

            this.textBoxUrls.Clear ();
        }

        private void buttonRemove_Click (object sender, EventArgs e)
        {
            // The selection is copied first because removing from the downloader can fire
            // QueueChanged, which removes items from the list box and would change SelectedItems
            // mid-loop.
            string[] selected = new string[this.listBoxQueue.SelectedItems.Count];
            this.listBoxQueue.SelectedItems.CopyTo (selected, 0);

            foreach (string url in selected)
            {
                this._downloader.Remove (url);
            }
        }

        private void buttonClear_Click (object sender, EventArgs e)
        {
            this._downloader.Clear ();
        }

        private void buttonOptions_Click (object sender, EventArgs e)
        {
            using (OptionsDialog dialog = new OptionsDialog ())
            {
                dialog.Options = this._downloader.Options;

                // Options change only on OK; cancelling the dialog leaves the downloader's options
                // as they were.
                if (dialog.ShowDialog (this) == DialogResult.OK)
                {
                    this._downloader.Options = dialog.Options;
                    Properties.Settings.Default.Save ();
                }
            }
        }

        private void buttonStart_Click (object sender, EventArgs e)
        {
            // Crawl runs on this thread and keeps the window alive through ApplicationUpdate.
            this._downloader.Crawl ();

            if (Properties.Settings.Default.ShutdownAppOnCompletion)
            {
                this.Close ();
            }
        }

        private void buttonPause_Click (object sender, EventArgs e)
        {
            this._downloader.IsPaused = !this._downloader.IsPaused;
            this.buttonPause.Text = this._downloader.IsPaused ? "Resume" : "Pause";
        }

        private void buttonCancel_Click (object sender, EventArgs e)
        {
            this._downloader.Cancel ();
        }

        private void downloader_QueueChanged (object sender, QueueChangedEventArgs e)
        {
            switch (e.Action)
            {
                case QueueChangedEventArgs.QueueAction.Add:
                case QueueChangedEventArgs.QueueAction.PageCrawlAdd:
                    foreach (string url in e.Urls)
                    {
                        // A URL already shown is skipped, so a page crawl that reports the same
                        // link twice lists it once.
                        if (!this.listBoxQueue.Items.Contains (url))
                        {
                            this.listBoxQueue.Items.Add (url);
                        }
                    }
                    break;
                case QueueChangedEventArgs.QueueAction.Clear:
                    this.listBoxQueue.Items.Clear ();
                    break;
                // Every other action removes the URLs it names.
                default:
                    foreach (string url in e.Urls)
                    {
                        this.listBoxQueue.Items.Remove (url);
                    }
                    break;
            }

            // With AutoSaveUrls on, each queue change rewrites the whole file.
            if (Properties.Settings.Default.AutoSaveUrls)
            {
                this.SaveQueue ();
            }
        }

        private void downloader_DownloadStateChanged (object sender, EventArgs e)
        {
            this.labelStatus.Text = this._downloader.CurrentDownloadState + ": " + this._downloader.CurrentFilesCount + " of " + this._downloader.FilesCount;
            // The button text is re-read from IsPaused so it matches the state the downloader
            // reports.
            this.buttonPause.Text = this._downloader.IsPaused ? "Resume" : "Pause";
        }

        private void downloader_DownloadProgress (object sender, Net.DownloadProgressInfoEventArgs e)
        {
            this.labelUrl.Text = e.ProgressInfo.Url;
            // ProgressBar.Value throws outside its default range of 0 to 100, so the percentage is
            // clamped: -5 shows as 0 and 120 as 100.
            this.progressBarDownload.Value = Math.Max (0, Math.Min (100, e.ProgressInfo.PercentComplete));
        }

        private void MainForm_FormClosing (object sender, FormClosingEventArgs e)
        {
            // Cancel comes before saving so a running crawl is told to stop, and the queue is
            // saved here even when AutoSaveUrls is off.
            this._downloader.Cancel ();
            this.SaveQueue ();
        }
    }
}
