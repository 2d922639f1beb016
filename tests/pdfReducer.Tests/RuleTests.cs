/*
 * Checks the rules behind the batch jobs: which paths WorkerThread.CollectFiles counts, that a
 * processed file with content removed is written out, that downscaling leaves images under the set
 * resolution alone, and how ColorDetection.ColorReduction picks a bit depth. The job tests drive a
 * frmMain through Ui over temp folders from TestFiles. The colour tests load a generated PNG
 * straight into GdPictureImaging.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GdPicture12;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xunit;

namespace pdfReducer.Tests
{
    // The rules that the jobs rest on.
    public class RuleTests
    {
        [Fact]
        public void CollectFiles_FolderModeAndListMode()
        {
            string dir = TestFiles.NewFolder();
            string pdf = TestFiles.PhotoPdf(Path.Combine(dir, "a.pdf"), w: 10, h: 10);
            TestFiles.PhotoPdf(Path.Combine(dir, "sub", "b.pdf"), w: 10, h: 10);
            string text = Path.Combine(dir, "notes.txt");
            File.WriteAllText(text, "not a document");
            // Only PDF is accepted, so notes.txt is never counted by any of the calls below.
            DocumentFormat[] formats = { DocumentFormat.DocumentFormatPDF };

            // In folder mode the third argument decides whether sub is searched: 1 file without
            // it, 2 with it. FileCount is set afresh by each call, as the drop back to 1 in list
            // mode shows.
            WorkerThread.CollectFiles(new[] { dir }, "", false, true, formats);
            Assert.Equal(1, WorkerThread.FileCount);
            WorkerThread.CollectFiles(new[] { dir }, "", true, true, formats);
            Assert.Equal(2, WorkerThread.FileCount);
            // In list mode the paths are taken as given: the PDF counts and the text file never
            // does.
            WorkerThread.CollectFiles(new[] { pdf, text, Path.Combine(dir, "sub") }, "", false, false, formats);
            Assert.Equal(1, WorkerThread.FileCount); // a dropped folder counts only with subfolders
            WorkerThread.CollectFiles(new[] { pdf, text, Path.Combine(dir, "sub") }, "", true, false, formats);
            Assert.Equal(2, WorkerThread.FileCount);
            // A folder that does not exist yields a count of zero rather than an error.
            WorkerThread.CollectFiles(new string[] { Path.Combine(dir, "missing") }, "", true, true, formats);
            Assert.Equal(0, WorkerThread.FileCount);
        }

        [Fact]
        public void KeepOrCopy_AResultWithContentRemovedIsKeptEvenWhenLarger()
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            using (PdfDocument doc = new PdfDocument())
            {
                // One page with one web link annotation gives the job something to remove.
                doc.AddPage().AddWebLink(new PdfRectangle(new XPoint(0, 0), new XPoint(50, 50)), "http://example.org");
                doc.Save(Path.Combine(src, "link.pdf"));
            }
            using (frmMain form = Ui.Open())
            {
                form.chkRemoveAnnotations.Checked = true;
                Ui.Run(form, src, dst);
                // A warning names the file, yet the output checked below must still be the
                // processed file, with its annotation gone.
                Assert.Contains(TestFiles.Items(form.lstWarnings), l => l.EndsWith("link.pdf"));
            }
            using (PdfDocument doc = TestFiles.Open(Path.Combine(dst, "link.pdf")))
                Assert.Equal(0, doc.Pages[0].Annotations.Count);
        }

        [Fact]
        public void Downscale_OnlyImagesAboveTheResolution()
        {
            string src = TestFiles.NewFolder(), dst = TestFiles.NewFolder();
            // 600 x 600 pixels drawn at 100 dpi makes a 432-point page. The image's effective
            // resolution is therefore 100, under the limit of 150.
            TestFiles.PhotoPdf(Path.Combine(src, "low.pdf"), dpi: 100);
            using (frmMain form = Ui.Open())
            {
                form.chkDownscaleImages.Checked = true;
                form.numDownscaleResolution.Value = 150;
                Ui.Run(form, src, dst);
            }
            using (PdfDocument doc = TestFiles.Open(Path.Combine(dst, "low.pdf")))
                Assert.Equal(600, TestFiles.Images(doc.Pages[0])[0].Elements.GetInteger("/Width"));
        }

        /// <summary>
        /// Writes a 40 x 40 PNG from pixel into dir under a random name and loads it into
        /// GdPictureImaging. It then runs ColorReduction on it with isScan and returns the bit
        /// depth the image has afterwards. The handle is released before returning, so no image
        /// stays held.
        /// </summary>
        private static int Reduce(string dir, bool isScan, out bool recompressed, System.Func<int, int, Color> pixel)
        {
            string png = TestFiles.Bitmap(Path.Combine(dir, Path.GetRandomFileName() + ".png"), 40, 40, ImageFormat.Png, pixel);
            using (GdPictureImaging gdp = new GdPictureImaging())
            {
                int image = gdp.CreateGdPictureImageFromFile(png);
                Assert.Equal(GdPictureStatus.OK, ColorDetection.ColorReduction(image, out recompressed, "file", "image", isScan));
                int depth = gdp.GetBitDepth(image);
                gdp.ReleaseGdPictureImage(image);
                return depth;
            }
        }

        [Fact]
        public void ColorReduction_GrayBitonalOrColourWithScannerNoise()
        {
            string dir = TestFiles.NewFolder();
            bool recompressed;
            // x * 6 runs from 0 to 234 across the 40 columns with equal channels, a pure gray
            // ramp. It comes back as 8 bits and flagged as recompressed.
            Assert.Equal(8, Reduce(dir, false, out recompressed, (x, y) => Color.FromArgb(x * 6, x * 6, x * 6)));
            Assert.True(recompressed);
            // Half black and half white gives 1 bit.
            Assert.Equal(1, Reduce(dir, false, out recompressed, (x, y) => x < 20 ? Color.Black : Color.White));
            Assert.True(recompressed);
            // The photo pattern is true colour: it stays at 32 bits and is not recompressed, even
            // for a scan.
            Assert.Equal(32, Reduce(dir, true, out recompressed, TestFiles.Photo));
            Assert.False(recompressed);

            // Noise: gray within the scan tolerance is gray only for a scan; near black and white is bitonal
            Color noisyGray(int x, int y) => Color.FromArgb(x * 6, x * 6 + 8, x * 6 + 3);
            // Green and blue sit 8 and 3 above red, within the tolerance a scan is allowed. The
            // scan is reduced to gray, while the same pixels from a non-scan stay at 32 bits.
            Assert.Equal(8, Reduce(dir, true, out recompressed, noisyGray));
            Assert.Equal(32, Reduce(dir, false, out recompressed, noisyGray));
            Assert.False(recompressed);
            // Near-black and near-white scan pixels still reduce to 1 bit.
            Assert.Equal(1, Reduce(dir, true, out recompressed, (x, y) => x < 20 ? Color.FromArgb(10, 12, 8) : Color.FromArgb(245, 250, 240)));
        }
    }
}
