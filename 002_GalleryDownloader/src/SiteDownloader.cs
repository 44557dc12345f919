using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

using Evrelix;

namespace GalleryDownloader {

    /// <summary>
    /// Downloader class for sites.
    /// </summary>
    public class SiteDownloader {

        /// <summary>
        /// Written on the worker thread and read by Crawl only after the worker is idle.
        /// </summary>
        private string _content = string.Empty;
        private DownloadState _currentState = DownloadState.Inactive;
        private int _filesCount = 0;
        private bool _isPaused = false;
        private DownloadOptionsInfo _options;
        /// <summary>
        /// Filled through the out parameter in DoWork. Crawl compares it with the requested url to
        /// decide whether a page is parsed.
        /// </summary>
        private string _responseUrl = string.Empty;
        /// <summary>
        /// Path prefixes of the start urls, passed to every page parse.
        /// </summary>
        private List<string> _startUrlPaths = new List<string>();
        /// <summary>
        /// The queue, in first-in first-out order and without duplicates. While crawling it holds
        /// both page and file urls; after filtering it holds only files.
        /// </summary>
        private List<string> _urlsList = new List<string>();
        /// <summary>
        /// Set by Cancel, polled by Crawl, and reset when a crawl starts.
        /// </summary>
        private bool _userCancel = false;

        private BackgroundWorker _worker = null;

