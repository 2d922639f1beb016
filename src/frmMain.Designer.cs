using System.ComponentModel;
using System.Windows.Forms;

namespace pdfReducer
{
    public partial class frmMain
    {
        // Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        // Required by the Windows Form Designer
        private IContainer components;
        internal PictureBox picBanner;
        internal PictureBox picLogo;
        internal GroupBox grpSource;
        internal RadioButton rbSourceFile;
        internal RadioButton rbSourceFolder;
        internal CheckBox chkSubFolders;
        internal TextBox txtSource;
        internal Button btnBrowseSource;
        internal GroupBox grpOutput;
        internal TextBox txtOutput;
        internal Button btnBrowseOutput;
        internal GroupBox grpOptions;
        internal Label lblImageQuality;
        internal ComboBox cmbImageQuality;
        internal Label lblPdfVersion;
        internal ComboBox cmbPdfVersion;
        internal Label lblScannerSource;
        internal ComboBox cmbScannerSource;
        internal CheckBox chkDownscaleImages;
        internal NumericUpDown numDownscaleResolution;
        internal CheckBox chkRecompressImages;
        internal CheckBox chkColorDetection;
        internal CheckBox chkMRC;
        internal CheckBox chkJPEG2000;
        internal CheckBox chkPackDocument;
        internal CheckBox chkFastWebView;
        internal CheckBox chkRemoveAnnotations;
        internal CheckBox chkRemoveFormFields;
        internal CheckBox chkRemoveBookmarks;
        internal CheckBox chkRemoveEmbeddedFiles;
        internal CheckBox chkPageProgression;
        internal RadioButton rbSingleProcess;
        internal RadioButton rbMultiProcess;
        internal Button btnStart;
        internal Button btnCancel;
        internal ListBox lstThreads;
        internal TabControl tabLogs;
        internal TabPage tabPageLogs;
        internal ListBox lstLogs;
        internal TabPage tabPageWarnings;
        internal ListBox lstWarnings;
        internal TabPage tabPageErrors;
        internal ListBox lstErrors;
        internal ProgressBar progressBar;
        internal Label lblTotals;

