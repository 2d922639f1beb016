/*
 * Runs the main window. It loads the licence and the options, and can check for a newer version in
 * the background. On Start it validates the source and output paths, copies the controls into
 * Configuration and resets WorkerThread's shared counters. It then has WorkerThread build the file
 * list and starts one worker per allotted thread. The workers report back through the Ui* methods,
 * UpdateRatio and CleanUpThreads, and the last worker to finish unlocks the form again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using GdPicture12;
using pdfReducer.Properties;

namespace pdfReducer
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Has the same parameterless signature as UpdateRatio.
        /// </summary>
        internal delegate void UpdateRatioDelegate();

        // The formats the imaging library reads
        private static readonly DocumentFormat[] SupportedFormats = { DocumentFormat.DocumentFormatPDF, DocumentFormat.DocumentFormatTIFF,
            DocumentFormat.DocumentFormatJPEG, DocumentFormat.DocumentFormatPNG, DocumentFormat.DocumentFormatBMP, DocumentFormat.DocumentFormatGIF };

        /// <summary>
        /// Non-null only while the source box shows a drop. Any later edit to the box clears it, so
        /// typed or browsed paths take over again.
        /// </summary>
        private string[] _droppedItems;
        /// <summary>
        /// Counts the workers still alive. CleanUpThreads lowers it, and the batch ends when it
        /// reaches zero.
        /// </summary>
        private int _runningThreads;
        /// <summary>
        /// The file total from CollectFiles, used as the divisor for the progress bar.
        /// </summary>
        private int _fileCount;

        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // Runs first so that the title and the later multi-process checks see the licence in
            // force.
            CheckEdition();
            Text = Globals.getLegalProductName(true);
            rbSourceFile.Text = Strings.sourceFile;
            rbSourceFolder.Text = Strings.sourceFolder;
            rbSingleProcess.Text = Strings.SingleProcess;
            rbMultiProcess.Text = Strings.MultiProcess;
            tabPageLogs.Text = Strings.Logs;
            tabPageWarnings.Text = Strings.Warnings;
            tabPageErrors.Text = Strings.Errors;

            // The enum value is used directly as the item index. For example,
            // PDFScannerSourceUnknown is 2, which selects "Unknown".
            cmbImageQuality.SelectedIndex = (int)Configuration.ImageQuality;
            cmbPdfVersion.SelectedIndex = (int)Configuration.outputFormat;
            cmbScannerSource.SelectedIndex = (int)Configuration.scannerSource;
            numDownscaleResolution.Value = Configuration.downscaleResolution;
            chkDownscaleImages.Checked = Configuration.downscaleImages;
            chkRecompressImages.Checked = Configuration.recompressImages;
            chkColorDetection.Checked = Configuration.enableColorDetection;
            chkMRC.Checked = Configuration.enableMRC;
            chkJPEG2000.Checked = Configuration.enableJPEG2000;
            chkPackDocument.Checked = Configuration.packDocument;
            chkFastWebView.Checked = Configuration.fastWebView;
            chkRemoveAnnotations.Checked = Configuration.removeAnnotations;
            chkRemoveFormFields.Checked = Configuration.removeFormFields;
            chkRemoveBookmarks.Checked = Configuration.removeBookmarks;
            chkRemoveEmbeddedFiles.Checked = Configuration.removeEmbeddedFiles;
            chkPageProgression.Checked = Configuration.pageProgression;

            if (Configuration.checkForUpdates)
                CheckForNewVersion();
        }

        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            Settings.Default.Save();
        }

#region edition and new version
        // The edition in force comes from the licence key (registry, else license.txt beside the program)
        private static void CheckEdition()
        {
            // A recognised key still needs a successful web registration. If that fails, the
            // licence drops back to Unknown. The last argument tells webRegistration whether the
            // key is a Server key.
            string key = licensing.getAppKey();
            Globals.License = licensing.unlock(key);
            if (Globals.License != PdfReducerLicense.Unknown)
            {
                if (!licensing.webRegistration(key, false, Globals.License == PdfReducerLicense.Server))
                    Globals.License = PdfReducerLicense.Unknown;
            }
            else
                licensing.registerDemoKey(key); // sets Configuration.proEval for a valid demo key
        }

        private static bool IsFreeEdition()
        {
            // An evaluation user also has License Unknown, but is not treated as Free here. So
            // evaluation allows multi-process runs yet still gets the nag from ShowDemoNag.
            return Globals.License == PdfReducerLicense.Unknown && !Configuration.proEval;
        }

        private void rbMultiProcess_Click(object sender, EventArgs e)
        {
            if (IsFreeEdition())
            {
                MessageBox.Show(Strings.mthredNotOnFree, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Switches the selection back, so a Free user never leaves multi-process checked.
                rbSingleProcess.Checked = true;
            }
        }

        // Asks the web site for the newest version in the background; a site that can't be reached is ignored.
        private void CheckForNewVersion()
        {
            // Runs on a pool thread so the download cannot block the window. The result is sent
            // back with BeginInvoke because the dialog must open on the UI thread. Any failure is
            // swallowed, including a network error or a version string that cannot be parsed.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // Trim drops surrounding whitespace, such as a trailing newline, that would
                    // stop Version from parsing the text.
                    string latest = new WebClient().DownloadString(frmNewVersion.LastVersionUrl).Trim();
                    if (IsNewerVersion(latest))
                        BeginInvoke(new MethodInvoker(delegate { ShowNewVersion(latest); }));
                }
                catch
                {
                }
            });
        }

        internal static bool IsNewerVersion(string latest)
        {
            // Compares version numbers part by part as numbers, so "2.10" counts as newer than
            // "2.9", where a string comparison would say the opposite. A malformed string throws,
            // and CheckForNewVersion catches it.
            return new Version(latest) > new Version(AssemblyUtilities.GetVersion());
        }

        private void ShowNewVersion(string latest)
        {
            Configuration.lastVersion = latest;
            using (frmNewVersion dlg = new frmNewVersion())
                dlg.ShowDialog(this);

            // Closing the form also raises FormClosed, which saves the settings before the setup
            // package takes over.
            if (Globals.Updating)
            {
                Process.Start(Globals.SetupPackagePath);
                Close();
            }
        }
#endregion

#region source and output
        private void rbSource_CheckedChanged(object sender, EventArgs e)
        {
            // A switch raises CheckedChanged on both radio buttons, so this runs twice. Clearing
            // the text also clears _droppedItems through TextChanged.
            txtSource.Text = "";
        }

        private void txtSource_TextChanged(object sender, EventArgs e)
        {
            _droppedItems = null; // the source is typed or browsed again
        }

        private void btnBrowseSource_Click(object sender, EventArgs e)
        {
            if (rbSourceFile.Checked)
            {
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.Filter = "PDF and images|*.pdf;*.tif;*.tiff;*.jpg;*.jpeg;*.png;*.bmp;*.gif|All files|*.*";
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        txtSource.Text = dlg.FileName;
                }
            }
            else
                txtSource.Text = BrowseFolder(txtSource.Text);
        }

        private void btnBrowseOutput_Click(object sender, EventArgs e)
        {
            txtOutput.Text = BrowseFolder(txtOutput.Text);
        }

        private string BrowseFolder(string path)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.SelectedPath = path;
                // A cancelled dialog returns the previous path unchanged.
                return dlg.ShowDialog(this) == DialogResult.OK ? dlg.SelectedPath : path;
            }
        }

        private void frmMain_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect. For other data the effect stays None and the
            // drop is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
        }

        private void frmMain_DragDrop(object sender, DragEventArgs e)
        {
            string[] items = (string[])e.Data.GetData(DataFormats.FileDrop);
            // Setting Text raises TextChanged, which nulls _droppedItems, so the list must be
            // stored after this line. For example, dropping a.pdf and a folder b shows "a.pdf; b".
            txtSource.Text = String.Join("; ", items);
            _droppedItems = items;
        }
#endregion

#region batch
        private void btnStart_Click(object sender, EventArgs e)
        {
            string source = txtSource.Text.Trim();
            // Only a typed or browsed folder counts as a single folder path. Dropped items skip
            // the file and folder checks below and go to CollectFiles as they are.
            bool singlePath = _droppedItems == null && rbSourceFolder.Checked;
            string[] data = _droppedItems ?? new string[] { source };

            if (_droppedItems == null && rbSourceFile.Checked)
            {
                if (!File.Exists(source))
                {
                    MessageBox.Show(Strings.sourceFileNoExists, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The format is judged from the file name, not from the file's content.
                if (!PdfReducerUtils.isOneOf(SupportedFormats, GdPictureDocumentUtilities.GetDocumentFormatFromFileName(source)))
                {
                    MessageBox.Show(Strings.invalidFileSuffix, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            else if (singlePath && !Directory.Exists(source))
            {
                MessageBox.Show(Strings.sourceFolderNoExists, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The output folder must already exist, because it is never created here.
            if (!Directory.Exists(txtOutput.Text))
            {
                MessageBox.Show(Strings.outputFolderNoExists, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Configuration.ImageQuality = (PdfUtilities.ImageQuality)cmbImageQuality.SelectedIndex;
            Configuration.outputFormat = (PdfUtilities.PdfVersion)cmbPdfVersion.SelectedIndex;
            Configuration.scannerSource = (PDFScannerSource)cmbScannerSource.SelectedIndex;
            Configuration.downscaleResolution = (int)numDownscaleResolution.Value;
            Configuration.downscaleImages = chkDownscaleImages.Checked;
            Configuration.recompressImages = chkRecompressImages.Checked;
            Configuration.enableColorDetection = chkColorDetection.Checked;
            Configuration.enableMRC = chkMRC.Checked;
            Configuration.enableJPEG2000 = chkJPEG2000.Checked;
            Configuration.packDocument = chkPackDocument.Checked;
            Configuration.fastWebView = chkFastWebView.Checked;
            Configuration.removeAnnotations = chkRemoveAnnotations.Checked;
            Configuration.removeFormFields = chkRemoveFormFields.Checked;
            Configuration.removeBookmarks = chkRemoveBookmarks.Checked;
            Configuration.removeEmbeddedFiles = chkRemoveEmbeddedFiles.Checked;
            Configuration.pageProgression = chkPageProgression.Checked;

            // These shared counters still hold the last batch's totals, so they are reset before
            // any worker starts. Without this, totals would add up across batches.
            WorkerThread.CancellationPending = false;
            WorkerThread.FilesProc = WorkerThread.FilePageProc = 0;
            WorkerThread.InfileSize = WorkerThread.OutfileSize = 0;
            try
            {
                // Any exception while building the list gets the same generic message, and the
                // batch does not start.
                WorkerThread.CollectFiles(data, txtOutput.Text, chkSubFolders.Checked, singlePath, SupportedFormats);
            }
            catch
            {
                MessageBox.Show(Strings.errorBuildingList, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            _fileCount = WorkerThread.FileCount;
            if (_fileCount == 0)
            {
                MessageBox.Show(Strings.noFile, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            lstLogs.Items.Clear();
            lstWarnings.Items.Clear();
            lstErrors.Items.Clear();
            lstThreads.Items.Clear();
            progressBar.Value = 0;
            // Redraws the totals line from the counters just reset, so the previous batch's
            // figures disappear.
            UpdateRatio();
            SetRunning(true);

            // Only multi-process mode outside the Free edition gets one worker per logical
            // processor, for example 8 on an 8-processor machine. Otherwise a single worker runs.
            _runningThreads = rbMultiProcess.Checked && !IsFreeEdition() ? Environment.ProcessorCount : 1;
            for (int i = 0; i < _runningThreads; i++)
            {
                // The row is added before its worker starts, so the index that UiUpdateThreads
                // writes to already exists.
                lstThreads.Items.Add("");
                new WorkerThread(i).StartProcessBatch(txtOutput.Text);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancellation is cooperative: the workers read this shared flag. The button is
            // disabled so the cancel message is logged only once.
            WorkerThread.CancellationPending = true;
            btnCancel.Enabled = false;
            lstLogs.Items.Add(Strings.Cancellation);
        }

        private void SetRunning(bool running)
        {
            btnStart.Enabled = grpSource.Enabled = grpOutput.Enabled = grpOptions.Enabled = !running;
            rbSingleProcess.Enabled = rbMultiProcess.Enabled = !running;
            btnCancel.Enabled = running;
            // Refuses drops while running, so a drop cannot change the source mid-batch.
            AllowDrop = !running;
        }
#endregion

#region worker thread callbacks
        internal void UiUpdateThreads(int threadId, string text)
        {
            // Worker ids start at 0 but are shown from 1, so worker 0 appears as "Thread 1: ...".
            lstThreads.Items[threadId] = "Thread " + (threadId + 1) + ": " + text;
        }

        internal void UiUpdateProcessLog(int threadId, string text)
        {
            // threadId is not used here. All workers write to one shared list, in the order their
            // calls arrive.
            lstLogs.Items.Add(text);
        }

        internal void UiUpdateWarningLog(int threadId, string text)
        {
            lstWarnings.Items.Add(text);
        }

        internal void UiUpdateErrorLog(int threadId, string text)
        {
            lstErrors.Items.Add(text);
        }

        internal void UpdateRatio()
        {
            // The guard avoids dividing by zero, and Math.Min caps the bar at 100. Integer
            // division rounds down: 3 of 8 files gives 300 / 8 = 37.
            if (_fileCount > 0)
                progressBar.Value = Math.Min(100, WorkerThread.ProcessedCount * 100 / _fileCount);

            double inSize = PdfReducerUtils.ConvertSize(WorkerThread.InfileSize, "MB");
            double outSize = PdfReducerUtils.ConvertSize(WorkerThread.OutfileSize, "MB");
            // Output size as a percentage of input size, for example 4 MB out of 10 MB gives 40.
            // With no input bytes yet, it shows 100.
            double ratio = WorkerThread.InfileSize > 0 ? Math.Round(WorkerThread.OutfileSize * 100.0 / WorkerThread.InfileSize, 2) : 100;
            lblTotals.Text = String.Format(Strings.filesAnd, WorkerThread.FilesProc) + String.Format(Strings.pagesProcessed, WorkerThread.FilePageProc) +
                " - " + String.Format(Strings.inputSize, inSize) + " - " + String.Format(Strings.outputSize, outSize) +
                " - " + String.Format(Strings.savedSpace, Math.Round(inSize - outSize, 2)) + " (" + String.Format(Strings.ofInputSize, ratio) + ")";
        }

        internal void CleanUpThreads(int threadId, string text)
        {
            // Only the last worker to finish gets past this line. For example, with 4 workers the
            // first three calls return here, and the fourth restores the form.
            if (--_runningThreads > 0)
                return;

            SetRunning(false);
            // The termination message is added only when Cancel was pressed during this batch.
            if (WorkerThread.CancellationPending)
                lstLogs.Items.Add(Strings.processTerminated);
        }

        internal void ShowDemoNag()
        {
            // The evaluation mode also has License Unknown, so evaluation users see this message
            // too.
            if (Globals.License == PdfReducerLicense.Unknown) // the Free edition and the eval mode
                MessageBox.Show(Strings.freeLimitation, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
#endregion
    }
}
