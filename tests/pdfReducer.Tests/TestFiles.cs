/*
 * Builds the inputs the tests use and drives frmMain through its controls. The inputs are temp
 * folders, uncompressed image PDFs, PNG bitmaps and a hand-written multi-page TIFF, written with
 * PdfSharp, System.Drawing or raw bytes. Ui sets the static Configuration and Globals values,
 * opens the window, clicks Start and pumps messages until btnStart is enabled again. Because that
 * state is static and shared by every test, parallel test runs are turned off for the whole
 * assembly.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pdfReducer.Tests
{
    // Inputs that the tests make themselves, and the main window driven as a user drives it.
    static class TestFiles
    {
        public static string NewFolder()
        {
            // Each call gets its own folder under the temp path, named by a GUID in 32-digit form,
            // so tests never see each other's files. The folders are not deleted.
            string dir = Path.Combine(Path.GetTempPath(), "pdfReducerTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // An uncompressed image XObject; pixel gives the RGB of each pixel (gray: the red value is used).
        public static PdfDictionary Image(PdfDocument doc, int w, int h, bool gray, Func<int, int, Color> pixel)
        {
            // Gray stores one byte per pixel and colour three, in R, G, B order. For example, a
            // colour pixel at (2, 1) of a 10-wide image starts at byte (1 * 10 + 2) * 3 = 36.
            int comps = gray ? 1 : 3;
            byte[] data = new byte[w * h * comps];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color c = pixel(x, y);
                    int i = (y * w + x) * comps;
                    data[i] = c.R;
                    if (!gray)
                    {
                        data[i + 1] = c.G;
                        data[i + 2] = c.B;
                    }
                }
            // No /Filter entry is set, so the stream holds the raw samples. The dictionary is
            // registered as an indirect object so that Page can refer to it by reference.
            PdfDictionary img = new PdfDictionary(doc);
            img.Elements["/Type"] = new PdfName("/XObject");
            img.Elements["/Subtype"] = new PdfName("/Image");
            img.Elements["/Width"] = new PdfInteger(w);
            img.Elements["/Height"] = new PdfInteger(h);
            img.Elements["/BitsPerComponent"] = new PdfInteger(8);
            img.Elements["/ColorSpace"] = new PdfName(gray ? "/DeviceGray" : "/DeviceRGB");
            img.CreateStream(data);
            doc.Internals.AddObject(img);
            return img;
        }

        // A page of the given size in points that draws each image over the whole page (plus some more content).
        public static PdfPage Page(PdfDocument doc, int wpt, int hpt, string moreContent, params PdfDictionary[] images)
        {
            PdfPage page = doc.AddPage();
            page.Width = PdfSharp.Drawing.XUnit.FromPoint(wpt);
            page.Height = PdfSharp.Drawing.XUnit.FromPoint(hpt);
            PdfDictionary xobjects = new PdfDictionary(doc);
            StringBuilder content = new StringBuilder();
            for (int i = 0; i < images.Length; i++)
            {
                // Images are named /Im0, /Im1 and so on, in argument order.
                xobjects.Elements["/Im" + i] = images[i].Reference;
                // The cm matrix scales the unit square an image is drawn into up to wpt x hpt
                // points, so each image covers the whole page. q and Q keep one image's transform
                // from affecting the next.
                content.Append("q " + wpt + " 0 0 " + hpt + " 0 0 cm /Im" + i + " Do Q\n");
            }
            PdfDictionary resources = new PdfDictionary(doc);
            resources.Elements["/XObject"] = xobjects;
            page.Elements["/Resources"] = resources;
            PdfDictionary stream = new PdfDictionary(doc);
            // moreContent is appended after the image draws, so it is painted on top of them.
            stream.CreateStream(Encoding.ASCII.GetBytes(content + moreContent));
            doc.Internals.AddObject(stream);
            page.Elements["/Contents"] = stream.Reference;
            return page;
        }

        public static Color Photo(int x, int y)
        {
            // The three channels vary differently with x and y and wrap to 0..255, so the image is
            // neither gray nor bitonal.
            return Color.FromArgb((x * 7 + y) % 256, (y * 5) % 256, (x * y) % 256);
        }

        // A PDF of pages that each hold one uncompressed colour image of w x h pixels drawn at dpi.
        public static string PhotoPdf(string path, int pages = 1, int w = 600, int h = 600, int dpi = 300, Action<PdfDocument> more = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (PdfDocument doc = new PdfDocument())
            {
                for (int p = 0; p < pages; p++)
                    Page(doc, w * 72 / dpi, h * 72 / dpi, "", Image(doc, w, h, false, Photo));
                // more can add content to the document before it is saved.
                if (more != null)
                    more(doc);
                doc.Save(path);
            }
            return path;
        }

        public static PdfDocument Open(string path)
        {
            // Import mode is enough for reading page elements in the checks.
            return PdfReader.Open(path, PdfDocumentOpenMode.Import);
        }

        // The image XObjects of a page
        public static PdfDictionary[] Images(PdfPage page)
        {
            // Expects the page to have /Resources with an /XObject dictionary, as pages from Page
            // do, and returns every entry of that dictionary.
            PdfDictionary xobjects = page.Elements.GetDictionary("/Resources").Elements.GetDictionary("/XObject");
            return xobjects.Elements.Keys.Select(k => xobjects.Elements.GetDictionary(k)).ToArray();
        }

        public static string Bitmap(string path, int w, int h, ImageFormat format, Func<int, int, Color> pixel)
        {
            using (Bitmap bmp = new Bitmap(w, h))
            {
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        bmp.SetPixel(x, y, pixel(x, y));
                // The 200 dpi resolution is stored in the file, so a reader sees the bitmap as a
                // 200 dpi image.
                bmp.SetResolution(200, 200);
                bmp.Save(path, format);
            }
            return path;
        }

        // A multi-page TIFF of 8-bit gray, uncompressed pages at 200 dpi (libgdiplus can't write one).
        public static string Tiff(string path, int pages, int w, int h)
        {
            using (BinaryWriter s = new BinaryWriter(File.Create(path)))
            {
                s.Write(0x002A4949); // "II*\0"
                // The first IFD starts right after the 8-byte header.
                s.Write(8);
                for (int p = 0; p < pages; p++)
                {
                    // Each page is an IFD followed by its resolution values and pixels. The 2-byte
                    // entry count, 11 entries of 12 bytes and a 4-byte next-IFD offset make 138
                    // bytes. Two 8-byte rationals follow, so the pixels start at ifd + 138 + 16.
                    long ifd = s.BaseStream.Position, data = ifd + 138 + 16;
                    // Each row holds tag, type and value. The strip offset points at data, and one
                    // strip of h rows holds w * h bytes. The two resolution entries point at the
                    // rationals written after the IFD.
                    int[,] tags = { { 256, 4, w }, { 257, 4, h }, { 258, 3, 8 }, { 259, 3, 1 }, { 262, 3, 1 }, { 273, 4, (int)data },
                        { 277, 3, 1 }, { 278, 4, h }, { 279, 4, w * h }, { 282, 5, (int)ifd + 138 }, { 283, 5, (int)ifd + 146 } };
                    s.Write((short)11);
                    for (int t = 0; t < 11; t++)
                    {
                        s.Write((short)tags[t, 0]);
                        s.Write((short)tags[t, 1]);
                        // Every entry has a count of 1 and a 4-byte value field. In little-endian
                        // order a short value sits in the first two bytes, where a reader looks
                        // for it.
                        s.Write(1);
                        s.Write(tags[t, 2]);
                    }
                    // The next IFD follows this page's pixels, and the last page writes 0 to end
                    // the chain.
                    s.Write(p == pages - 1 ? 0 : (int)data + w * h);
                    // Both resolution rationals are 200/1, written at ifd + 138 and ifd + 146 as
                    // the entries point.
                    s.Write(200); s.Write(1); s.Write(200); s.Write(1);
                    // One byte per pixel, in a repeating 0..250 pattern.
                    for (int i = 0; i < w * h; i++)
                        s.Write((byte)(i % 251));
                }
            }
            return path;
        }

        // The image handles that the imaging stand-in still holds.
        public static int LiveImages()
        {
            // Reads, by reflection, the count of the private static _table of the ImageStore type
            // in the GdPictureImaging assembly.
            return ((System.Collections.ICollection)typeof(GdPicture12.GdPictureImaging).Assembly.GetType("GdPicture12.ImageStore")
                .GetField("_table", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Count;
        }

        public static string[] Items(ListBox list)
        {
            // Returns the item texts as shown, so tests can match on them.
            return list.Items.Cast<object>().Select(o => o.ToString()).ToArray();
        }
    }

    static class Ui
    {
        // Opens the main window as the program does, with no update check (no network in tests) and the nag
        // counter at its start, so that no modal dialog can stop a test.
        public static frmMain Open()
        {
            Configuration.checkForUpdates = false;
            // Every option the tests may toggle is set to a known value here, because
            // Configuration is static and keeps whatever the previous test left.
            Configuration.recompressImages = Configuration.enableColorDetection = Configuration.downscaleImages = true;
            Configuration.enableMRC = Configuration.fastWebView = Configuration.proEval = false;
            Configuration.removeAnnotations = Configuration.removeFormFields = Configuration.removeBookmarks = Configuration.removeEmbeddedFiles = false;
            Configuration.outputFormat = PdfUtilities.PdfVersion.PdfVersionRetainExisting;
            Globals.nagScreenDocRemains = 5;
            frmMain form = new frmMain();
            // Show plus one DoEvents lets the window finish showing before a test sets its
            // controls.
            form.Show();
            Application.DoEvents();
            return form;
        }

        // Clicks Start on a folder (or a file) and pumps the message loop until the batch ends.
        public static void Run(frmMain form, string source, string output, bool folder = true)
        {
            // The source type is chosen before the paths are set.
            if (folder)
                form.rbSourceFolder.Checked = true;
            else
                form.rbSourceFile.Checked = true;
            form.txtSource.Text = source;
            form.txtOutput.Text = output;
            Start(form);
        }

        public static void Start(frmMain form)
        {
            // PerformClick goes through the button's own click handling, as a user's click would.
            form.btnStart.PerformClick();
            Wait(form);
        }

        public static void Wait(frmMain form)
        {
            // Polls until btnStart is enabled again, which marks the batch's end. Meanwhile it
            // pumps messages so the window can process updates from the batch, sleeps 5 ms between
            // rounds, and fails the test after 180 seconds. The do-while always pumps at least
            // once, and if Start left the button enabled the wait returns after that single round.
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Assert.True(watch.Elapsed.TotalSeconds < 180, "the batch did not end");
                Application.DoEvents();
                Thread.Sleep(5);
            } while (!form.btnStart.Enabled);
        }
    }
}
