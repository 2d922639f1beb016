/*
 * These tests run each job of the PDF reducer end to end, as a user would. Input files are built
 * in fresh folders with TestFiles, the main window is opened with Ui.Open and its controls are
 * set, and then the batch runs through Ui.Run, or through Start and Wait where a test has to act
 * mid-run. Afterwards the output PDFs are read back with PDFsharp, and the window's log, error,
 * warning and thread lists are checked. The saved settings, Configuration.proEval and the thread's
 * UI culture are process-wide, so a change to one of them can reach later tests.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xunit;

namespace pdfReducer.Tests
{
    // The program's jobs, each run through the main window as the program joins it.
    public class JobTests
    {
        [Fact]
        public void Start_TakesTheUiCultureFromTheSettingAndShowsTheEditionInTheTitle()
        {
            // Main reads this saved culture name, so setting it before the call shows whether Main
            // applies it.
            Properties.Settings.Default.CultureInfo = "fr-FR";
            try
            {
                // Main is private and static, so it is called by reflection with an empty argument
                // array.
                typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] });
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Empty(Application.OpenForms.Cast<Form>()); // the test process is not named pdfReducer
            }
            finally
            {
                Properties.Settings.Default.CultureInfo = "";
                // The culture is reset as well as the setting, because Main changed it on this
                // very thread.
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            }
            // With no licence key present, the title reads as the free edition followed by the
            // assembly version.
            using (frmMain form = Ui.Open())
                Assert.Equal("PDF Reducer Free " + AssemblyUtilities.GetVersion(), form.Text);
        }

        [Fact]
        public void ReduceFolder_KeepsTheLayoutDownscalesAndTotals()
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            // Two pages here and one in sub/b.pdf give the "2 files and 3 pages" in the totals.
            TestFiles.PhotoPdf(Path.Combine(src, "a.pdf"), pages: 2);
            TestFiles.PhotoPdf(Path.Combine(src, "sub", "b.pdf"));
            using (frmMain form = Ui.Open())
            {
                // Without subfolders the file in sub would be skipped; with them, its folder is
                // recreated under the output folder.
                form.chkSubFolders.Checked = true;
                form.numDownscaleResolution.Value = 150;
                Ui.Run(form, src, dst);

                string[] log = TestFiles.Items(form.lstLogs);
                // One "Done - " line for each file, each ending in the output size as a percentage
                // of the input.
                Assert.Equal(2, log.Count(l => l.StartsWith("Done - ") && l.EndsWith("% of input)")));
                Assert.Empty(form.lstErrors.Items);
                Assert.StartsWith("2 files and 3 pages processed - Input size: ", form.lblTotals.Text);
                Assert.Contains("Saved space: ", form.lblTotals.Text);
            }
            long input = new FileInfo(Path.Combine(src, "a.pdf")).Length;
            string output = Path.Combine(dst, "sub", "b.pdf");
            // The photo pages must shrink to under a quarter of their input size.
            Assert.True(new FileInfo(Path.Combine(dst, "a.pdf")).Length < input / 4);
            using (PdfDocument doc = TestFiles.Open(output))
            {
                PdfDictionary image = TestFiles.Images(doc.Pages[0])[0];
                Assert.Equal(300, image.Elements.GetInteger("/Width")); // 600 pixels at 300 dpi, now 150 dpi
                // /DCTDecode is the PDF filter for JPEG data, so the image was recompressed as
                // JPEG.
                Assert.Equal("/DCTDecode", image.Elements.GetName("/Filter"));
            }
        }

        [Fact]
        public void ReduceOneFile_InPlace()
        {
            string dir = TestFiles.NewFolder();
            string file = TestFiles.PhotoPdf(Path.Combine(dir, "in place.pdf"));
            long before = new FileInfo(file).Length;
            using (frmMain form = Ui.Open())
            {
                // The output folder is the file's own folder, so the reduced file replaces the
                // original.
                Ui.Run(form, file, dir, folder: false);
                Assert.Contains(TestFiles.Items(form.lstLogs), l => l.StartsWith("Done - "));
            }
            // Still one file in the folder: the result overwrote the source instead of being saved
            // beside it.
            Assert.Single(Directory.GetFiles(dir));
            Assert.True(new FileInfo(file).Length < before);
            using (PdfDocument doc = TestFiles.Open(file))
                Assert.Equal(1, doc.PageCount);
        }

        [Fact]
        public void ReduceDroppedItems_ListMode()
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            string file = TestFiles.PhotoPdf(Path.Combine(src, "one.pdf"));
            TestFiles.PhotoPdf(Path.Combine(src, "folder", "deep", "two.pdf"));
            using (frmMain form = Ui.Open())
            {
                form.chkSubFolders.Checked = true;
                form.txtOutput.Text = dst;
                // A drop of one file and one folder, as from the Windows Explorer.
                DataObject data = new DataObject(DataFormats.FileDrop, new[] { file, Path.Combine(src, "folder") });
                // OnDragDrop is protected, so it is invoked by reflection to raise the window's
                // DragDrop handling as a real drop would.
                typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
                Ui.Start(form);
            }
            Assert.True(File.Exists(Path.Combine(dst, "one.pdf")));
            // The dropped folder keeps its name and its inner folders under the output folder.
            Assert.True(File.Exists(Path.Combine(dst, "folder", "deep", "two.pdf")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ImagesToPdf_OnePageAFrame(bool imageOptions)
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            TestFiles.Tiff(Path.Combine(src, "scan.tif"), 3, 100, 150);
            string[] names = { "jpg", "png", "bmp", "gif" };
            ImageFormat[] formats = { ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Bmp, ImageFormat.Gif };
            // One image per format, named like jpg.jpg, so each output is named after its format.
            for (int i = 0; i < names.Length; i++)
                TestFiles.Bitmap(Path.Combine(src, names[i] + "." + names[i]), 200, 100, formats[i], TestFiles.Photo);
            using (frmMain form = Ui.Open())
            {
                // All three image options are on or all off together; either way, each frame must
                // become a page.
                form.chkRecompressImages.Checked = form.chkColorDetection.Checked = form.chkDownscaleImages.Checked = imageOptions;
                Ui.Run(form, src, dst);
            }

            using (PdfDocument doc = TestFiles.Open(Path.Combine(dst, "scan.pdf")))
            {
                Assert.Equal(3, doc.PageCount);
                // 100 pixels at 200 dpi is half an inch, which is 36 points.
                Assert.Equal(36, (int)Math.Round(doc.Pages[2].Width.Point)); // 100 pixels at 200 dpi
            }
            foreach (string name in names)
                using (PdfDocument doc = TestFiles.Open(Path.Combine(dst, name + ".pdf")))
                    Assert.Equal(1, doc.PageCount);
        }
    
        [Fact]
        public void Clean_RemovesWhatIsAskedRaisesTheVersionAndLinearizes()
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            TestFiles.PhotoPdf(Path.Combine(src, "full.pdf"), more: doc =>
            {
                // PDFsharp writes version 1.4 as 14, so the output's 16 below means 1.6.
                doc.Version = 14;
                PdfPage page = doc.Pages[0];
                page.AddWebLink(new PdfRectangle(new XPoint(0, 0), new XPoint(50, 50)), "http://example.org");
                doc.Outlines.Add("Chapter", page);
                doc.AddEmbeddedFile("note.txt", new MemoryStream(Encoding.ASCII.GetBytes("note")));
                // A text field is built by hand as a widget annotation. It is put both in the
                // page's /Annots and in the catalog's /AcroForm /Fields, so removing form fields
                // has both places to clear.
                PdfDictionary field = new PdfDictionary(doc);
                field.Elements["/Type"] = new PdfName("/Annot");
                field.Elements["/Subtype"] = new PdfName("/Widget");
                field.Elements["/FT"] = new PdfName("/Tx");
                field.Elements["/T"] = new PdfString("name");
                field.Elements["/Rect"] = new PdfArray(doc, new PdfInteger(60), new PdfInteger(60), new PdfInteger(120), new PdfInteger(80));
                doc.Internals.AddObject(field);
                // /Annots already exists because AddWebLink created it above.
                page.Elements.GetArray("/Annots").Elements.Add(field.Reference);
                PdfDictionary form = new PdfDictionary(doc);
                form.Elements["/Fields"] = new PdfArray(doc, field.Reference);
                doc.Internals.Catalog.Elements["/AcroForm"] = form;
            });
            using (frmMain form = Ui.Open())
            {
                form.chkRemoveAnnotations.Checked = form.chkRemoveFormFields.Checked = true;
                form.chkRemoveBookmarks.Checked = form.chkRemoveEmbeddedFiles.Checked = true;
                form.chkFastWebView.Checked = form.chkPackDocument.Checked = true;
                // The combo box's items follow the order of the PdfVersion enum, so its value
                // serves as the index.
                form.cmbPdfVersion.SelectedIndex = (int)PdfUtilities.PdfVersion.PdfVersion16;
                Ui.Run(form, src, dst);
            }
            string output = Path.Combine(dst, "full.pdf");
            // A linearized file carries its /Linearized dictionary in the first object, so it must
            // show up within the first 1024 characters.
            Assert.Contains("/Linearized", File.ReadAllText(output).Substring(0, 1024));
            using (PdfDocument doc = TestFiles.Open(output))
            {
                Assert.Equal(16, doc.Version);
                // No annotations remain, neither the web link nor the field's widget.
                Assert.Equal(0, doc.Pages[0].Annotations.Count);
                Assert.Equal(0, doc.Outlines.Count);
                PdfDictionary form = doc.Internals.Catalog.Elements.GetDictionary("/AcroForm");
                // The form may be dropped altogether or left with an empty field list; both count
                // as removed.
                Assert.True(form == null || form.Elements.GetArray("/Fields").Elements.Count == 0);
                PdfDictionary names = doc.Internals.Catalog.Elements.GetDictionary("/Names");
                PdfDictionary files = names == null ? null : names.Elements.GetDictionary("/EmbeddedFiles");
                Assert.True(files == null || files.Elements.GetArray("/Names").Elements.Count == 0);
            }
        }

        [Fact]
        public void ColorDetection_StoresGrayAndBitonalImagesAsSuch()
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            using (PdfDocument doc = new PdfDocument())
            {
                // Equal R, G and B on every pixel make a gray ramp, which should be stored as
                // 8-bit DeviceGray.
                TestFiles.Page(doc, 144, 144, "", TestFiles.Image(doc, 300, 300, false, (x, y) => Color.FromArgb(x % 256, x % 256, x % 256)));
                // 10-pixel black and white squares contain only two colours, which should be
                // stored at 1 bit per component.
                TestFiles.Page(doc, 144, 144, "", TestFiles.Image(doc, 300, 300, false, (x, y) => (x / 10 + y / 10) % 2 == 0 ? Color.Black : Color.White));
                TestFiles.Page(doc, 144, 144, "", TestFiles.Image(doc, 300, 300, false, TestFiles.Photo));
                doc.Save(Path.Combine(src, "mixed.pdf"));
            }
            using (frmMain form = Ui.Open())
            {
                form.chkColorDetection.Checked = true;
                form.cmbScannerSource.SelectedIndex = (int)PDFScannerSource.PDFScannerSourceNo;
                Ui.Run(form, src, dst);
            }
            using (PdfDocument doc = TestFiles.Open(Path.Combine(dst, "mixed.pdf")))
            {
                PdfDictionary[] images = doc.Pages.Cast<PdfPage>().Select(p => TestFiles.Images(p)[0]).ToArray();
                Assert.Equal("/DeviceGray", images[0].Elements.GetName("/ColorSpace"));
                Assert.Equal(8, images[0].Elements.GetInteger("/BitsPerComponent"));
                Assert.Equal(1, images[1].Elements.GetInteger("/BitsPerComponent"));
                Assert.Equal("/DeviceRGB", images[2].Elements.GetName("/ColorSpace"));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Mrc_RebuildsASingleScanPageFromItsImageAndReleasesIt(bool imageOptions)
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            using (PdfDocument doc = new PdfDocument())
            {
                // /Marker is a made-up key: if the page is rebuilt, it disappears, and if it is
                // kept, it stays.
                TestFiles.Page(doc, 144, 144, "", TestFiles.Image(doc, 300, 300, false, TestFiles.Photo)).Elements["/Marker"] = new PdfString("scan");
                TestFiles.Page(doc, 144, 144, "", TestFiles.Image(doc, 300, 300, false, TestFiles.Photo),
                    TestFiles.Image(doc, 300, 300, false, TestFiles.Photo)).Elements["/Marker"] = new PdfString("two images");
                doc.Save(Path.Combine(src, "scan.pdf"));
            }
            // The live image count taken before the run must come back to the same value
            // afterwards, so every image the run makes must be released.
            int liveImages = TestFiles.LiveImages();
            using (frmMain form = Ui.Open())
            {
                form.chkMRC.Checked = true;
                form.chkRecompressImages.Checked = form.chkColorDetection.Checked = form.chkDownscaleImages.Checked = imageOptions;
                Ui.Run(form, src, dst);
                Assert.Empty(form.lstErrors.Items);
            }
            Assert.Equal(liveImages, TestFiles.LiveImages());
            using (PdfDocument doc = TestFiles.Open(Path.Combine(dst, "scan.pdf")))
            {
                Assert.Equal(2, doc.PageCount);
                Assert.Null(doc.Pages[0].Elements["/Marker"]); // a new page in its place
                Assert.Single(TestFiles.Images(doc.Pages[0]));
                // The page with two images is not a single scan, so it is kept with its marker.
                Assert.Equal("two images", doc.Pages[1].Elements.GetString("/Marker"));
            }
        }

        [Fact]
        public void Threads_OneProgressLineEachInAProEdition()
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            for (int i = 0; i < 4; i++)
                TestFiles.PhotoPdf(Path.Combine(src, i + ".pdf"));
            using (frmMain form = Ui.Open())
            {
                Configuration.proEval = true; // the test's own setting: the eval mode runs several threads
                form.rbMultiProcess.Checked = true;
                Ui.Run(form, src, dst);
                // One progress line per processor, each finished with " <-- Exiting".
                Assert.Equal(Environment.ProcessorCount, form.lstThreads.Items.Count);
                Assert.All(TestFiles.Items(form.lstThreads), l => Assert.EndsWith(" <-- Exiting", l));
                Assert.Equal(4, Directory.GetFiles(dst).Length);
            }
        }

        [Fact]
        public void Cancel_StopsTheBatchBetweenFiles()
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            for (int i = 0; i < 3; i++)
                TestFiles.PhotoPdf(Path.Combine(src, i + ".pdf"));
            using (frmMain form = Ui.Open())
            {
                // The batch is started by the button instead of Ui.Run, so that Cancel can be
                // pressed before it ends.
                form.rbSourceFolder.Checked = true;
                form.txtSource.Text = src;
                form.txtOutput.Text = dst;
                form.btnStart.PerformClick();
                form.btnCancel.PerformClick(); // before the worker takes its first file
                Ui.Wait(form);
                // The last log line is the termination message, and no output file was written.
                Assert.Equal(Strings.processTerminated, TestFiles.Items(form.lstLogs).Last());
            }
            Assert.Empty(Directory.GetFiles(dst));
        }

        [Fact]
        public void ErrorsAndWarnings_AreLoggedAndTheBatchGoesOn()
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            // Only the header is valid, so the file cannot be opened as a PDF.
            File.WriteAllText(Path.Combine(src, "bad.pdf"), "%PDF-1.4 not really");
            using (PdfDocument doc = new PdfDocument())
            {
                doc.AddPage();
                // A user password encrypts the file, which is logged as an error.
                doc.SecuritySettings.UserPassword = "secret";
                doc.Save(Path.Combine(src, "locked.pdf"));
            }
            using (PdfDocument doc = new PdfDocument())
            {
                doc.AddPage();
                doc.Save(Path.Combine(src, "tiny.pdf"));
            }
            TestFiles.PhotoPdf(Path.Combine(src, "good.pdf"));
            using (frmMain form = Ui.Open())
            {
                Ui.Run(form, src, dst);
                string[] errors = TestFiles.Items(form.lstErrors);
                Assert.Contains(errors, l => l.StartsWith("Can not open file: ") && l.EndsWith("bad.pdf"));
                Assert.Contains(errors, l => l.StartsWith("Can't process encrypted document: ") && l.EndsWith("locked.pdf"));
                Assert.Contains(TestFiles.Items(form.lstWarnings), l => l.EndsWith("tiny.pdf. File will be kept as is."));
                Assert.Contains(TestFiles.Items(form.lstLogs), l => l.StartsWith("Done - ") && l.Contains("good.pdf"));
            }
            // The kept file is copied to the output byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(src, "tiny.pdf")), File.ReadAllBytes(Path.Combine(dst, "tiny.pdf")));
        }
    }
}
