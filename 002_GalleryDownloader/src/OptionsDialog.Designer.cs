namespace GalleryDownloader
{
    partial class OptionsDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent ()
        {
this.buttonOK = new System.Windows.Forms.Button();
this.buttonCancel = new System.Windows.Forms.Button();
this.folderBrowserDialogLocalStorage = new System.Windows.Forms.FolderBrowserDialog();
this.tabPageCrawling = new System.Windows.Forms.TabPage();
this.numericUpDownRequestTimeout = new System.Windows.Forms.NumericUpDown();
this.numericUpDownThrottleInterval = new System.Windows.Forms.NumericUpDown();
this.numericUpDownThrottleFilesCount = new System.Windows.Forms.NumericUpDown();
this.numericUpDownThrottleBytes = new System.Windows.Forms.NumericUpDown();
this.textBoxUserAgent = new System.Windows.Forms.TextBox();
this.labelThrottleInterval = new System.Windows.Forms.Label();
this.labelThrottleFilesCount = new System.Windows.Forms.Label();
this.labelThrottleBytes = new System.Windows.Forms.Label();
this.numericUpDownMinimumFilesize = new System.Windows.Forms.NumericUpDown();
this.labelMinimumFilesize = new System.Windows.Forms.Label();
this.numericUpDownMaximumFilesize = new System.Windows.Forms.NumericUpDown();
this.labelMaximumFilesize = new System.Windows.Forms.Label();
this.numericUpDownMaximumCrawlHeight = new System.Windows.Forms.NumericUpDown();
this.labelMaximumCrawlHeight = new System.Windows.Forms.Label();
this.numericUpDownMaximumCrawlDepth = new System.Windows.Forms.NumericUpDown();
this.labelMaximumCrawlDepth = new System.Windows.Forms.Label();
this.labelUserAgent = new System.Windows.Forms.Label();
this.labelRequestTimeout = new System.Windows.Forms.Label();
this.checkBoxCrawlAllPages = new System.Windows.Forms.CheckBox();
this.tabPageDownloads = new System.Windows.Forms.TabPage();
this.numericUpDownDownloadTimeout = new System.Windows.Forms.NumericUpDown();
this.checkBoxShutdownOnCompletion = new System.Windows.Forms.CheckBox();
this.checkBoxAutosaveUrls = new System.Windows.Forms.CheckBox();
this.labelDownloadPageExtensions = new System.Windows.Forms.Label();
this.textBoxPageExtensions = new System.Windows.Forms.TextBox();
this.textBoxLocalStorage = new System.Windows.Forms.TextBox();
this.textBoxDownloadIgnore = new System.Windows.Forms.TextBox();
this.textBoxDownloadExtensions = new System.Windows.Forms.TextBox();
this.checkBoxOverwriteIfExists = new System.Windows.Forms.CheckBox();
this.buttonLocalStorage = new System.Windows.Forms.Button();
this.labelLocalStorage = new System.Windows.Forms.Label();
this.labelDownloadTimeout = new System.Windows.Forms.Label();
this.labelDownloadIgnore = new System.Windows.Forms.Label();
this.labelDownloadExtensions = new System.Windows.Forms.Label();
this.tabControlOptions = new System.Windows.Forms.TabControl();
this.tabPageCrawling.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownRequestTimeout)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownThrottleInterval)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownThrottleFilesCount)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownThrottleBytes)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumFilesize)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumFilesize)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumCrawlHeight)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumCrawlDepth)).BeginInit();
this.tabPageDownloads.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownDownloadTimeout)).BeginInit();
this.tabControlOptions.SuspendLayout();
this.SuspendLayout();
// 
// buttonOK
// 
this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
this.buttonOK.Location = new System.Drawing.Point(204, 352);
this.buttonOK.Name = "buttonOK";
this.buttonOK.Size = new System.Drawing.Size(75, 23);
this.buttonOK.TabIndex = 0;
this.buttonOK.Text = "OK";
this.buttonOK.UseVisualStyleBackColor = true;
this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
// 
// buttonCancel
// 
this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
this.buttonCancel.Location = new System.Drawing.Point(312, 351);
this.buttonCancel.Name = "buttonCancel";
this.buttonCancel.Size = new System.Drawing.Size(75, 23);
this.buttonCancel.TabIndex = 1;
this.buttonCancel.Text = "Cancel";
this.buttonCancel.UseVisualStyleBackColor = true;
// 
// tabPageCrawling
// 
this.tabPageCrawling.Controls.Add(this.numericUpDownRequestTimeout);
this.tabPageCrawling.Controls.Add(this.numericUpDownThrottleInterval);
this.tabPageCrawling.Controls.Add(this.numericUpDownThrottleFilesCount);
this.tabPageCrawling.Controls.Add(this.numericUpDownThrottleBytes);
this.tabPageCrawling.Controls.Add(this.textBoxUserAgent);
this.tabPageCrawling.Controls.Add(this.labelThrottleInterval);
this.tabPageCrawling.Controls.Add(this.labelThrottleFilesCount);
this.tabPageCrawling.Controls.Add(this.labelThrottleBytes);
this.tabPageCrawling.Controls.Add(this.numericUpDownMinimumFilesize);
this.tabPageCrawling.Controls.Add(this.labelMinimumFilesize);
this.tabPageCrawling.Controls.Add(this.numericUpDownMaximumFilesize);
this.tabPageCrawling.Controls.Add(this.labelMaximumFilesize);
this.tabPageCrawling.Controls.Add(this.numericUpDownMaximumCrawlHeight);
this.tabPageCrawling.Controls.Add(this.labelMaximumCrawlHeight);
this.tabPageCrawling.Controls.Add(this.numericUpDownMaximumCrawlDepth);
this.tabPageCrawling.Controls.Add(this.labelMaximumCrawlDepth);
this.tabPageCrawling.Controls.Add(this.labelUserAgent);
this.tabPageCrawling.Controls.Add(this.labelRequestTimeout);
this.tabPageCrawling.Controls.Add(this.checkBoxCrawlAllPages);
this.tabPageCrawling.Location = new System.Drawing.Point(4, 22);
this.tabPageCrawling.Name = "tabPageCrawling";
this.tabPageCrawling.Padding = new System.Windows.Forms.Padding(3);
this.tabPageCrawling.Size = new System.Drawing.Size(556, 307);
this.tabPageCrawling.TabIndex = 1;
this.tabPageCrawling.Text = "Crawling";
this.tabPageCrawling.UseVisualStyleBackColor = true;
// 
// numericUpDownRequestTimeout
// 
this.numericUpDownRequestTimeout.Location = new System.Drawing.Point(236, 170);
this.numericUpDownRequestTimeout.Maximum = new decimal(new int[] {
180,
0,
0,
0});
this.numericUpDownRequestTimeout.Minimum = new decimal(new int[] {
10,
0,
0,
0});
this.numericUpDownRequestTimeout.Name = "numericUpDownRequestTimeout";
this.numericUpDownRequestTimeout.Size = new System.Drawing.Size(120, 20);
this.numericUpDownRequestTimeout.TabIndex = 29;
this.numericUpDownRequestTimeout.Value = new decimal(new int[] {
30,
0,
0,
0});
// 
// numericUpDownThrottleInterval
// 
this.numericUpDownThrottleInterval.Location = new System.Drawing.Point(236, 277);
this.numericUpDownThrottleInterval.Maximum = new decimal(new int[] {
180,
0,
0,
0});
this.numericUpDownThrottleInterval.Name = "numericUpDownThrottleInterval";
this.numericUpDownThrottleInterval.Size = new System.Drawing.Size(120, 20);
this.numericUpDownThrottleInterval.TabIndex = 28;
this.numericUpDownThrottleInterval.Value = new decimal(new int[] {
60,
0,
0,
0});
// 
// numericUpDownThrottleFilesCount
// 
this.numericUpDownThrottleFilesCount.Location = new System.Drawing.Point(236, 241);
this.numericUpDownThrottleFilesCount.Maximum = new decimal(new int[] {
1000,
0,
0,
0});
this.numericUpDownThrottleFilesCount.Name = "numericUpDownThrottleFilesCount";
this.numericUpDownThrottleFilesCount.Size = new System.Drawing.Size(120, 20);
this.numericUpDownThrottleFilesCount.TabIndex = 27;
this.numericUpDownThrottleFilesCount.Value = new decimal(new int[] {
100,
0,
0,
0});
// 
// numericUpDownThrottleBytes
// 
this.numericUpDownThrottleBytes.Location = new System.Drawing.Point(236, 206);
this.numericUpDownThrottleBytes.Maximum = new decimal(new int[] {
100000000,
0,
0,
0});
this.numericUpDownThrottleBytes.Name = "numericUpDownThrottleBytes";
this.numericUpDownThrottleBytes.Size = new System.Drawing.Size(120, 20);
this.numericUpDownThrottleBytes.TabIndex = 26;
this.numericUpDownThrottleBytes.Value = new decimal(new int[] {
10000000,
0,
0,
0});
// 
// textBoxUserAgent
// 
this.textBoxUserAgent.Location = new System.Drawing.Point(95, 122);
this.textBoxUserAgent.Name = "textBoxUserAgent";
this.textBoxUserAgent.Size = new System.Drawing.Size(446, 20);
this.textBoxUserAgent.TabIndex = 11;
// 
// labelThrottleInterval
// 
this.labelThrottleInterval.AutoSize = true;
this.labelThrottleInterval.Location = new System.Drawing.Point(22, 279);
this.labelThrottleInterval.Name = "labelThrottleInterval";
this.labelThrottleInterval.Size = new System.Drawing.Size(136, 13);
this.labelThrottleInterval.TabIndex = 24;
this.labelThrottleInterval.Text = "Throttle Interval (seconds): ";
// 
// labelThrottleFilesCount
// 
this.labelThrottleFilesCount.AutoSize = true;
this.labelThrottleFilesCount.Location = new System.Drawing.Point(22, 243);
this.labelThrottleFilesCount.Name = "labelThrottleFilesCount";
this.labelThrottleFilesCount.Size = new System.Drawing.Size(170, 13);
this.labelThrottleFilesCount.TabIndex = 22;
this.labelThrottleFilesCount.Text = "Throttle when files count reaches: ";
// 
// labelThrottleBytes
// 
this.labelThrottleBytes.AutoSize = true;
this.labelThrottleBytes.Location = new System.Drawing.Point(22, 208);
this.labelThrottleBytes.Name = "labelThrottleBytes";
this.labelThrottleBytes.Size = new System.Drawing.Size(208, 13);
this.labelThrottleBytes.TabIndex = 20;
this.labelThrottleBytes.Text = "Throttle when bytes downloaded reaches: ";
// 
// numericUpDownMinimumFilesize
// 
this.numericUpDownMinimumFilesize.Location = new System.Drawing.Point(421, 82);
this.numericUpDownMinimumFilesize.Maximum = new decimal(new int[] {
10000000,
0,
0,
0});
this.numericUpDownMinimumFilesize.Name = "numericUpDownMinimumFilesize";
this.numericUpDownMinimumFilesize.Size = new System.Drawing.Size(120, 20);
this.numericUpDownMinimumFilesize.TabIndex = 19;
this.numericUpDownMinimumFilesize.Value = new decimal(new int[] {
5000,
0,
0,
0});
// 
// labelMinimumFilesize
// 
this.labelMinimumFilesize.AutoSize = true;
this.labelMinimumFilesize.Location = new System.Drawing.Point(293, 84);
this.labelMinimumFilesize.Name = "labelMinimumFilesize";
this.labelMinimumFilesize.Size = new System.Drawing.Size(122, 13);
this.labelMinimumFilesize.TabIndex = 18;
this.labelMinimumFilesize.Text = "Minimum Filesize (bytes):";
// 
// numericUpDownMaximumFilesize
// 
this.numericUpDownMaximumFilesize.Location = new System.Drawing.Point(148, 82);
this.numericUpDownMaximumFilesize.Maximum = new decimal(new int[] {
150000000,
0,
0,
0});
this.numericUpDownMaximumFilesize.Name = "numericUpDownMaximumFilesize";
this.numericUpDownMaximumFilesize.Size = new System.Drawing.Size(120, 20);
this.numericUpDownMaximumFilesize.TabIndex = 17;
this.numericUpDownMaximumFilesize.Value = new decimal(new int[] {
120000000,
0,
0,
0});
// 
// labelMaximumFilesize
// 
this.labelMaximumFilesize.AutoSize = true;
this.labelMaximumFilesize.Location = new System.Drawing.Point(22, 84);
this.labelMaximumFilesize.Name = "labelMaximumFilesize";
this.labelMaximumFilesize.Size = new System.Drawing.Size(125, 13);
this.labelMaximumFilesize.TabIndex = 16;
this.labelMaximumFilesize.Text = "Maximum Filesize (bytes):";
// 
// numericUpDownMaximumCrawlHeight
// 
this.numericUpDownMaximumCrawlHeight.Location = new System.Drawing.Point(421, 52);
this.numericUpDownMaximumCrawlHeight.Name = "numericUpDownMaximumCrawlHeight";
this.numericUpDownMaximumCrawlHeight.Size = new System.Drawing.Size(120, 20);
this.numericUpDownMaximumCrawlHeight.TabIndex = 15;
this.numericUpDownMaximumCrawlHeight.Value = new decimal(new int[] {
5,
0,
0,
0});
// 
// labelMaximumCrawlHeight
// 
this.labelMaximumCrawlHeight.AutoSize = true;
this.labelMaximumCrawlHeight.Location = new System.Drawing.Point(293, 54);
this.labelMaximumCrawlHeight.Name = "labelMaximumCrawlHeight";
this.labelMaximumCrawlHeight.Size = new System.Drawing.Size(117, 13);
this.labelMaximumCrawlHeight.TabIndex = 14;
this.labelMaximumCrawlHeight.Text = "Maximum Crawl Height:";
// 
// numericUpDownMaximumCrawlDepth
// 
this.numericUpDownMaximumCrawlDepth.Location = new System.Drawing.Point(148, 52);
this.numericUpDownMaximumCrawlDepth.Name = "numericUpDownMaximumCrawlDepth";
this.numericUpDownMaximumCrawlDepth.Size = new System.Drawing.Size(120, 20);
this.numericUpDownMaximumCrawlDepth.TabIndex = 13;
this.numericUpDownMaximumCrawlDepth.Value = new decimal(new int[] {
2,
0,
0,
0});
// 
// labelMaximumCrawlDepth
// 
this.labelMaximumCrawlDepth.AutoSize = true;
this.labelMaximumCrawlDepth.Location = new System.Drawing.Point(22, 54);
this.labelMaximumCrawlDepth.Name = "labelMaximumCrawlDepth";
this.labelMaximumCrawlDepth.Size = new System.Drawing.Size(115, 13);
this.labelMaximumCrawlDepth.TabIndex = 12;
this.labelMaximumCrawlDepth.Text = "Maximum Crawl Depth:";
// 
// labelUserAgent
// 
this.labelUserAgent.AutoSize = true;
this.labelUserAgent.Location = new System.Drawing.Point(22, 125);
this.labelUserAgent.Name = "labelUserAgent";
this.labelUserAgent.Size = new System.Drawing.Size(63, 13);
this.labelUserAgent.TabIndex = 10;
this.labelUserAgent.Text = "User Agent:";
// 
// labelRequestTimeout
// 
this.labelRequestTimeout.AutoSize = true;
this.labelRequestTimeout.Location = new System.Drawing.Point(22, 172);
this.labelRequestTimeout.Name = "labelRequestTimeout";
this.labelRequestTimeout.Size = new System.Drawing.Size(140, 13);
this.labelRequestTimeout.TabIndex = 7;
this.labelRequestTimeout.Text = "Request Timeout (seconds):";
// 
// checkBoxCrawlAllPages
// 
this.checkBoxCrawlAllPages.AutoSize = true;
this.checkBoxCrawlAllPages.Location = new System.Drawing.Point(25, 18);
this.checkBoxCrawlAllPages.Name = "checkBoxCrawlAllPages";
this.checkBoxCrawlAllPages.Size = new System.Drawing.Size(255, 17);
this.checkBoxCrawlAllPages.TabIndex = 1;
this.checkBoxCrawlAllPages.Text = "Crawl all pages regardless of their file extensions.";
this.checkBoxCrawlAllPages.UseVisualStyleBackColor = true;
// 
// tabPageDownloads
// 
this.tabPageDownloads.Controls.Add(this.numericUpDownDownloadTimeout);
this.tabPageDownloads.Controls.Add(this.checkBoxShutdownOnCompletion);
this.tabPageDownloads.Controls.Add(this.checkBoxAutosaveUrls);
this.tabPageDownloads.Controls.Add(this.labelDownloadPageExtensions);
this.tabPageDownloads.Controls.Add(this.textBoxPageExtensions);
this.tabPageDownloads.Controls.Add(this.textBoxLocalStorage);
this.tabPageDownloads.Controls.Add(this.textBoxDownloadIgnore);
this.tabPageDownloads.Controls.Add(this.textBoxDownloadExtensions);
this.tabPageDownloads.Controls.Add(this.checkBoxOverwriteIfExists);
this.tabPageDownloads.Controls.Add(this.buttonLocalStorage);
this.tabPageDownloads.Controls.Add(this.labelLocalStorage);
this.tabPageDownloads.Controls.Add(this.labelDownloadTimeout);
this.tabPageDownloads.Controls.Add(this.labelDownloadIgnore);
this.tabPageDownloads.Controls.Add(this.labelDownloadExtensions);
this.tabPageDownloads.Location = new System.Drawing.Point(4, 22);
this.tabPageDownloads.Name = "tabPageDownloads";
this.tabPageDownloads.Padding = new System.Windows.Forms.Padding(3);
this.tabPageDownloads.Size = new System.Drawing.Size(556, 307);
this.tabPageDownloads.TabIndex = 0;
this.tabPageDownloads.Text = "Downloads";
this.tabPageDownloads.UseVisualStyleBackColor = true;
// 
// numericUpDownDownloadTimeout
// 
this.numericUpDownDownloadTimeout.Location = new System.Drawing.Point(249, 102);
this.numericUpDownDownloadTimeout.Maximum = new decimal(new int[] {
600,
0,
0,
0});
this.numericUpDownDownloadTimeout.Name = "numericUpDownDownloadTimeout";
this.numericUpDownDownloadTimeout.Size = new System.Drawing.Size(120, 20);
this.numericUpDownDownloadTimeout.TabIndex = 16;
this.numericUpDownDownloadTimeout.Value = new decimal(new int[] {
120,
0,
0,
0});
// 
// checkBoxShutdownOnCompletion
// 
this.checkBoxShutdownOnCompletion.AutoSize = true;
this.checkBoxShutdownOnCompletion.Location = new System.Drawing.Point(22, 264);
this.checkBoxShutdownOnCompletion.Name = "checkBoxShutdownOnCompletion";
this.checkBoxShutdownOnCompletion.Size = new System.Drawing.Size(260, 17);
this.checkBoxShutdownOnCompletion.TabIndex = 15;
this.checkBoxShutdownOnCompletion.Text = "Shutdown application when downloads complete.";
this.checkBoxShutdownOnCompletion.UseVisualStyleBackColor = true;
// 
// checkBoxAutosaveUrls
// 
this.checkBoxAutosaveUrls.AutoSize = true;
this.checkBoxAutosaveUrls.Location = new System.Drawing.Point(22, 228);
this.checkBoxAutosaveUrls.Name = "checkBoxAutosaveUrls";
this.checkBoxAutosaveUrls.Size = new System.Drawing.Size(283, 17);
this.checkBoxAutosaveUrls.TabIndex = 14;
this.checkBoxAutosaveUrls.Text = "Automatically save updated urls list while downloading.";
this.checkBoxAutosaveUrls.UseVisualStyleBackColor = true;
// 
// labelDownloadPageExtensions
// 
this.labelDownloadPageExtensions.AutoSize = true;
this.labelDownloadPageExtensions.Location = new System.Drawing.Point(19, 73);
this.labelDownloadPageExtensions.Name = "labelDownloadPageExtensions";
this.labelDownloadPageExtensions.Size = new System.Drawing.Size(178, 13);
this.labelDownloadPageExtensions.TabIndex = 13;
this.labelDownloadPageExtensions.Text = "Page extensions: (seperate with \"|\").";
this.labelDownloadPageExtensions.TextAlign = System.Drawing.ContentAlignment.TopCenter;
// 
// textBoxPageExtensions
// 
this.textBoxPageExtensions.Location = new System.Drawing.Point(249, 70);
this.textBoxPageExtensions.Name = "textBoxPageExtensions";
this.textBoxPageExtensions.Size = new System.Drawing.Size(281, 20);
this.textBoxPageExtensions.TabIndex = 11;
// 
// textBoxLocalStorage
// 
this.textBoxLocalStorage.Location = new System.Drawing.Point(96, 135);
this.textBoxLocalStorage.Name = "textBoxLocalStorage";
this.textBoxLocalStorage.Size = new System.Drawing.Size(434, 20);
this.textBoxLocalStorage.TabIndex = 8;
// 
// textBoxDownloadIgnore
// 
this.textBoxDownloadIgnore.Location = new System.Drawing.Point(249, 44);
this.textBoxDownloadIgnore.Name = "textBoxDownloadIgnore";
this.textBoxDownloadIgnore.Size = new System.Drawing.Size(281, 20);
this.textBoxDownloadIgnore.TabIndex = 1;
// 
// textBoxDownloadExtensions
// 
this.textBoxDownloadExtensions.Location = new System.Drawing.Point(249, 18);
this.textBoxDownloadExtensions.Name = "textBoxDownloadExtensions";
this.textBoxDownloadExtensions.Size = new System.Drawing.Size(281, 20);
this.textBoxDownloadExtensions.TabIndex = 0;
// 
// checkBoxOverwriteIfExists
// 
this.checkBoxOverwriteIfExists.AutoSize = true;
this.checkBoxOverwriteIfExists.Location = new System.Drawing.Point(22, 194);
this.checkBoxOverwriteIfExists.Name = "checkBoxOverwriteIfExists";
this.checkBoxOverwriteIfExists.Size = new System.Drawing.Size(225, 17);
this.checkBoxOverwriteIfExists.TabIndex = 10;
this.checkBoxOverwriteIfExists.Text = "Overwrite if downloaded file already exists.";
this.checkBoxOverwriteIfExists.UseVisualStyleBackColor = true;
// 
// buttonLocalStorage
// 
this.buttonLocalStorage.Location = new System.Drawing.Point(455, 161);
this.buttonLocalStorage.Name = "buttonLocalStorage";
this.buttonLocalStorage.Size = new System.Drawing.Size(75, 23);
this.buttonLocalStorage.TabIndex = 9;
this.buttonLocalStorage.Text = "Browse...";
this.buttonLocalStorage.UseVisualStyleBackColor = true;
this.buttonLocalStorage.Click += new System.EventHandler(this.buttonLocalStorage_Click);
// 
// labelLocalStorage
// 
this.labelLocalStorage.AutoSize = true;
this.labelLocalStorage.Location = new System.Drawing.Point(19, 138);
this.labelLocalStorage.Name = "labelLocalStorage";
this.labelLocalStorage.Size = new System.Drawing.Size(67, 13);
this.labelLocalStorage.TabIndex = 7;
this.labelLocalStorage.Text = "Save Folder:";
// 
// labelDownloadTimeout
// 
this.labelDownloadTimeout.AutoSize = true;
this.labelDownloadTimeout.Location = new System.Drawing.Point(19, 104);
this.labelDownloadTimeout.Name = "labelDownloadTimeout";
this.labelDownloadTimeout.Size = new System.Drawing.Size(148, 13);
this.labelDownloadTimeout.TabIndex = 4;
this.labelDownloadTimeout.Text = "Download Timeout (seconds):";
// 
// labelDownloadIgnore
// 
this.labelDownloadIgnore.AutoSize = true;
this.labelDownloadIgnore.Location = new System.Drawing.Point(19, 47);
this.labelDownloadIgnore.Name = "labelDownloadIgnore";
this.labelDownloadIgnore.Size = new System.Drawing.Size(198, 13);
this.labelDownloadIgnore.TabIndex = 3;
this.labelDownloadIgnore.Text = "Ignore urls containing: (seperate with \"|\")";
// 
// labelDownloadExtensions
// 
this.labelDownloadExtensions.AutoSize = true;
this.labelDownloadExtensions.Location = new System.Drawing.Point(19, 21);
this.labelDownloadExtensions.Name = "labelDownloadExtensions";
this.labelDownloadExtensions.Size = new System.Drawing.Size(217, 13);
this.labelDownloadExtensions.TabIndex = 2;
this.labelDownloadExtensions.Text = "Download file extensions: (seperate with \"|\").";
this.labelDownloadExtensions.TextAlign = System.Drawing.ContentAlignment.TopCenter;
// 
// tabControlOptions
// 
this.tabControlOptions.Controls.Add(this.tabPageDownloads);
this.tabControlOptions.Controls.Add(this.tabPageCrawling);
this.tabControlOptions.Location = new System.Drawing.Point(12, 12);
this.tabControlOptions.Name = "tabControlOptions";
this.tabControlOptions.SelectedIndex = 0;
this.tabControlOptions.Size = new System.Drawing.Size(564, 333);
this.tabControlOptions.TabIndex = 2;
// 
// OptionsDialog
// 
this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.ClientSize = new System.Drawing.Size(588, 397);
this.ControlBox = false;
this.Controls.Add(this.tabControlOptions);
this.Controls.Add(this.buttonCancel);
this.Controls.Add(this.buttonOK);
this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
this.MaximizeBox = false;
this.MinimizeBox = false;
this.Name = "OptionsDialog";
this.ShowIcon = false;
this.ShowInTaskbar = false;
this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
this.Text = "Options";
this.tabPageCrawling.ResumeLayout(false);
this.tabPageCrawling.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownRequestTimeout)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownThrottleInterval)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownThrottleFilesCount)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownThrottleBytes)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumFilesize)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumFilesize)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumCrawlHeight)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumCrawlDepth)).EndInit();
this.tabPageDownloads.ResumeLayout(false);
this.tabPageDownloads.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownDownloadTimeout)).EndInit();
this.tabControlOptions.ResumeLayout(false);
this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialogLocalStorage;
        private System.Windows.Forms.TabPage tabPageCrawling;
        private System.Windows.Forms.TextBox textBoxUserAgent;
        private System.Windows.Forms.Label labelThrottleInterval;
        private System.Windows.Forms.Label labelThrottleFilesCount;
        private System.Windows.Forms.Label labelThrottleBytes;
        private System.Windows.Forms.NumericUpDown numericUpDownMinimumFilesize;
        private System.Windows.Forms.Label labelMinimumFilesize;
        private System.Windows.Forms.NumericUpDown numericUpDownMaximumFilesize;
        private System.Windows.Forms.Label labelMaximumFilesize;
        private System.Windows.Forms.NumericUpDown numericUpDownMaximumCrawlHeight;
        private System.Windows.Forms.Label labelMaximumCrawlHeight;
        private System.Windows.Forms.NumericUpDown numericUpDownMaximumCrawlDepth;
        private System.Windows.Forms.Label labelMaximumCrawlDepth;
        private System.Windows.Forms.Label labelUserAgent;
        private System.Windows.Forms.Label labelRequestTimeout;
        private System.Windows.Forms.CheckBox checkBoxCrawlAllPages;
        private System.Windows.Forms.TabPage tabPageDownloads;
        private System.Windows.Forms.CheckBox checkBoxShutdownOnCompletion;
        private System.Windows.Forms.CheckBox checkBoxAutosaveUrls;
        private System.Windows.Forms.Label labelDownloadPageExtensions;
        private System.Windows.Forms.TextBox textBoxPageExtensions;
        private System.Windows.Forms.TextBox textBoxLocalStorage;
        private System.Windows.Forms.TextBox textBoxDownloadIgnore;
        private System.Windows.Forms.TextBox textBoxDownloadExtensions;
        private System.Windows.Forms.CheckBox checkBoxOverwriteIfExists;
        private System.Windows.Forms.Button buttonLocalStorage;
        private System.Windows.Forms.Label labelLocalStorage;
        private System.Windows.Forms.Label labelDownloadTimeout;
        private System.Windows.Forms.Label labelDownloadIgnore;
        private System.Windows.Forms.Label labelDownloadExtensions;
        private System.Windows.Forms.TabControl tabControlOptions;
        private System.Windows.Forms.NumericUpDown numericUpDownThrottleInterval;
        private System.Windows.Forms.NumericUpDown numericUpDownThrottleFilesCount;
        private System.Windows.Forms.NumericUpDown numericUpDownThrottleBytes;
        private System.Windows.Forms.NumericUpDown numericUpDownRequestTimeout;
        private System.Windows.Forms.NumericUpDown numericUpDownDownloadTimeout;
    }
}