        /// <summary>
        /// Initializes a new instance of the SiteDownloader class.
        /// </summary>
        public SiteDownloader() {
            // Both flags are required, because ReportProgress and CancelAsync throw
            // InvalidOperationException on a worker that does not support them. The same worker
            // serves page fetches and file downloads, one at a time.
            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;

            _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
            _worker.ProgressChanged += new ProgressChangedEventHandler(_worker_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
        }

        /// <summary>
        /// Finalizes an instance of the SiteDownloader class.
        /// </summary>
        ~SiteDownloader() {
            // This runs on the finalizer thread, so ApplicationUpdate handlers may be invoked from
            // there while the worker is drained.
            _options = null;
            if (_worker != null) {
                _worker.CancelAsync();

                while (_worker.IsBusy) {
                    this.OnApplicationUpdate(new EventArgs());
                }
                _worker.Dispose();
                _worker = null;
            }
        }

		#region Events

		#region ApplicationUpdate Event

		private EventHandler _applicationUpdate;

		/// <summary>
		/// Occurs when something happens that might update parts of your application.
		/// </summary>
		public event EventHandler ApplicationUpdate {
			add { _applicationUpdate += value; }
			remove { _applicationUpdate -= value; }
		}

		/// <summary>
		/// Raises the ApplicationUpdate event.
		/// </summary>
		/// <param name="e">A EventArgs that contains the event data.</param>
		protected virtual void OnApplicationUpdate(EventArgs e) {
			if (_applicationUpdate != null)  {
                _applicationUpdate(this, e);
            }
		}

		#endregion

		#region DownloadProgress Event

		private EventHandler<Net.DownloadProgressInfoEventArgs> _downloadProgress;

		/// <summary>
		/// Occurs when data is downloaded.
		/// </summary>
		public event EventHandler<Net.DownloadProgressInfoEventArgs> DownloadProgress {
			add { _downloadProgress += value; }
			remove { _downloadProgress -= value; }
		}

		/// <summary>
		/// Raises the DownloadProgress event.
		/// </summary>
		/// <param name="e">A DownloadProgressInfoEventArgs that contains the event data.</param>
		protected virtual void OnDownloadProgress(Net.DownloadProgressInfoEventArgs e) {
			if (_downloadProgress != null)  {
                _downloadProgress(this, e);
            }
		}

		#endregion

        #region DownloadStateChanged Event

        private EventHandler _downloadStateChanged;

        /// <summary>
        /// Occurs when the download state is changed.
        /// </summary>
        public event EventHandler DownloadStateChanged {
            add { _downloadStateChanged += value; }
            remove { _downloadStateChanged -= value; }
        }

        /// <summary>
        /// Raises the DownloadStateChanged event.
        /// </summary>
        /// <param name="e">A EventArgs that contains the event data.</param>
        protected virtual void OnDownloadStateChanged(EventArgs e) {
            if (_downloadStateChanged != null) {
                _downloadStateChanged(this, e);
            }
        }

        #endregion

        #region QueueChanged Event

        private EventHandler<QueueChangedEventArgs> _queueChanged;

		/// <summary>
		/// Occurs when the download queue changes.
		/// </summary>
		public event EventHandler<QueueChangedEventArgs> QueueChanged {
			add { _queueChanged += value; }
			remove { _queueChanged -= value; }
		}

		/// <summary>
		/// Raises the QueueChanged event.
		/// </summary>
		/// <param name="e">A QueueChangedEventArgs that contains the event data.</param>
		protected virtual void OnQueueChanged(QueueChangedEventArgs e) {
			if (_queueChanged != null)  {
                _queueChanged(this, e);
            }
		}

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Adds a download to the queue. The url can contain multiple urls seperated by newline (\n).
        /// </summary>
        /// <param name="url">The url to download.</param>
        /// <exception cref="System.ArgumentException">url is null or empty.</exception>
        public void Add(string url) {
            if (string.IsNullOrEmpty(url)) {
                throw new ArgumentException("url is null or empty.");
            }

            // The event below reports every parsed url, including ones already queued and
            // therefore not added again.
            List<string> urlsList = Text.ParseStringSequence(url, true, true);

            for (int i = 0; i < urlsList.Count; i++) {
                if (!_urlsList.Contains(urlsList[i])) {
                    _urlsList.Add(urlsList[i]);
                }
            }
            this.OnQueueChanged(new QueueChangedEventArgs(QueueChangedEventArgs.QueueAction.Add, urlsList));
            // QueueChangedEventArgs copies the list, so clearing it after the event leaves the
            // handlers' data intact.
            urlsList.Clear();
            urlsList = null;
        }

        /// <summary>
        /// Cancels the crawl and downloads.
        /// </summary>
        public void Cancel() {
            // Cancel does nothing while Inactive. Otherwise it blocks until the worker is idle.
            // CancelAsync only signals the worker, so Crawl itself stops at its next check of
            // _userCancel.
            if (_currentState == DownloadState.Inactive) {
                return;
            }
            _userCancel = true;

            if (_worker.IsBusy) {
                _worker.CancelAsync();
            }

            while (_worker.IsBusy) {
                this.OnApplicationUpdate(new EventArgs());
            }
            this.CurrentDownloadState = DownloadState.Inactive;
        }

        /// <summary>
        /// Clears and resets the downloader.
        /// </summary>
        public void Clear() {
            // Does nothing unless Inactive, so Deserialize during a crawl keeps the existing queue
            // and appends to it.
            if (_currentState != DownloadState.Inactive) {
                return;
            }
            _content = string.Empty;
            _startUrlPaths.Clear();
            _urlsList.Clear();
            // An empty list is passed because QueueChangedEventArgs rejects null.
            List<string> urlsList = new List<string>();
            this.OnQueueChanged(new QueueChangedEventArgs(QueueChangedEventArgs.QueueAction.Clear, urlsList));
            urlsList = null;
        }

        /// <summary>
        /// Returns a value representing whether the queue contains the url.
        /// </summary>
        /// <param name="url">The url to check.</param>
        /// <returns>true if the queue contains the url; otherwise, false.</returns>
        /// <exception cref="System.ArgumentException">url is null or empty.</exception>
        public bool Contains(string url) {
            if (string.IsNullOrEmpty(url)) {
                throw new ArgumentException("url is null or empty.");
            }

            return _urlsList.Contains(url);
        }

        /// <summary>
        /// Crawls the pages for links and downloads the linked files.
        /// </summary>
        public void Crawl() {
            // Options must be assigned before Crawl, because the checks below read it without a
            // null test. Crawl does nothing when the queue or any required option string is empty.
            _userCancel = false;

            //Quit if the queue is empty
            if (_urlsList.Count == 0 || string.IsNullOrEmpty(_options.DownloadExtensions) || string.IsNullOrEmpty(_options.LocalStoragePath) ||
                string.IsNullOrEmpty(_options.PageExtensions)) {
                return;
            }
            // RemoveEmptyEntries drops blanks. "jpg||png" gives two extensions, and an empty
            // ignore text gives no entries and so matches nothing.
            char[] separators = new char[] { '|' };
            string[] downloadExts = _options.DownloadExtensions.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            string[] downloadIgnoreText = _options.DownloadIgnoreText.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            string[] pageExts = _options.PageExtensions.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            string[] pageIgnoreText = _options.PageIgnoreText.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            //Populate a list of start urls
            _startUrlPaths.Clear();

            // Start paths come from queued urls that neither end with a download extension nor
            // contain page ignore text. Duplicate paths are collapsed, and the result is handed to
            // every parse call.
            for (int i = 0; i < _urlsList.Count; i++) {
                string url = _urlsList[i];

                if (!Text.EndsWithStrings(url, downloadExts, false) && !Text.ContainsStrings(url, pageIgnoreText, false)) {
                    url = Net.GetUrlPath(url);

                    if (!_startUrlPaths.Contains(url)) {
                        _startUrlPaths.Add(url);
                    }
                }
            }

            if (!Directory.Exists(_options.LocalStoragePath)) {
                Directory.CreateDirectory(_options.LocalStoragePath);
            }
            int index = 0;
            List<string> urlsList = new List<string>();

            //Start the crawling of pages until no new links have been found and the urlsList is populated
            this.CurrentDownloadState = DownloadState.CrawlingPages;

            // _urlsList grows while this loop walks it, because every parsed page appends its new
            // links. The bound is therefore read on each pass, and crawling ends once index
            // catches up and no new links are added. Urls that fail the page test stay in the
            // queue and are only filtered after crawling.
            try {
                //Go through all urls in the queue
                while (index < _urlsList.Count) {
                    string url = _urlsList[index];
                    bool goodToGo = true;

                    if (_options.CrawlAllPages) {
                        // With CrawlAllPages the page extension test is dropped. Any url that
                        // neither ends with a download extension nor contains page ignore text is
                        // fetched as a page.
                        goodToGo = (!Text.ContainsStrings(url, pageIgnoreText, false) && !Text.EndsWithStrings(url, downloadExts, false));
                    } else {
                        goodToGo = Text.EndsWithStrings(url, pageExts, false) && !Text.ContainsStrings(url, pageIgnoreText, false) && !Text.EndsWithStrings(url, downloadExts, false);
                    }

                    if (goodToGo) {
                        //Begin the page download
                        _worker.RunWorkerAsync(url);

                        //Wait for the download to complete
                        while (_worker.IsBusy) {
                            // Crawl runs on the caller's thread and spins here until the worker is
                            // idle. ApplicationUpdate handlers are what let that thread handle
                            // other work meanwhile. That includes BackgroundWorker progress and
                            // completion callbacks, which are posted to the starting thread when
                            // it has a synchronization context.
                            this.OnApplicationUpdate(new EventArgs());
                        }

                        // A page is skipped when nothing was downloaded, or when the response url
                        // no longer starts with the page's own path, so such pages are not parsed.
                        // Either way index advances, so each queued url is fetched at most once.
                        if (_content == string.Empty || !_responseUrl.StartsWith(Net.GetUrlPath(url))) {
                            index = index + 1;
                            this.OnApplicationUpdate(new EventArgs());
                            continue;
                        }

                        // When the server answered with the same address plus a trailing slash,
                        // the slash is kept so both parse passes receive the address the server
                        // actually used.
                        if (_responseUrl == url + @"/") {
                            url += @"/";
                        }

                        // First pass: href links limited to page extensions become further pages
                        // to crawl. Both passes get _startUrlPaths and the depth and height limits
                        // from the options.
                        urlsList = Net.ParseHtmlPage(_startUrlPaths, url, _content, new string[] { "href" }, _options.PageExtensions.Split(separators), new string[] { }, _options.DownloadExtensions.Split(separators), _options.MaximumCrawlDepth, _options.MaximumCrawlHeight);

                        //Merge results
                        for (int i = 0; i < urlsList.Count; i++) {
                            string currentUrl = urlsList[i];

                            if (!_urlsList.Contains(currentUrl)) {
                                _urlsList.Add(currentUrl);
                                this.OnApplicationUpdate(new EventArgs());
                            }
                        }
                        this.OnQueueChanged(new QueueChangedEventArgs(QueueChangedEventArgs.QueueAction.PageCrawlAdd, urlsList));
                        urlsList.Clear();
                        urlsList = null;

                        // Second pass: src and href links limited to download extensions, minus
                        // those containing the download ignore text. These are the files fetched
                        // after crawling.
                        urlsList = Net.ParseHtmlPage(_startUrlPaths, url, _content, new string[] { "src", "href" }, _options.DownloadExtensions.Split(separators), downloadIgnoreText, new string[] { }, _options.MaximumCrawlDepth, _options.MaximumCrawlHeight);

                        //Merge results
                        for (int i = 0; i < urlsList.Count; i++) {
                            string currentUrl = urlsList[i];

                            if (!_urlsList.Contains(currentUrl)) {
                                _urlsList.Add(currentUrl);
                                this.OnApplicationUpdate(new EventArgs());
                            }
                        }
                        this.OnQueueChanged(new QueueChangedEventArgs(QueueChangedEventArgs.QueueAction.PageCrawlAdd, urlsList));
                        urlsList.Clear();
                        urlsList = null;

                        // Cancellation while crawling is only noticed after a fetched page has
                        // been merged; skipped urls do not check it.
                        if (_userCancel) {
                            this.CurrentDownloadState = DownloadState.Inactive;
                            return;
                        }
                    }
                    index = index + 1;
                    this.OnApplicationUpdate(new EventArgs());
                }
            }  catch {
                // A crawl that fails ends here, and the downloader is free again.
                this.CurrentDownloadState = DownloadState.Inactive;
                // Returning here skips the filtering below. The queue keeps every page and file
                // url merged before the failure.
                return;
            }

            index = 0;
            this.OnApplicationUpdate(new EventArgs());

            //Remove non-allowed extensions, and remove keywords
            urlsList = new List<string>();

            // Walks backwards so RemoveAt(i) only shifts entries already visited. A url is dropped
            // when it lacks a download extension, ends with a page extension, or contains download
            // ignore text. An extension listed in both sets is therefore treated as a page. All
            // removed urls are reported together in one PageCrawlRemove event.
            for (int i = _urlsList.Count - 1; i >= 0; i--) {
                string url = _urlsList[i];

                if (!Text.EndsWithStrings(url, downloadExts, false) || Text.EndsWithStrings(url, pageExts, false) || Text.ContainsStrings(url, downloadIgnoreText, false)) {
                    urlsList.Add(url);
                    _urlsList.RemoveAt(i);
                }
            }
            this.OnQueueChanged(new QueueChangedEventArgs(QueueChangedEventArgs.QueueAction.PageCrawlRemove, urlsList));
            urlsList.Clear();
            urlsList = null;
            downloadExts = null;
            downloadIgnoreText = null;
            pageExts = null;
            pageIgnoreText = null;
            this.OnApplicationUpdate(new EventArgs());

            //Check to see if the files already exist
            if (!_options.OverwriteIfExists) {
                urlsList = new List<string>();

                for (int i = _urlsList.Count - 1; i >= 0; i--) {
                    string url = _urlsList[i];

                    //Convert url to save path
                    string localFile = _options.LocalStoragePath.TrimEnd('\\', '/') + @"\" + url.Substring(url.IndexOf("://") + 3);
                    localFile = localFile.Replace(@"/", @"\");

                    if (File.Exists(localFile)) {
                        urlsList.Add(url);
                        _urlsList.RemoveAt(i);
                    }
                }
                this.OnQueueChanged(new QueueChangedEventArgs(QueueChangedEventArgs.QueueAction.DownloadFileExists, urlsList));
                urlsList.Clear();
                urlsList = null;
            }
            this.OnApplicationUpdate(new EventArgs());

            //Download all the files
            try {
                this.CurrentDownloadState = DownloadState.Downloading;

                // _filesCount is the queue size when downloading starts. FilesCount minus the
                // remaining count is therefore the number of files attempted so far.
                _filesCount = _urlsList.Count;
                long totalBytes = 0;

                // Files are taken from the head of the queue one at a time. Index 0 is the current
                // file until it is removed below.
                while (_urlsList.Count > 0) {
                    //Throttling
                    if (_options.ThrottleInterval > 0) {
                        // The enclosing check means a ThrottleInterval of 0 or less disables both
                        // triggers. The file trigger fires when the attempted count is above 1 and
                        // a multiple of ThrottleFilesCount. Example: FilesCount 250, 150 left and
                        // ThrottleFilesCount 100 give 100 attempted, and 100 % 100 == 0, so a
                        // pause follows.
                        if (_options.ThrottleFilesCount > 0 && this.FilesCount - _urlsList.Count > 1 && (this.FilesCount - _urlsList.Count) % _options.ThrottleFilesCount == 0) {
                            this.CurrentDownloadState = DownloadState.DownloadingThrottled;
                        }

                        // totalBytes adds up the sizes found on disk since the last pause and is
                        // reset only when a pause starts, so both triggers share one pause.
                        if (_options.ThrottleBytes > 0 && totalBytes >= _options.ThrottleBytes) {
                            this.CurrentDownloadState = DownloadState.DownloadingThrottled;
                        }

                        if (this.CurrentDownloadState == DownloadState.DownloadingThrottled) {
                            totalBytes = 0;
                            Stopwatch totalTime = new Stopwatch();
                            totalTime.Start();

                            // Busy-waits on a Stopwatch instead of sleeping, so ApplicationUpdate
                            // keeps firing and a cancel cuts the pause short. While waiting the
                            // state is DownloadingThrottled. IsPaused cannot change that state,
                            // and it suppresses progress events.
                            while (totalTime.ElapsedMilliseconds < _options.ThrottleInterval) {
                                this.OnApplicationUpdate(new EventArgs());

                                if (_userCancel) {
                                    break;
                                }
                            }
                            totalTime.Stop();
                            totalTime = null;
                            this.CurrentDownloadState = DownloadState.Downloading;
                        }
                    }

                    if (_userCancel) {
                        break;
                    }
                    string url = _urlsList[0];

                    //Convert url to save path
                    string localFile = _options.LocalStoragePath.TrimEnd('\\', '/') + @"\" + url.Substring(url.IndexOf("://") + 3);
                    // Same mapping as the existence check above. The two must stay identical, or
                    // that check would look at a different file from the one written here.
                    localFile = localFile.Replace(@"/", @"\");

                    //Begin the file download
                    Net.DownloadProgressInfo downloadProgressInfo = new Net.DownloadProgressInfo(url, localFile, 0, 0);
                    _worker.RunWorkerAsync(downloadProgressInfo);

                    //Wait for the download to complete
                    while (_worker.IsBusy || _isPaused) {
                        // The wait also holds while paused, so a finished file does not start the
                        // next one until the download is resumed. A cancel clears the pause flag
                        // so this loop can end. The state then stays as it was until the finally
                        // block sets Inactive.
                        this.OnApplicationUpdate(new EventArgs());

                        if (_userCancel) {
                            _isPaused = false;
                        }
                    }

                    // On cancel the current url is left at the head of the queue, not removed.
                    if (_userCancel) {
                        break;
                    }

                    //Check to see how much was downloaded
                    if (File.Exists(localFile)) {
                        // Whatever file sits at the path counts toward the byte throttle, and a
                        // zero-length file is deleted rather than kept.
                        FileInfo fileInfo = new FileInfo(localFile);
                        totalBytes = totalBytes + fileInfo.Length;

                        if (fileInfo.Length == 0) {
                            fileInfo.Delete();
                        }
                        fileInfo = null;
                    }
                    // The url leaves the queue after its attempt whether or not a file was
                    // written.
                    urlsList = new List<string>();
                    urlsList.Add(_urlsList[0]);
                    _urlsList.RemoveAt(0);
                    this.OnQueueChanged(new QueueChangedEventArgs(QueueChangedEventArgs.QueueAction.DownloadRemove, urlsList));
                    urlsList.Clear();
                    urlsList = null;
                    this.OnApplicationUpdate(new EventArgs());
                }
            } catch (Exception ex) {
                throw ex;
            }
            finally {
                // Waits for the worker before going Inactive. RunWorkerAsync on a busy
                // BackgroundWorker throws InvalidOperationException, so a later Crawl must not
                // find it busy.
                while (_worker.IsBusy) {
                    this.OnApplicationUpdate(new EventArgs());
                }
                this.CurrentDownloadState = DownloadState.Inactive;
            }
        }

        /// <summary>
        /// Parses the Xml data and sets the contained options. Overwrites the current options.
        /// </summary>
        /// <param name="xmlData">The Xml data to parse.</param>
        /// <exception cref="System.ArgumentException">xmlData is null or empty.</exception>
        public void Deserialize(string xmlData) {
            if (string.IsNullOrEmpty(xmlData)) {
                throw new ArgumentException("xmlData is null or empty.");
            }
            StringReader stringReader = new StringReader(xmlData);
            XmlReader xmlReader = XmlReader.Create(stringReader);

            try {
                this.Clear();

                while (xmlReader.Read()) {
                    // ReadOuterXml consumes the whole options element, so this loop never sees its
                    // children and the reader moves past it.
                    if (xmlReader.Name == "DownloadOptionsInfo") {
                        _options = new DownloadOptionsInfo(xmlReader.ReadOuterXml());
                    }
                    // Each Url element is queued through Add, which skips duplicates and raises
                    // QueueChanged.
                    if (xmlReader.Name == "Url") {
                        string url = xmlReader.ReadString();

                        if (!string.IsNullOrEmpty(url)) {
                            this.Add(url);
                        }
                    }
                }
            } catch (Exception ex) {
                throw ex;
            } finally {
                xmlReader = null;
                stringReader.Close();
                stringReader.Dispose();
                stringReader = null;
            }
        }

        /// <summary>
        /// Removes the url specified from the queue.
        /// </summary>
        /// <param name="url">url The url to remove.</param>
        /// <exception cref="System.ArgumentException">url is null or empty.</exception>
        public void Remove(string url) {
            if (string.IsNullOrEmpty(url)) {
                throw new ArgumentException("url is null or empty.");
            }
            // QueueChanged is raised even when the url was not in the queue.
            _urlsList.Remove(url);
            List<string> urlsList = new List<string>(1);
            urlsList.Add(url);
            this.OnQueueChanged(new QueueChangedEventArgs(QueueChangedEventArgs.QueueAction.Remove, urlsList));
        }

        /// <summary>
        /// Converts the options and queue to XmlData for easy saving.
        /// </summary>
        /// <returns>A System.String containing XmlData.</returns>
        public string Serialize() {
            XmlWriterSettings settings = new XmlWriterSettings();
            // Fragment conformance means no XML declaration is written.
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            StringBuilder stringBuilder = new StringBuilder();
            XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, settings);

            // The output is a SiteDownloader element holding the raw options fragment and a urls
            // element with one Url per queued url. Deserialize reads back by the
            // DownloadOptionsInfo and Url names. WriteRaw inserts the options text unescaped, so
            // it must already be well-formed. Options must be non-null here.
            xmlWriter.WriteStartElement("SiteDownloader");
            xmlWriter.WriteRaw(_options.Serialize());

            xmlWriter.WriteStartElement("urls");

            for (int i = 0; i < _urlsList.Count; i++) {
                xmlWriter.WriteElementString("Url", _urlsList[i]);
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            xmlWriter.Flush();
            xmlWriter.Close();
            xmlWriter = null;
            settings = null;
            return stringBuilder.ToString();
        }

        #endregion

        #region BackgroundWorker Event Handlers

        private void _worker_DoWork(object sender, DoWorkEventArgs e) {
            //Crawling pages
            if (_currentState == DownloadState.CrawlingPages) {
                // DoWork picks its job from _currentState, not from the argument. The state must
                // be CrawlingPages or Downloading before RunWorkerAsync is called; in any other
                // state the worker does nothing and leaves _content and _responseUrl as they were.
                _content = Evrelix.Net.DownloadString((string)e.Argument, _options.RequestTimeout, _options.DownloadTimeout, true, _options.UserAgent, out _responseUrl);
            }

            //Downloading files
            if (_currentState == DownloadState.Downloading) {
                // This branch only runs while Downloading, where Crawl passes a
                // Net.DownloadProgressInfo. Any other argument type would fail this cast.
                Net.DownloadProgressInfo downloadProgressInfo = (Net.DownloadProgressInfo)e.Argument;

                e.Result = Evrelix.Net.DownloadFile(_worker, downloadProgressInfo.Url, downloadProgressInfo.Filename, _options.RequestTimeout, _options.DownloadTimeout, _options.OverwriteIfExists, _options.MinimumFileSize, _options.MaximumFileSize, true, _options.UserAgent, out _responseUrl);
            }
        }

        private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // Progress is forwarded only in the plain Downloading state, so nothing is reported
            // while paused or throttled. UserState must be a Net.DownloadProgressInfo.
            if (_currentState == DownloadState.Downloading && !_isPaused) {
                this.OnDownloadProgress(new Net.DownloadProgressInfoEventArgs((Net.DownloadProgressInfo)e.UserState));
            }
        }
        
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
		}

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current state of the download.
        /// </summary>
        public DownloadState CurrentDownloadState {
            get { return _currentState; }
            private set {
                // Every assignment raises DownloadStateChanged, even when the value does not
                // change.
                _currentState = value;
                this.OnDownloadStateChanged(new EventArgs());
            }
        }

        /// <summary>
        /// Gets a System.Int32 containing the current amount of files left to download.
        /// </summary>
        public int CurrentFilesCount {
            // During crawling this also counts page urls. Only after filtering does it equal the
            // files left.
            get { return _urlsList.Count; }
        }

        /// <summary>
        /// Gets a System.Int32 containing the amount of files downloaded.
        /// </summary>
        public int FilesCount {
            get { return _filesCount; }
        }

        /// <summary>
        /// Gets a value indicating whether the SiteDownloader is currently performing an asynchronous operation.
        /// </summary>
        public bool IsBusyAsync {
            get { return _worker.IsBusy; }
        }

        /// <summary>
        /// Gets a value indicating whether the SiteDownloader is currently paused.
        /// </summary>
        public bool IsPaused {
            get { return _isPaused; }
            set {
                // Pausing only takes effect from Downloading, and resuming only from
                // DownloadingPaused. Other states ignore the value.
                if (_currentState == DownloadState.Downloading && value) {
                    this.CurrentDownloadState = DownloadState.DownloadingPaused;
                    _isPaused = true;
                }

                if (_currentState == DownloadState.DownloadingPaused && !value) {
                    this.CurrentDownloadState = DownloadState.Downloading;
                    _isPaused = false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the SiteDownloader is currently throttled.
        /// </summary>
        public bool IsThrottled {
            get {
                if (_currentState != DownloadState.DownloadingThrottled) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the download options for the site. Setting is ignored while crawling and downloading.
        /// </summary>
        public DownloadOptionsInfo Options {
            get { return _options; }
            set {
                // Ignored without notice unless Inactive, so options cannot change during a crawl.
                if (_currentState == DownloadState.Inactive) {
                    _options = value;
                }
            }
        }

        #endregion

        #region Classes

        /// <summary>
        /// Specifies the options to use while crawling pages and downloading files.
        /// </summary>
        public sealed class DownloadOptionsInfo {

            private bool _crawlAllPages = true;
            private string _downloadExtensions = string.Empty;
            private string _downloadIgnoreText = string.Empty;
            /// <summary>
            /// Timeouts and the throttle interval are in milliseconds: 600000 is ten minutes, 30000
            /// thirty seconds, 60000 one minute.
            /// </summary>
            private int _downloadTimeout = 600000;
            private string _localStoragePath = string.Empty;
            private int _maxCrawlDepth = 5;
            private int _maxCrawlHeight = 0;
            private long _maxFileSize = 10000000;
            private long _minFileSize = 5000;
            private bool _overwriteIfExists = false;
            private string _pageExtensions = string.Empty;
            private string _pageIgnoreText = string.Empty;
            private int _requestTimeout = 30000;
            private int _throttleBytes = 10000000;
            private int _throttleFilesCount = 100;
            private int _throttleInterval = 60000;
            private string _userAgent = @"Mozilla/4.0 (compatible; MSIE 7.0; Win32)";

            /// <summary>
            /// Initializes a new instance of the DownloadOptionsInfo class.
            /// </summary>
            /// <param name="downloadExtensions">The extensions of the types of files allowed to download.</param>
            /// <param name="downloadIgnoreText">The text to ignore while parsing links.</param>
            /// <param name="localPath">The path to store downloaded files locally.</param>
            /// <param name="maxdepth">The maximum crawl depth.</param>
            /// <param name="maxHeight">This value limits which links are crawled based on depth. Setting this to 0 applies no limit. Setting this to a value greater than 0 causes the downloader to only crawl links within the depth of the maxDepth setting relative to the maxHeight setting. Example: if maxdepth is 4 and maxHeight is 3, the a link with a depth of 3 will have links parsed up to a depth of 7.</param>
            /// <param name="maxFileSize">The maximum file size to download.</param>
            /// <param name="minFileSize">The minimum file size to download.</param>
            /// <param name="overwrite">true to overwrite files that already exist; otherwise, false.</param>
            /// <param name="pageExtensions">The extensions of the html pages to crawl.</param>
            /// <param name="pageIgnoreText">The text to ignore while parsing links.</param>
            /// <param name="requestTimeout">The amount of time in milliseconds until a web request times out while contacting a server.</param>
            /// <param name="downloadTimeout">The amount of time in milliseconds until a web request times out while downloading.</param>
            /// <param name="userAgent">The user agent sent to a server when making a request.</param>
            /// <param name="throttleBytes">Throttle after downloading X amount of bytes. 0 disables the option.</param>
            /// <param name="throttleFilesCount">Throttle after X files have been attempted to download. 0 disables the option.</param>
            /// <param name="throttleInterval">The amount of time in milliseconds to pause downloading when throttled.</param>
            /// <exception cref="System.ArgumentException">downloadExtensions is null or empty.
            /// localPath is null or empty.
            /// pageExtensions is null or empty.</exception>
            /// <exception cref="System.ArgumentNullException">downloadIgnoreText is null.
            /// pageIgnoreText is null.
            /// userAgent is null.</exception>
            public DownloadOptionsInfo(string downloadExtensions, string downloadIgnoreText, string localPath, int maxdepth, int maxHeight, long maxFileSize, long minFileSize, bool overwrite, string pageExtensions, string pageIgnoreText, bool crawlAllPages, int requestTimeout, int downloadTimeout, string userAgent, int throttleBytes, int throttleFilesCount, int throttleInterval) {
                if (string.IsNullOrEmpty(downloadExtensions)) {
                    throw new ArgumentException("downloadExtensions is null or empty.");
                }
                if (downloadIgnoreText == null) {
                    throw new ArgumentNullException("downloadIgnoreText");
                }
                if (string.IsNullOrEmpty(localPath)) {
                    throw new ArgumentException("localPath is null or empty.");
                }
                if (string.IsNullOrEmpty(pageExtensions)) {
                    throw new ArgumentException("pageExtensions is null or empty.");
                }
                if (pageIgnoreText == null) {
                    throw new ArgumentNullException("pageIgnoreText");
                }
                if (userAgent == null) {
                    throw new ArgumentNullException("userAgent");
                }
                _downloadExtensions = downloadExtensions;
                _downloadIgnoreText = downloadIgnoreText;
                _downloadTimeout = downloadTimeout;
                _localStoragePath = localPath;
                _maxCrawlDepth = maxdepth;
                _maxCrawlHeight = maxHeight;
                _maxFileSize = maxFileSize;
                _minFileSize = minFileSize;
                _overwriteIfExists = overwrite;
                _pageExtensions = pageExtensions;
                _pageIgnoreText = pageIgnoreText;
                _requestTimeout = requestTimeout;
                _crawlAllPages = crawlAllPages;
                _throttleBytes = throttleBytes;
                _throttleFilesCount = throttleFilesCount;
                _throttleInterval = throttleInterval;

                // An empty user agent keeps the default above; null was rejected earlier.
                if (userAgent != string.Empty) {
                    _userAgent = userAgent;
                }
            }

            /// <summary>
            /// Initializes a new instance of the DownloadOptionsInfo class.
            /// </summary>
            /// <param name="xmlData">The Xml data containing serialized options.</param>
            /// <exception cref="System.ArgumentException">xmlData is null or empty.</exception>
            public DownloadOptionsInfo(string xmlData) {
                if (string.IsNullOrEmpty(xmlData)) {
                    throw new ArgumentException("xmlData is null or empty.");
                }
                StringReader stringReader = new StringReader(xmlData);
                XmlReader xmlReader = XmlReader.Create(stringReader);

                try {
                    while (xmlReader.Read()) {
                        if (xmlReader.Name == "CrawlAllPages") {
                            // A value that fails to parse sets the field to false or 0 through
                            // TryParse, not back to its default. A missing element keeps the
                            // default.
                            bool.TryParse(xmlReader.ReadString(), out _crawlAllPages);
                        }
                        if (xmlReader.Name == "DownloadExtensions") {
                            _downloadExtensions = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "DownloadIgnoreText") {
                            _downloadIgnoreText = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "DownloadTimeout") {
                            int.TryParse(xmlReader.ReadString(), out _downloadTimeout);
                        }
                        if (xmlReader.Name == "LocalStoragePath") {
                            _localStoragePath = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "MaxCrawlDepth") {
                            int.TryParse(xmlReader.ReadString(), out _maxCrawlDepth);
                        }
                        if (xmlReader.Name == "MaxCrawlHeight") {
                            int.TryParse(xmlReader.ReadString(), out _maxCrawlHeight);
                        }
                        if (xmlReader.Name == "MaxFileSize") {
                            long.TryParse(xmlReader.ReadString(), out _maxFileSize);
                        }
                        if (xmlReader.Name == "MinFileSize") {
                            long.TryParse(xmlReader.ReadString(), out _minFileSize);
                        }
                        if (xmlReader.Name == "OverwriteIfExists") {
                            bool.TryParse(xmlReader.ReadString(), out _overwriteIfExists);
                        }
                        if (xmlReader.Name == "PageExtensions") {
                            _pageExtensions = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "PageIgnoreText") {
                            _pageIgnoreText = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "RequestTimeout") {
                            int.TryParse(xmlReader.ReadString(), out _requestTimeout);
                        }
                        if (xmlReader.Name == "ThrottleBytes") {
                            int.TryParse(xmlReader.ReadString(), out _throttleBytes);
                        }
                        if (xmlReader.Name == "ThrottleFilesCount") {
                            int.TryParse(xmlReader.ReadString(), out _throttleFilesCount);
                        }
                        if (xmlReader.Name == "ThrottleInterval") {
                            int.TryParse(xmlReader.ReadString(), out _throttleInterval);
                        }
                        if (xmlReader.Name == "UserAgent") {
                            // Unlike the other constructor, an empty UserAgent element replaces
                            // the default with an empty string.
                            _userAgent = xmlReader.ReadString();
                        }
                    }

                    // Validated after reading, so absent or empty required elements fail here,
                    // since those strings start out empty.
                    if (string.IsNullOrEmpty(_downloadExtensions)) {
                        throw new ArgumentException("downloadExtensions is null or empty.");
                    }
                    if (_downloadIgnoreText == null) {
                        throw new ArgumentNullException("downloadIgnoreText");
                    }
                    if (string.IsNullOrEmpty(_localStoragePath)) {
                        throw new ArgumentException("localPath is null or empty.");
                    }
                    if (string.IsNullOrEmpty(_pageExtensions)) {
                        throw new ArgumentException("pageExtensions is null or empty.");
                    }
                    if (_pageIgnoreText == null) {
                        throw new ArgumentNullException("_pageIgnoreText");
                    }
                } catch (Exception ex) {
                    throw ex;
                } finally {
                    xmlReader = null;
                    stringReader.Close();
                    stringReader.Dispose();
                    stringReader = null;
                }
            }

            /// <summary>
            /// Gets a value whether all paged are crawled, even if they do not have the extensions needed or have texts to ignore.
            /// </summary>
            public bool CrawlAllPages {
                get { return _crawlAllPages; }
            }

            /// <summary>
            /// Gets a System.String containing the extensions of the types of files allowed to download.
            /// </summary>
            public string DownloadExtensions {
                get { return _downloadExtensions; }
            }

            /// <summary>
            /// Gets a System.String containing the text to ignore while parsing links.
            /// </summary>
            public string DownloadIgnoreText {
                get { return _downloadIgnoreText; }
            }

            /// <summary>
            /// Gets a System.Int32 containing the amount of time in milliseconds until a web request times out while downloading.
            /// </summary>
            public int DownloadTimeout {
                get { return _downloadTimeout; }
            }

            /// <summary>
            /// Gets a System.String containing the path to store downloaded files locally.
            /// </summary>
            public string LocalStoragePath {
                get { return _localStoragePath; }
            }

            /// <summary>
            /// Gets a System.Int32 containing maximum crawl depth.
            /// </summary>
            public int MaximumCrawlDepth {
                get { return _maxCrawlDepth; }
            }

            /// <summary>
            /// Gets a System.Int32 containing this value limits which links are crawled based on depth. 0 applies no limit. Values greater than 0 cause the downloader to only crawl links within the depth of the maxDepth setting relative to the maxHeight setting. Example: if maxdepth is 4 and maxHeight is 3, the a link with a depth of 3 will have links parsed up to a depth of 7.
            /// </summary>
            public int MaximumCrawlHeight {
                get { return _maxCrawlHeight; }
            }

            /// <summary>
            /// Gets a System.Int64 containing the maximum file size to download.
            /// </summary>
            public long MaximumFileSize {
                get { return _maxFileSize; }
            }

            /// <summary>
            /// Gets a System.Int64 containing the minimum file size to download.
            /// </summary>
            public long MinimumFileSize {
                get { return _minFileSize; }
            }

            /// <summary>
            /// Gets a System.Boolean value indicating whether to overwrite files that already exist.
            /// </summary>
            public bool OverwriteIfExists {
                get { return _overwriteIfExists; }
            }

            /// <summary>
            /// Gets a System.String containing the extensions of thte html pages to crawl.
            /// </summary>
            public string PageExtensions {
                get { return _pageExtensions; }
            }

            /// <summary>
            /// Gets a System.String containing the text to ignore while parsing links.
            /// </summary>
            public string PageIgnoreText {
                get { return _pageIgnoreText; }
            }

            /// <summary>
            /// Gets a System.Int32 containing the amount of time in milliseconds until a web request times out while contacting a server.
            /// </summary>
            public int RequestTimeout {
                get { return _requestTimeout; }
            }

            /// <summary>
            /// Gets the a System.Int32 containing the amount of bytes to download before the downloader throttles itself.
            /// </summary>
            public int ThrottleBytes {
                get { return _throttleBytes; }
            }

            /// <summary>
            /// Gets the a System.Int32 containing the amount of files to attempt to download before the downloader throttles itself.
            /// </summary>
            public int ThrottleFilesCount {
                get { return _throttleFilesCount; }
            }

            /// <summary>
            /// Gets the a System.Int32 containing the amount of time in milliseconds to pause downloading when throttled.
            /// </summary>
            public int ThrottleInterval {
                get { return _throttleInterval; }
            }

            /// <summary>
            /// Gets a System.String containing the user agent sent to a server when making a request.
            /// </summary>
            public string UserAgent {
                get { return _userAgent; }
            }

            /// <summary>
            /// Converts the options to XmlData for easy saving.
            /// </summary>
            /// <returns>A System.String containing XmlData.</returns>
            public string Serialize() {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.ConformanceLevel = ConformanceLevel.Fragment;

                StringBuilder stringBuilder = new StringBuilder();
                XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, settings);

                // Element names must match those the xml constructor reads.
                xmlWriter.WriteStartElement("DownloadOptionsInfo");
                xmlWriter.WriteElementString("CrawlAllPages", _crawlAllPages.ToString());
                xmlWriter.WriteElementString("DownloadExtensions", _downloadExtensions);
                xmlWriter.WriteElementString("DownloadIgnoreText", _downloadIgnoreText);
                xmlWriter.WriteElementString("DownloadTimeout", _downloadTimeout.ToString());
                xmlWriter.WriteElementString("LocalStoragePath", _localStoragePath);
                xmlWriter.WriteElementString("MaxCrawlDepth", _maxCrawlDepth.ToString());
                xmlWriter.WriteElementString("MaxCrawlHeight", _maxCrawlHeight.ToString());
                xmlWriter.WriteElementString("MaxFileSize", _maxFileSize.ToString());
                xmlWriter.WriteElementString("MinFileSize", _minFileSize.ToString());
                xmlWriter.WriteElementString("OverwriteIfExists", _overwriteIfExists.ToString());
                xmlWriter.WriteElementString("PageExtensions", _pageExtensions);
                xmlWriter.WriteElementString("PageIgnoreText", _pageIgnoreText);
                xmlWriter.WriteElementString("RequestTimeout", _requestTimeout.ToString());
                xmlWriter.WriteElementString("ThrottleBytes", _throttleBytes.ToString());
                xmlWriter.WriteElementString("ThrottleFilesCount", _throttleFilesCount.ToString());
                xmlWriter.WriteElementString("ThrottleInterval", _throttleInterval.ToString());
                xmlWriter.WriteElementString("UserAgent", _userAgent);
                xmlWriter.WriteEndElement();

                xmlWriter.Flush();
                xmlWriter.Close();
                xmlWriter = null;
                settings = null;
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Provides data for the SiteDownloader.QueueChanged event.
        /// </summary>
        public sealed class QueueChangedEventArgs : EventArgs {
            private QueueAction _action = QueueAction.Unknown;
            private List<string> _urls = new List<string>();

            /// <summary>
            /// Initializes a new instance of the QueueChangedEventArgs class.
            /// </summary>
            /// <param name="action">Performed queue action.</param>
            /// <param name="urls">Url changed.</param>
            /// <exception cref="System.ArgumentNullException">urls is null.</exception>
            public QueueChangedEventArgs(QueueAction action, List<string> urls) {
                if (urls == null) {
                    throw new ArgumentNullException("urls");
                }
                _action = action;

                // Copies the urls so callers may clear or reuse their list after raising the
                // event.
                for (int i = 0; i < urls.Count; i++) {
                    _urls.Add(urls[i]);
                }
            }

            /// <summary>
            /// Finalizes an instance of the QueueChangedEventArgs class.
            /// </summary>
            ~QueueChangedEventArgs() {
                _urls.Clear();
                _urls = null;
            }

            /// <summary>
            /// Gets the performed queue action.
            /// </summary>
            public QueueAction Action {
                get { return _action; }
            }

            /// <summary>
            /// Gets the url changed.
            /// </summary>
            public List<string> Urls {
                get { return _urls; }
            }

            /// <summary>
            /// Specifies the action performed on the queue.
            /// </summary>
            public enum QueueAction {

                /// <summary>
                /// Unknown action.
                /// </summary>
                Unknown,

                /// <summary>
                /// Urls were added.
                /// </summary>
                Add,

                /// <summary>
                /// Urls were removed.
                /// </summary>
                Remove,

                /// <summary>
                /// Urls were added while crawling pages.
                /// </summary>
                PageCrawlAdd,

                /// <summary>
                /// Urls were removed after crawling pages.
                /// </summary>
                PageCrawlRemove,

                /// <summary>
                /// Urls were removed because the files already exist.
                /// </summary>
                DownloadFileExists,

                /// <summary>
                /// Urls were removed after downloading.
                /// </summary>
                DownloadRemove,

                /// <summary>
                /// The queue was cleared.
                /// </summary>
                Clear
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Specifies the current state of the download.
        /// </summary>
        public enum DownloadState {

            /// <summary>
            /// Currently inactive.
            /// </summary>
            Inactive,

            /// <summary>
            /// Crawling pages.
            /// </summary>
            CrawlingPages,

            /// <summary>
            /// Downloading files.
            /// </summary>
            Downloading,

            /// <summary>
            /// Currently paused.
            /// </summary>
            DownloadingPaused,

            /// <summary>
            /// Currently throttled.
            /// </summary>
            DownloadingThrottled
        }

        #endregion
    }
}
