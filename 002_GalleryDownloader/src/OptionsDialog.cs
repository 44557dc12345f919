/*
 * Shows a DownloadOptionsInfo in the dialog's controls and builds a new one from them when OK is
 * clicked. The caller assigns Options, whose setter copies each value into a control, with
 * millisecond timeouts shown as whole seconds. On OK, the handler reads the controls back,
 * multiplies the seconds by 1000 and replaces the stored options. If the constructor throws
 * ArgumentException, the dialog stays open. The autosave and shutdown checkboxes are not part of
 * the options; they are read from and written to the application settings.
 */
namespace GalleryDownloader
{
    using System;
    using System.Windows.Forms;
    using static GalleryDownloader.SiteDownloader;

    /// <summary>
    /// The Options dialog box.
    /// </summary>
    public partial class OptionsDialog : Form
    {
        /// <summary>
        /// The download options.
        /// </summary>
        private DownloadOptionsInfo _options;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsDialog"/> class.
        /// </summary>
        public OptionsDialog ()
        {
            this.InitializeComponent ();
        }

        /// <summary>
        /// Gets or sets the download options.
        /// </summary>
        public DownloadOptionsInfo Options
        {
            get
            {
                return this._options;
            }

            set
            {
                // Assigning null stores null and leaves the controls showing whatever they held
                // before.
                this._options = value;

                if (this._options != null)
                {
                    this.checkBoxCrawlAllPages.Checked = this._options.CrawlAllPages;
                    this.textBoxDownloadExtensions.Text = this._options.DownloadExtensions;
                    this.textBoxDownloadIgnore.Text = this._options.DownloadIgnoreText;
                    // Setting NumericUpDown.Value outside its Minimum/Maximum throws
                    // ArgumentOutOfRangeException, so an option outside the designer's ranges
                    // makes this setter throw. For example, a RequestTimeout of 5000 becomes 5,
                    // which is below that control's minimum of 10.
                    this.numericUpDownDownloadTimeout.Value = this._options.DownloadTimeout / 1000;
                    this.textBoxLocalStorage.Text = this._options.LocalStoragePath;
                    // The designer gives the depth and height controls no range, so they keep the
                    // NumericUpDown default of 0 to 100.
                    this.numericUpDownMaximumCrawlDepth.Value = this._options.MaximumCrawlDepth;
                    this.numericUpDownMaximumCrawlHeight.Value = this._options.MaximumCrawlHeight;
                    this.numericUpDownMaximumFilesize.Value = this._options.MaximumFileSize;
                    this.numericUpDownMinimumFilesize.Value = this._options.MinimumFileSize;
                    this.checkBoxOverwriteIfExists.Checked = this._options.OverwriteIfExists;
                    this.textBoxPageExtensions.Text = this._options.PageExtensions;
                    this.numericUpDownRequestTimeout.Value = this._options.RequestTimeout / 1000;
                    this.numericUpDownThrottleBytes.Value = this._options.ThrottleBytes;
                    this.numericUpDownThrottleFilesCount.Value = this._options.ThrottleFilesCount;
                    this.numericUpDownThrottleInterval.Value = this._options.ThrottleInterval / 1000;
                    this.textBoxUserAgent.Text = this._options.UserAgent;
                    // These two checkboxes come from application settings rather than from the
                    // options object.
                    this.checkBoxAutosaveUrls.Checked = Properties.Settings.Default.AutoSaveUrls;
                    this.checkBoxShutdownOnCompletion.Checked = Properties.Settings.Default.ShutdownAppOnCompletion;
                }
            }
        }

        /// <summary>
        /// Opens folder browser dialog.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments.</param>
        private void buttonLocalStorage_Click (object sender, EventArgs e)
        {
            // Seeding the browser with the current text opens it at that folder when the path
            // exists.
            this.folderBrowserDialogLocalStorage.SelectedPath = this.textBoxLocalStorage.Text;
            if (this.folderBrowserDialogLocalStorage.ShowDialog () == DialogResult.OK)
            {
                // The chosen path gets a trailing backslash, so a folder picked here always ends
                // in a separator. Text typed into the box gets no such backslash.
                this.textBoxLocalStorage.Text = this.folderBrowserDialogLocalStorage.SelectedPath + "\\";
            }
        }

        /// <summary>
        /// Updates download option and persisted changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments.</param>
        private void buttonOK_Click (object sender, EventArgs e)
        {
            // buttonOK has DialogResult.OK, so this handler runs before the dialog closes. The
            // caller should read Options only after an OK result; Cancel leaves the options last
            // assigned.
            // An empty required field is refused, and the dialog stays open to correct it.
            try
            {
                // Seconds are converted back to milliseconds, so a request timeout of 30 becomes
                // 30000. The tenth argument is always an empty string, whatever the controls hold.
                // The controls use no decimal places, so Convert.ToInt32 receives whole numbers,
                // and every maximum fits in an int.
                this._options = new DownloadOptionsInfo (
                    this.textBoxDownloadExtensions.Text,
                    this.textBoxDownloadIgnore.Text,
                    this.textBoxLocalStorage.Text,
                    Convert.ToInt32 (this.numericUpDownMaximumCrawlDepth.Value),
                    Convert.ToInt32 (this.numericUpDownMaximumCrawlHeight.Value),
                    Convert.ToInt32 (this.numericUpDownMaximumFilesize.Value),
                    Convert.ToInt32 (this.numericUpDownMinimumFilesize.Value),
                    this.checkBoxOverwriteIfExists.Checked,
                    this.textBoxPageExtensions.Text,
                    string.Empty,
                    this.checkBoxCrawlAllPages.Checked,
                    Convert.ToInt32 (this.numericUpDownRequestTimeout.Value) * 1000,
                    Convert.ToInt32 (this.numericUpDownDownloadTimeout.Value) * 1000,
                    this.textBoxUserAgent.Text,
                    Convert.ToInt32 (this.numericUpDownThrottleBytes.Value),
                    Convert.ToInt32 (this.numericUpDownThrottleFilesCount.Value),
                    Convert.ToInt32 (this.numericUpDownThrottleInterval.Value) * 1000);
            }
            catch (ArgumentException)
            {
                // Setting the result to None stops the close that the button's DialogResult.OK
                // would cause. _options keeps its previous value because the assignment never
                // completed.
                this.DialogResult = DialogResult.None;
                return;
            }

            // Settings are changed only after the options are built successfully. This handler
            // does not call Save on them.
            Properties.Settings.Default.AutoSaveUrls = this.checkBoxAutosaveUrls.Checked;
            Properties.Settings.Default.ShutdownAppOnCompletion = this.checkBoxShutdownOnCompletion.Checked;
        }
    }
}