        private void InitializeComponent()
        {
            this.picBanner = new System.Windows.Forms.PictureBox();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.grpSource = new System.Windows.Forms.GroupBox();
            this.rbSourceFile = new System.Windows.Forms.RadioButton();
            this.rbSourceFolder = new System.Windows.Forms.RadioButton();
            this.chkSubFolders = new System.Windows.Forms.CheckBox();
            this.txtSource = new System.Windows.Forms.TextBox();
            this.btnBrowseSource = new System.Windows.Forms.Button();
            this.grpOutput = new System.Windows.Forms.GroupBox();
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.btnBrowseOutput = new System.Windows.Forms.Button();
            this.grpOptions = new System.Windows.Forms.GroupBox();
            this.lblImageQuality = new System.Windows.Forms.Label();
            this.cmbImageQuality = new System.Windows.Forms.ComboBox();
            this.lblPdfVersion = new System.Windows.Forms.Label();
            this.cmbPdfVersion = new System.Windows.Forms.ComboBox();
            this.lblScannerSource = new System.Windows.Forms.Label();
            this.cmbScannerSource = new System.Windows.Forms.ComboBox();
            this.chkDownscaleImages = new System.Windows.Forms.CheckBox();
            this.numDownscaleResolution = new System.Windows.Forms.NumericUpDown();
            this.chkRecompressImages = new System.Windows.Forms.CheckBox();
            this.chkColorDetection = new System.Windows.Forms.CheckBox();
            this.chkMRC = new System.Windows.Forms.CheckBox();
            this.chkJPEG2000 = new System.Windows.Forms.CheckBox();
            this.chkPackDocument = new System.Windows.Forms.CheckBox();
            this.chkFastWebView = new System.Windows.Forms.CheckBox();
            this.chkRemoveAnnotations = new System.Windows.Forms.CheckBox();
            this.chkRemoveFormFields = new System.Windows.Forms.CheckBox();
            this.chkRemoveBookmarks = new System.Windows.Forms.CheckBox();
            this.chkRemoveEmbeddedFiles = new System.Windows.Forms.CheckBox();
            this.chkPageProgression = new System.Windows.Forms.CheckBox();
            this.rbSingleProcess = new System.Windows.Forms.RadioButton();
            this.rbMultiProcess = new System.Windows.Forms.RadioButton();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lstThreads = new System.Windows.Forms.ListBox();
            this.tabLogs = new System.Windows.Forms.TabControl();
            this.tabPageLogs = new System.Windows.Forms.TabPage();
            this.lstLogs = new System.Windows.Forms.ListBox();
            this.tabPageWarnings = new System.Windows.Forms.TabPage();
            this.lstWarnings = new System.Windows.Forms.ListBox();
            this.tabPageErrors = new System.Windows.Forms.TabPage();
            this.lstErrors = new System.Windows.Forms.ListBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lblTotals = new System.Windows.Forms.Label();
            this.grpSource.SuspendLayout();
            this.grpOutput.SuspendLayout();
            this.grpOptions.SuspendLayout();
            this.tabLogs.SuspendLayout();
            this.tabPageLogs.SuspendLayout();
            this.tabPageWarnings.SuspendLayout();
            this.tabPageErrors.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBanner)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDownscaleResolution)).BeginInit();
            this.SuspendLayout();
            // 
            // picBanner
            // 
            this.picBanner.Image = global::pdfReducer.Properties.Resources.banner_pdf_reducer;
            this.picBanner.Location = new System.Drawing.Point(0, 0);
            this.picBanner.Size = new System.Drawing.Size(800, 70);
            this.picBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picBanner.TabStop = false;
            this.picBanner.Name = "picBanner";
            this.picBanner.TabIndex = 0;
            // 
            // picLogo
            // 
            this.picLogo.Image = global::pdfReducer.Properties.Resources.pdf_reducer_final_logo;
            this.picLogo.Location = new System.Drawing.Point(728, 3);
            this.picLogo.Size = new System.Drawing.Size(64, 64);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picLogo.TabStop = false;
            this.picLogo.Name = "picLogo";
            this.picLogo.TabIndex = 1;
            // 
            // grpSource
            // 
            this.grpSource.Controls.Add(this.rbSourceFile);
            this.grpSource.Controls.Add(this.rbSourceFolder);
            this.grpSource.Controls.Add(this.chkSubFolders);
            this.grpSource.Controls.Add(this.txtSource);
            this.grpSource.Controls.Add(this.btnBrowseSource);
            this.grpSource.Location = new System.Drawing.Point(12, 76);
            this.grpSource.Size = new System.Drawing.Size(776, 78);
            this.grpSource.Text = "Source";
            this.grpSource.Name = "grpSource";
            this.grpSource.TabIndex = 2;
            // 
            // rbSourceFile
            // 
            this.rbSourceFile.AutoSize = true;
            this.rbSourceFile.Location = new System.Drawing.Point(10, 20);
            this.rbSourceFile.Checked = true;
            this.rbSourceFile.TabStop = true;
            this.rbSourceFile.Name = "rbSourceFile";
            this.rbSourceFile.TabIndex = 3;
            this.rbSourceFile.CheckedChanged += new System.EventHandler(this.rbSource_CheckedChanged);
            // 
            // rbSourceFolder
            // 
            this.rbSourceFolder.AutoSize = true;
            this.rbSourceFolder.Location = new System.Drawing.Point(140, 20);
            this.rbSourceFolder.Name = "rbSourceFolder";
            this.rbSourceFolder.TabIndex = 4;
            this.rbSourceFolder.CheckedChanged += new System.EventHandler(this.rbSource_CheckedChanged);
            // 
            // chkSubFolders
            // 
            this.chkSubFolders.AutoSize = true;
            this.chkSubFolders.Location = new System.Drawing.Point(280, 20);
            this.chkSubFolders.Text = "Process subfolders";
            this.chkSubFolders.Name = "chkSubFolders";
            this.chkSubFolders.TabIndex = 5;
            // 
            // txtSource
            // 
            this.txtSource.Location = new System.Drawing.Point(10, 46);
            this.txtSource.Size = new System.Drawing.Size(676, 20);
            this.txtSource.Name = "txtSource";
            this.txtSource.TabIndex = 6;
            this.txtSource.TextChanged += new System.EventHandler(this.txtSource_TextChanged);
            // 
            // btnBrowseSource
            // 
            this.btnBrowseSource.Location = new System.Drawing.Point(692, 44);
            this.btnBrowseSource.Size = new System.Drawing.Size(74, 24);
            this.btnBrowseSource.Text = "Browse...";
            this.btnBrowseSource.UseVisualStyleBackColor = true;
            this.btnBrowseSource.Name = "btnBrowseSource";
            this.btnBrowseSource.TabIndex = 7;
            this.btnBrowseSource.Click += new System.EventHandler(this.btnBrowseSource_Click);
            // 
            // grpOutput
            // 
            this.grpOutput.Controls.Add(this.txtOutput);
            this.grpOutput.Controls.Add(this.btnBrowseOutput);
            this.grpOutput.Location = new System.Drawing.Point(12, 158);
            this.grpOutput.Size = new System.Drawing.Size(776, 52);
            this.grpOutput.Text = "Output folder";
            this.grpOutput.Name = "grpOutput";
            this.grpOutput.TabIndex = 8;
            // 
            // txtOutput
            // 
            this.txtOutput.Location = new System.Drawing.Point(10, 20);
            this.txtOutput.Size = new System.Drawing.Size(676, 20);
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.TabIndex = 9;
            // 
            // btnBrowseOutput
            // 
            this.btnBrowseOutput.Location = new System.Drawing.Point(692, 18);
            this.btnBrowseOutput.Size = new System.Drawing.Size(74, 24);
            this.btnBrowseOutput.Text = "Browse...";
            this.btnBrowseOutput.UseVisualStyleBackColor = true;
            this.btnBrowseOutput.Name = "btnBrowseOutput";
            this.btnBrowseOutput.TabIndex = 10;
            this.btnBrowseOutput.Click += new System.EventHandler(this.btnBrowseOutput_Click);
            // 
            // grpOptions
            // 
            this.grpOptions.Controls.Add(this.lblImageQuality);
            this.grpOptions.Controls.Add(this.cmbImageQuality);
            this.grpOptions.Controls.Add(this.lblPdfVersion);
            this.grpOptions.Controls.Add(this.cmbPdfVersion);
            this.grpOptions.Controls.Add(this.lblScannerSource);
            this.grpOptions.Controls.Add(this.cmbScannerSource);
            this.grpOptions.Controls.Add(this.chkDownscaleImages);
            this.grpOptions.Controls.Add(this.numDownscaleResolution);
            this.grpOptions.Controls.Add(this.chkRecompressImages);
            this.grpOptions.Controls.Add(this.chkColorDetection);
            this.grpOptions.Controls.Add(this.chkMRC);
            this.grpOptions.Controls.Add(this.chkJPEG2000);
            this.grpOptions.Controls.Add(this.chkPackDocument);
            this.grpOptions.Controls.Add(this.chkFastWebView);
            this.grpOptions.Controls.Add(this.chkRemoveAnnotations);
            this.grpOptions.Controls.Add(this.chkRemoveFormFields);
            this.grpOptions.Controls.Add(this.chkRemoveBookmarks);
            this.grpOptions.Controls.Add(this.chkRemoveEmbeddedFiles);
            this.grpOptions.Controls.Add(this.chkPageProgression);
            this.grpOptions.Location = new System.Drawing.Point(12, 214);
            this.grpOptions.Size = new System.Drawing.Size(776, 156);
            this.grpOptions.Text = "Options";
            this.grpOptions.Name = "grpOptions";
            this.grpOptions.TabIndex = 11;
            // 
            // lblImageQuality
            // 
            this.lblImageQuality.AutoSize = true;
            this.lblImageQuality.Location = new System.Drawing.Point(10, 23);
            this.lblImageQuality.Text = "Image quality";
            this.lblImageQuality.Name = "lblImageQuality";
            this.lblImageQuality.TabIndex = 12;
            // 
            // cmbImageQuality
            // 
            this.cmbImageQuality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbImageQuality.Items.AddRange(new object[] {
            "Low",
            "Medium",
            "High",
            "Very high"});
            this.cmbImageQuality.Location = new System.Drawing.Point(130, 20);
            this.cmbImageQuality.Size = new System.Drawing.Size(140, 21);
            this.cmbImageQuality.Name = "cmbImageQuality";
            this.cmbImageQuality.TabIndex = 13;
            // 
            // lblPdfVersion
            // 
            this.lblPdfVersion.AutoSize = true;
            this.lblPdfVersion.Location = new System.Drawing.Point(10, 51);
            this.lblPdfVersion.Text = "Output PDF version";
            this.lblPdfVersion.Name = "lblPdfVersion";
            this.lblPdfVersion.TabIndex = 14;
            // 
            // cmbPdfVersion
            // 
            this.cmbPdfVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPdfVersion.Items.AddRange(new object[] {
            "Retain existing",
            "PDF 1.2",
            "PDF 1.3",
            "PDF 1.4",
            "PDF 1.5",
            "PDF 1.6",
            "PDF 1.7"});
            this.cmbPdfVersion.Location = new System.Drawing.Point(130, 48);
            this.cmbPdfVersion.Size = new System.Drawing.Size(140, 21);
            this.cmbPdfVersion.Name = "cmbPdfVersion";
            this.cmbPdfVersion.TabIndex = 15;
            // 
            // lblScannerSource
            // 
            this.lblScannerSource.AutoSize = true;
            this.lblScannerSource.Location = new System.Drawing.Point(10, 79);
            this.lblScannerSource.Text = "Scanned documents";
            this.lblScannerSource.Name = "lblScannerSource";
            this.lblScannerSource.TabIndex = 16;
            // 
            // cmbScannerSource
            // 
            this.cmbScannerSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbScannerSource.Items.AddRange(new object[] {
            "Yes",
            "No",
            "Unknown"});
            this.cmbScannerSource.Location = new System.Drawing.Point(130, 76);
            this.cmbScannerSource.Size = new System.Drawing.Size(140, 21);
            this.cmbScannerSource.Name = "cmbScannerSource";
            this.cmbScannerSource.TabIndex = 17;
            // 
            // chkDownscaleImages
            // 
            this.chkDownscaleImages.AutoSize = true;
            this.chkDownscaleImages.Location = new System.Drawing.Point(10, 106);
            this.chkDownscaleImages.Text = "Downscale images above (dpi)";
            this.chkDownscaleImages.Name = "chkDownscaleImages";
            this.chkDownscaleImages.TabIndex = 18;
            // 
            // numDownscaleResolution
            // 
            this.numDownscaleResolution.Location = new System.Drawing.Point(200, 105);
            this.numDownscaleResolution.Maximum = new decimal(new int[] { 1200, 0, 0, 0 });
            this.numDownscaleResolution.Minimum = new decimal(new int[] { 50, 0, 0, 0 });
            this.numDownscaleResolution.Size = new System.Drawing.Size(70, 20);
            this.numDownscaleResolution.Value = new decimal(new int[] { 150, 0, 0, 0 });
            this.numDownscaleResolution.Name = "numDownscaleResolution";
            this.numDownscaleResolution.TabIndex = 19;
            // 
            // chkRecompressImages
            // 
            this.chkRecompressImages.AutoSize = true;
            this.chkRecompressImages.Location = new System.Drawing.Point(300, 20);
            this.chkRecompressImages.Text = "Recompress images";
            this.chkRecompressImages.Name = "chkRecompressImages";
            this.chkRecompressImages.TabIndex = 20;
            // 
            // chkColorDetection
            // 
            this.chkColorDetection.AutoSize = true;
            this.chkColorDetection.Location = new System.Drawing.Point(300, 42);
            this.chkColorDetection.Text = "Colour detection";
            this.chkColorDetection.Name = "chkColorDetection";
            this.chkColorDetection.TabIndex = 21;
            // 
            // chkMRC
            // 
            this.chkMRC.AutoSize = true;
            this.chkMRC.Location = new System.Drawing.Point(300, 64);
            this.chkMRC.Text = "MRC (rebuild scanned pages)";
            this.chkMRC.Name = "chkMRC";
            this.chkMRC.TabIndex = 22;
            // 
            // chkJPEG2000
            // 
            this.chkJPEG2000.AutoSize = true;
            this.chkJPEG2000.Location = new System.Drawing.Point(300, 86);
            this.chkJPEG2000.Text = "Use JPEG 2000";
            this.chkJPEG2000.Name = "chkJPEG2000";
            this.chkJPEG2000.TabIndex = 23;
            // 
            // chkPackDocument
            // 
            this.chkPackDocument.AutoSize = true;
            this.chkPackDocument.Location = new System.Drawing.Point(300, 108);
            this.chkPackDocument.Text = "Pack document";
            this.chkPackDocument.Name = "chkPackDocument";
            this.chkPackDocument.TabIndex = 24;
            // 
            // chkFastWebView
            // 
            this.chkFastWebView.AutoSize = true;
            this.chkFastWebView.Location = new System.Drawing.Point(300, 130);
            this.chkFastWebView.Text = "Fast web view";
            this.chkFastWebView.Name = "chkFastWebView";
            this.chkFastWebView.TabIndex = 25;
            // 
            // chkRemoveAnnotations
            // 
            this.chkRemoveAnnotations.AutoSize = true;
            this.chkRemoveAnnotations.Location = new System.Drawing.Point(540, 20);
            this.chkRemoveAnnotations.Text = "Remove annotations";
            this.chkRemoveAnnotations.Name = "chkRemoveAnnotations";
            this.chkRemoveAnnotations.TabIndex = 26;
            // 
            // chkRemoveFormFields
            // 
            this.chkRemoveFormFields.AutoSize = true;
            this.chkRemoveFormFields.Location = new System.Drawing.Point(540, 42);
            this.chkRemoveFormFields.Text = "Remove form fields";
            this.chkRemoveFormFields.Name = "chkRemoveFormFields";
            this.chkRemoveFormFields.TabIndex = 27;
            // 
            // chkRemoveBookmarks
            // 
            this.chkRemoveBookmarks.AutoSize = true;
            this.chkRemoveBookmarks.Location = new System.Drawing.Point(540, 64);
            this.chkRemoveBookmarks.Text = "Remove bookmarks";
            this.chkRemoveBookmarks.Name = "chkRemoveBookmarks";
            this.chkRemoveBookmarks.TabIndex = 28;
            // 
            // chkRemoveEmbeddedFiles
            // 
            this.chkRemoveEmbeddedFiles.AutoSize = true;
            this.chkRemoveEmbeddedFiles.Location = new System.Drawing.Point(540, 86);
            this.chkRemoveEmbeddedFiles.Text = "Remove embedded files";
            this.chkRemoveEmbeddedFiles.Name = "chkRemoveEmbeddedFiles";
            this.chkRemoveEmbeddedFiles.TabIndex = 29;
            // 
            // chkPageProgression
            // 
            this.chkPageProgression.AutoSize = true;
            this.chkPageProgression.Location = new System.Drawing.Point(540, 108);
            this.chkPageProgression.Text = "Show page progression";
            this.chkPageProgression.Name = "chkPageProgression";
            this.chkPageProgression.TabIndex = 30;
            // 
            // rbSingleProcess
            // 
            this.rbSingleProcess.AutoSize = true;
            this.rbSingleProcess.Checked = true;
            this.rbSingleProcess.Location = new System.Drawing.Point(12, 380);
            this.rbSingleProcess.TabStop = true;
            this.rbSingleProcess.Name = "rbSingleProcess";
            this.rbSingleProcess.TabIndex = 31;
            // 
            // rbMultiProcess
            // 
            this.rbMultiProcess.AutoSize = true;
            this.rbMultiProcess.Location = new System.Drawing.Point(160, 380);
            this.rbMultiProcess.Name = "rbMultiProcess";
            this.rbMultiProcess.TabIndex = 32;
            this.rbMultiProcess.Click += new System.EventHandler(this.rbMultiProcess_Click);
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(600, 376);
            this.btnStart.Size = new System.Drawing.Size(90, 28);
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Name = "btnStart";
            this.btnStart.TabIndex = 33;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(698, 376);
            this.btnCancel.Size = new System.Drawing.Size(90, 28);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 34;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lstThreads
            // 
            this.lstThreads.Location = new System.Drawing.Point(12, 410);
            this.lstThreads.Size = new System.Drawing.Size(776, 56);
            this.lstThreads.Name = "lstThreads";
            this.lstThreads.TabIndex = 35;
            // 
            // tabLogs
            // 
            this.tabLogs.Controls.Add(this.tabPageLogs);
            this.tabLogs.Controls.Add(this.tabPageWarnings);
            this.tabLogs.Controls.Add(this.tabPageErrors);
            this.tabLogs.Location = new System.Drawing.Point(12, 472);
            this.tabLogs.SelectedIndex = 0;
            this.tabLogs.Size = new System.Drawing.Size(776, 130);
            this.tabLogs.Name = "tabLogs";
            this.tabLogs.TabIndex = 36;
            // 
            // tabPageLogs
            // 
            this.tabPageLogs.Controls.Add(this.lstLogs);
            this.tabPageLogs.Location = new System.Drawing.Point(4, 22);
            this.tabPageLogs.Size = new System.Drawing.Size(768, 104);
            this.tabPageLogs.Name = "tabPageLogs";
            this.tabPageLogs.UseVisualStyleBackColor = true;
            // 
            // lstLogs
            // 
            this.lstLogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstLogs.HorizontalScrollbar = true;
            this.lstLogs.Location = new System.Drawing.Point(0, 0);
            this.lstLogs.Size = new System.Drawing.Size(768, 104);
            this.lstLogs.Name = "lstLogs";
            this.lstLogs.TabIndex = 38;
            // 
            // tabPageWarnings
            // 
            this.tabPageWarnings.Controls.Add(this.lstWarnings);
            this.tabPageWarnings.Location = new System.Drawing.Point(4, 22);
            this.tabPageWarnings.Size = new System.Drawing.Size(768, 104);
            this.tabPageWarnings.Name = "tabPageWarnings";
            this.tabPageWarnings.UseVisualStyleBackColor = true;
            // 
            // lstWarnings
            // 
            this.lstWarnings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstWarnings.HorizontalScrollbar = true;
            this.lstWarnings.Location = new System.Drawing.Point(0, 0);
            this.lstWarnings.Size = new System.Drawing.Size(768, 104);
            this.lstWarnings.Name = "lstWarnings";
            this.lstWarnings.TabIndex = 40;
            // 
            // tabPageErrors
            // 
            this.tabPageErrors.Controls.Add(this.lstErrors);
            this.tabPageErrors.Location = new System.Drawing.Point(4, 22);
            this.tabPageErrors.Size = new System.Drawing.Size(768, 104);
            this.tabPageErrors.Name = "tabPageErrors";
            this.tabPageErrors.UseVisualStyleBackColor = true;
            // 
            // lstErrors
            // 
            this.lstErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstErrors.HorizontalScrollbar = true;
            this.lstErrors.Location = new System.Drawing.Point(0, 0);
            this.lstErrors.Size = new System.Drawing.Size(768, 104);
            this.lstErrors.Name = "lstErrors";
            this.lstErrors.TabIndex = 42;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 608);
            this.progressBar.Size = new System.Drawing.Size(776, 18);
            this.progressBar.Name = "progressBar";
            this.progressBar.TabIndex = 43;
            // 
            // lblTotals
            // 
            this.lblTotals.Location = new System.Drawing.Point(12, 630);
            this.lblTotals.Size = new System.Drawing.Size(776, 18);
            this.lblTotals.Name = "lblTotals";
            this.lblTotals.TabIndex = 44;
            // 
            // frmMain
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 654);
            this.Controls.Add(this.lblTotals);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.tabLogs);
            this.Controls.Add(this.lstThreads);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.rbMultiProcess);
            this.Controls.Add(this.rbSingleProcess);
            this.Controls.Add(this.grpOptions);
            this.Controls.Add(this.grpOutput);
            this.Controls.Add(this.grpSource);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.picBanner);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.frmMain_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.frmMain_DragEnter);
            ((System.ComponentModel.ISupportInitialize)(this.picBanner)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDownscaleResolution)).EndInit();
            this.grpSource.ResumeLayout(false);
            this.grpSource.PerformLayout();
            this.grpOutput.ResumeLayout(false);
            this.grpOutput.PerformLayout();
            this.grpOptions.ResumeLayout(false);
            this.grpOptions.PerformLayout();
            this.tabLogs.ResumeLayout(false);
            this.tabPageLogs.ResumeLayout(false);
            this.tabPageLogs.PerformLayout();
            this.tabPageWarnings.ResumeLayout(false);
            this.tabPageWarnings.PerformLayout();
            this.tabPageErrors.ResumeLayout(false);
            this.tabPageErrors.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
