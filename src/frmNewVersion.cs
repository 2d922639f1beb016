/*
 * Shows the new-version notice and lets the user skip it, open the download page, open the history
 * page, toggle automatic update checks, or download the update in place. The in-place update
 * disables the buttons, downloads a zip asynchronously into a temp file with a GUID name and shows
 * progress on the bar. When the download finishes, Shell32 extracts the zip into a temp folder of
 * the same name without the extension. On success the setup executable path goes into Globals, and
 * on user confirmation Globals.Updating is set and the form closes; any failure shows an error
 * box.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using pdfReducer.Properties;
using Shell32;

namespace pdfReducer
{
    public partial class frmNewVersion : Form
    {
        // Statics
        private static readonly string TempFilePath = Path.GetTempPath() + Guid.NewGuid() + ".zip";
        internal const string LastVersionUrl = "http://pdfreducer.ralverio.com/lastversion.txt";

        // Instance member
        private readonly string _tempDirPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(TempFilePath));
        /// <summary>
        /// Starts true and is only cleared, by OnDownloadComplete, when the download was cancelled
        /// or failed, the zip is missing, or a shell folder could not be opened.
        /// </summary>
        private bool _updateProcessValid = true;
        public frmNewVersion()
        {
            InitializeComponent();
        }

#region braindead event handlers
        private void frmNewVersion_Load(object sender, EventArgs e)
        {
            // The designer text holds a [VERSION] placeholder that is filled with the latest
            // version from Configuration.
            TextBox1.Text = TextBox1.Text.Replace("[VERSION]", Configuration.lastVersion);
            progressBar1.Visible = false;
            // If this changes the box, CheckedChanged fires and writes the same value back to
            // Configuration and Settings.
            chkAutoCheckVersion.Checked = Configuration.checkForUpdates;
        }

        private void btnNotNow_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnGoToDownloadPage_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://pdfreducer.ralverio.com/download/");
            Close();
        }

        private void LinkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://pdfreducer.ralverio.com/history/");
        }

        private void chkAutoCheckVersion_CheckedChanged(object sender, EventArgs e)
        {
            Configuration.checkForUpdates = chkAutoCheckVersion.Checked;
            Settings.Default.CheckForUpdates = Configuration.checkForUpdates;
        }
#endregion

        private void btnUpdateNow_Click(object sender, EventArgs e)
        {
            btnGoToDownloadPage.Enabled = false;
            btnNotNow.Enabled = false;
            btnUpdateNow.Enabled = false;
            progressBar1.Visible = true;
            TextBox1.Text = Strings.downloadInProgress;
            var client = new WebClient();
            client.DownloadProgressChanged += ShowDownloadProgress;
            client.DownloadFileCompleted += OnDownloadComplete;
            // Started from the UI thread, so the progress and completion events arrive on it and
            // may touch controls directly.
            client.DownloadFileAsync(new Uri("https://www.ralverio.com/download/pdfreducerfree.zip"), TempFilePath);
        }


        private void ShowDownloadProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        private void OnDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                // success, unzip
                if (File.Exists(TempFilePath))
                {
                    if (!Directory.Exists(_tempDirPath))
                    {
                        Directory.CreateDirectory(_tempDirPath);
                    }
                    // Opening the zip as a Shell32 folder lets CopyHere extract its items without
                    // a separate zip library.
                    var zip = ShellUtils.GetShell32Folder(TempFilePath);
                    var tempDir = ShellUtils.GetShell32Folder(_tempDirPath);
                    if (zip != null && tempDir != null)
                    {
                        tempDir.CopyHere(zip.Items(), Type.Missing);
                    }
                    else
                    {
                        _updateProcessValid = false;
                    }
                }
                else
                {
                    _updateProcessValid = false;
                }
            }
            else
            {
                _updateProcessValid = false;
            }
            if (_updateProcessValid)
            {
                // Assumes the archive holds pdfreducerfree.exe at its root; the path is stored
                // even if the user then cancels.
                Globals.SetupPackagePath = Path.Combine(_tempDirPath, "pdfreducerfree.exe");
                if (MessageBox.Show(Strings.updateReady, Strings.updateReadyTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    // Cancel leaves the form open with its buttons still disabled.
                    Globals.Updating = true;
                    Close();
                }
            }
            else
            {
                MessageBox.Show(Strings.downloadFailed, Strings.downloadFailedTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }


}
