/*
 * These tests check the editions that the licence check produces, and the new-version dialog, by
 * driving the real main window, the licensing calls and the dialog. A key that fails the check
 * leaves the licence Unknown and the program in its free edition, whether it is read from
 * license.txt beside the test binaries or passed to unlock. That free edition runs a single worker
 * thread. The eval mode is switched on by the test through Configuration.proEval, and it puts a
 * demo title and red watermark pixels into the output. license.txt, the Configuration fields and
 * the saved settings are shared by the whole test process, so the finally blocks here delete the
 * file and turn the eval mode and the update setting back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using Xunit;

namespace pdfReducer.Tests
{
    // Jobs 10 and 11: the editions behind the licence check, and the new-version dialog.
    public class EditionAndUpdateTests
    {
        /// <summary>
        /// Four digits and 29 ones make 33 characters. That is the same length as the demo key
        /// below, unlike the 14-character key that unlock is given as the wrong length.
        /// </summary>
        private static readonly string BadChecksumKey = "7717" + new string('1', 29);

        [Fact]
        public void FreeEdition_WithARejectedKeyInLicenseTxt_KeepsOneThread()
        {
            // The key file is looked for beside the test binaries, so writing it here makes the
            // window read it; deleting it in finally keeps later tests keyless.
            string license = AppDomain.CurrentDomain.BaseDirectory + "license.txt";
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            TestFiles.PhotoPdf(Path.Combine(src, "a.pdf"));
            TestFiles.PhotoPdf(Path.Combine(src, "b.pdf"));
            File.WriteAllText(license, BadChecksumKey);
            try
            {
                // getAppKey returns the file's text unchanged, which shows that the key was found
                // before the window opens.
                Assert.Equal(BadChecksumKey, licensing.getAppKey());
                using (frmMain form = Ui.Open())
                {
                    Assert.Equal(PdfReducerLicense.Unknown, Globals.License);
                    Assert.StartsWith("PDF Reducer Free ", form.Text);
                    // Several processes are asked for, yet the free edition runs only one thread
                    // line, and both files are still reduced.
                    form.rbMultiProcess.Checked = true;
                    Ui.Run(form, src, dst);
                    Assert.Single(form.lstThreads.Items);
                    Assert.Equal(2, Directory.GetFiles(dst).Length);
                }
            }
            finally
            {
                File.Delete(license);
            }
        }

        [Fact]
        public void Unlock_RejectsAWrongLengthABadChecksumAndAnUnregisteredDemoKey()
        {
            // Reset first, so the last assertion shows that the refused demo key did not turn the
            // eval mode on.
            Configuration.proEval = false;
            Assert.Equal(PdfReducerLicense.Unknown, licensing.unlock("7717" + new string('1', 10)));
            Assert.Equal(PdfReducerLicense.Unknown, licensing.unlock(BadChecksumKey));
            Assert.False(licensing.registerDemoKey("0" + new string('1', 32))); // the imaging library refuses it
            Assert.False(Configuration.proEval);
        }

        [Fact]
        public void EvalMode_WatermarksColourImagesAndWritesDemoMetadata()
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            using (PdfDocument doc = new PdfDocument())
            {
                // A 300 by 300 pale blue image on a 144-point (2-inch) page is 150 dpi.
                TestFiles.Page(doc, 144, 144, "", TestFiles.Image(doc, 300, 300, false, (x, y) => Color.FromArgb(200, 220, 255)));
                doc.Save(Path.Combine(src, "blue.pdf"));
            }
            using (frmMain form = Ui.Open())
            {
                Configuration.proEval = true; // the test's own setting of the eval mode
                try
                {
                    form.chkColorDetection.Checked = false;
                    Ui.Run(form, src, dst);
                }
                finally
                {
                    // Turned off again even when the run throws, so other tests see the free
                    // edition.
                    Configuration.proEval = false;
                }
            }
            using (PdfDocument doc = TestFiles.Open(Path.Combine(dst, "blue.pdf")))
            {
                Assert.Equal("PDF Reducer Demo version", doc.Info.Title);
                using (Bitmap image = new Bitmap(new MemoryStream(TestFiles.Images(doc.Pages[0])[0].Stream.Value)))
                {
                    // Counts strongly red pixels. The source colour (200, 220, 255) fails the G
                    // and B limits, so any pixel counted here came from the watermark.
                    int red = 0;
                    for (int y = 0; y < image.Height; y++)
                        for (int x = 0; x < image.Width; x++)
                        {
                            Color c = image.GetPixel(x, y);
                            if (c.R > 180 && c.G < 100 && c.B < 100)
                                red++;
                        }
                    Assert.True(red > 20, "no watermark");
                }
            }
        }

        [Fact]
        public void NewVersion_IsShownOnlyWhenNewer()
        {
            Assert.True(frmMain.IsNewerVersion("99.0.0"));
            // The comparison is strict: the running version itself does not count as newer.
            Assert.False(frmMain.IsNewerVersion(AssemblyUtilities.GetVersion()));
            Assert.False(frmMain.IsNewerVersion("1.0.0"));
        }

        [Fact]
        public void NewVersionDialog_ShowsTheVersionAndKeepsTheAutoCheckChoice()
        {
            Configuration.lastVersion = "9.8.7";
            Configuration.checkForUpdates = true;
            try
            {
                using (frmNewVersion dialog = new frmNewVersion())
                {
                    dialog.Show();
                    Assert.Contains("version 9.8.7", dialog.TextBox1.Text);
                    Assert.True(dialog.chkAutoCheckVersion.Checked);
                    // Unticking the box must reach both Configuration and the saved settings by
                    // the time the dialog is disposed.
                    dialog.chkAutoCheckVersion.Checked = false;
                }
                Assert.False(Configuration.checkForUpdates);
                Assert.False(Properties.Settings.Default.CheckForUpdates);
            }
            finally
            {
                // Only the saved setting is put back; it is stored per user and outlives the test
                // run.
                Properties.Settings.Default.CheckForUpdates = true;
            }
        }
    }
}
