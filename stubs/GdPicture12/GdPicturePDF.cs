// Stand-in for the GdPicture12 imaging SDK, which can't be had here: PDF documents, pages,
// metadata, annotations, form fields, bookmarks, embedded files and saving, handed on to
// PDFsharp 6.2.4, whose objects are edited directly (no XGraphics). PDFsharp can't linearize:
// "fast web view" runs qpdf --linearize (Debian package qpdf) on the saved file, and without
// qpdf the file is saved unlinearized. PDFsharp puts its own name in /Producer and keeps the
// producer set here after it, as "(Original: ...)".
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace GdPicture12
{
    public partial class GdPicturePDF : IDisposable
    {
        private PdfDocument _doc;
        private int _page;
        private bool _encrypted;
        private GdPictureStatus _stat = GdPictureStatus.OK;

        public GdPictureStatus GetStat()
        {
            return _stat;
        }

        private static PdfItem Deref(PdfItem item)
        {
            item = item is PdfReference ? ((PdfReference)item).Value : item;
            return item is PdfNameObject ? new PdfName(((PdfNameObject)item).Value) : item; // e.g. "10 0 obj /DeviceRGB endobj"
        }

        // The open document (GenericError when none), or the current page (InvalidParameter when none).
        private PdfDocument Doc()
        {
            _stat = _doc == null ? GdPictureStatus.GenericError : GdPictureStatus.OK;
            return _doc;
        }

        private PdfPage Page()
        {
            if (Doc() != null && _page >= 1 && _page <= _doc.PageCount)
                return _doc.Pages[_page - 1];
            if (_doc != null)
                _stat = GdPictureStatus.InvalidParameter;
            return null;
        }

        private PdfDictionary Catalog(string key)
        {
            return Doc() == null ? null : _doc.Internals.Catalog.Elements.GetDictionary(key);
        }

        // A new document starts at PDF 1.4 (PDFsharp would say 1.7), so IncreaseVersion decides.
        public GdPictureStatus NewPDF()
        {
            CloseDocument();
            _doc = new PdfDocument { Version = 14 };
            return _stat;
        }

        // The file is read into memory first, so it isn't locked. A PDF that needs a password (to
        // open, or to modify) loads with OK and reports IsEncrypted; nothing else works on it.
        public GdPictureStatus LoadFromFile(string filePath, bool loadInMemory)
        {
            CloseDocument();
            bool needsPassword = false;
            try
            {
                MemoryStream ms = new MemoryStream(File.ReadAllBytes(filePath));
                _doc = PdfReader.Open(ms, PdfDocumentOpenMode.Modify, args => { needsPassword = true; args.Abort = true; }, null);
                _encrypted = _doc.SecuritySettings.IsEncrypted;
                _page = _doc.PageCount > 0 ? 1 : 0;
                return _stat;
            }
            catch (Exception ex)
            {
                _doc = null;
                _encrypted = needsPassword;
                return _stat = needsPassword ? GdPictureStatus.OK
                    : ex is IOException || ex is UnauthorizedAccessException ? GdPictureStatus.FileNotFound : GdPictureStatus.FileFormatNotSupported;
            }
        }

        public bool IsEncrypted()
        {
            _stat = _doc != null || _encrypted ? GdPictureStatus.OK : GdPictureStatus.GenericError;
            return _encrypted;
        }

        public int GetPageCount()
        {
            return Doc() == null ? 0 : _doc.PageCount;
        }

        public GdPictureStatus SelectPage(int page)
        {
            if (Doc() != null && (page < 1 || page > _doc.PageCount))
                _stat = GdPictureStatus.InvalidParameter;
            if (_stat == GdPictureStatus.OK)
                _page = page;
            return _stat;
        }

        // "1.x" from PDFsharp's version number (10 * major + minor).
        public string GetVersion()
        {
            return Doc() == null ? "" : (_doc.Version / 10) + "." + (_doc.Version % 10);
        }

        // Raises the version to 1.x; never lowers it.
        public GdPictureStatus IncreaseVersion(int minorVersion)
        {
            if (Doc() != null && (minorVersion < 0 || minorVersion > 7))
                _stat = GdPictureStatus.InvalidParameter;
            if (_stat == GdPictureStatus.OK)
                _doc.Version = Math.Max(_doc.Version, 10 + minorVersion);
            return _stat;
        }

        public GdPictureStatus SetTitle(string title)
        {
            return SetInfo("/Title", title);
        }

        public GdPictureStatus SetAuthor(string author)
        {
            return SetInfo("/Author", author);
        }

        public GdPictureStatus SetProducer(string producer)
        {
            return SetInfo("/Producer", producer);
        }

        private GdPictureStatus SetInfo(string key, string value)
        {
            if (Doc() != null)
                _doc.Info.Elements.SetString(key, value);
            return _stat;
        }

        // Points from the lower left corner are the only unit and origin there are, and what
        // AddImageFromGdPictureImage works in: these only check that a document is open.
        public GdPictureStatus SetMeasurementUnit(PdfMeasurementUnit unit)
        {
            Doc();
            return _stat;
        }

        public GdPictureStatus SetOrigin(PdfOrigin origin)
        {
            Doc();
            return _stat;
        }

        // ---- annotations and form fields ----------------------------------------------------

        public int GetAnnotationCount()
        {
            PdfPage page = Page();
            PdfArray annots = page == null ? null : page.Elements.GetArray("/Annots");
            return annots == null ? 0 : annots.Elements.Count;
        }

        public GdPictureStatus RemoveAnnotation(int annotationIdx)
        {
            PdfPage page = Page();
            return page == null ? _stat : RemoveAnnotations(page, (a, i) => i == annotationIdx) ? _stat : _stat = GdPictureStatus.InvalidParameter;
        }

        // Removes the page's annotations that match; true when one was removed.
        private static bool RemoveAnnotations(PdfPage page, Func<PdfDictionary, int, bool> match)
        {
            PdfArray annots = page.Elements.GetArray("/Annots");
            int count = annots == null ? 0 : annots.Elements.Count;
            for (int i = count - 1; i >= 0; i--)
                if (match(Deref(annots.Elements[i]) as PdfDictionary, i))
                    annots.Elements.RemoveAt(i);
            if (count > 0 && annots.Elements.Count == 0)
                page.Elements.Remove("/Annots");
            return annots != null && annots.Elements.Count < count;
        }

        // Every dictionary of the AcroForm field tree: fields and widget kids.
        private List<PdfDictionary> FieldTree()
        {
            List<PdfDictionary> all = new List<PdfDictionary>();
            PdfDictionary form = Catalog("/AcroForm");
            if (form != null)
                AddKids(form.Elements.GetArray("/Fields"), all);
            return all;
        }

        private static void AddKids(PdfArray kids, List<PdfDictionary> all)
        {
            foreach (PdfItem item in kids == null ? new PdfItem[0] : kids.Elements.Items)
            {
                PdfDictionary d = Deref(item) as PdfDictionary;
                if (d != null && !all.Contains(d))
                {
                    all.Add(d);
                    AddKids(d.Elements.GetArray("/Kids"), all);
                }
            }
        }

        // The terminal fields: named ones with no named kids.
        public int GetFormFieldsCount()
        {
            List<PdfDictionary> all = FieldTree();
            return all.FindAll(d => d.Elements["/T"] != null
                && !all.Exists(k => k.Elements["/T"] != null && k.Elements.GetDictionary("/Parent") == d)).Count;
        }

        // Removes the AcroForm and its widget annotations from every page.
        public GdPictureStatus RemoveFormFields()
        {
            List<PdfDictionary> all = FieldTree();
            if (_doc == null)
                return _stat;
            foreach (PdfPage page in _doc.Pages)
                RemoveAnnotations(page, (a, i) => a != null && all.Contains(a));
            _doc.Internals.Catalog.Elements.Remove("/AcroForm");
            return _stat;
        }

        // ---- bookmarks and embedded files ---------------------------------------------------

        // Counts the outline items at every level.
        public int GetBookMarkCount()
        {
            PdfDictionary outlines = Catalog("/Outlines");
            HashSet<PdfDictionary> seen = new HashSet<PdfDictionary>();
            Stack<PdfDictionary> todo = new Stack<PdfDictionary>();
            todo.Push(outlines == null ? null : outlines.Elements.GetDictionary("/First"));
            while (todo.Count > 0)
            {
                PdfDictionary item = todo.Pop();
                if (item != null && seen.Add(item))
                {
                    todo.Push(item.Elements.GetDictionary("/Next"));
                    todo.Push(item.Elements.GetDictionary("/First"));
                }
            }
            return seen.Count;
        }

        public GdPictureStatus RemoveBookMarks()
        {
            if (Doc() == null)
                return _stat;
            PdfDictionary cat = _doc.Internals.Catalog;
            cat.Elements.Remove("/Outlines");
            if (cat.Elements.GetName("/PageMode") == "/UseOutlines")
                cat.Elements.Remove("/PageMode");
            return _stat;
        }

        // The /Names arrays (name, file pairs) of the /Names /EmbeddedFiles name tree, in order.
        private List<PdfArray> EmbeddedFiles()
        {
            List<PdfArray> leaves = new List<PdfArray>();
            PdfDictionary names = Catalog("/Names");
            AddLeaves(names == null ? null : names.Elements.GetDictionary("/EmbeddedFiles"), leaves, 0);
            return leaves;
        }

        private static void AddLeaves(PdfDictionary node, List<PdfArray> leaves, int depth)
        {
            if (node == null || depth > 32)
                return;
            if (node.Elements.GetArray("/Names") != null)
                leaves.Add(node.Elements.GetArray("/Names"));
            PdfArray kids = node.Elements.GetArray("/Kids");
            foreach (PdfItem kid in kids == null ? new PdfItem[0] : kids.Elements.Items)
                AddLeaves(Deref(kid) as PdfDictionary, leaves, depth + 1);
        }

        public int GetEmbeddedFileCount()
        {
            return EmbeddedFiles().Sum(a => a.Elements.Count / 2);
        }

        // Leaves /Limits as they are: still true bounds of the names left.
        public GdPictureStatus DeleteEmbeddedFile(int fileIdx)
        {
            List<PdfArray> leaves = EmbeddedFiles();
            if (_doc != null && (fileIdx < 0 || fileIdx >= leaves.Sum(a => a.Elements.Count / 2)))
                _stat = GdPictureStatus.InvalidParameter;
            foreach (PdfArray arr in _stat == GdPictureStatus.OK ? leaves : new List<PdfArray>())
            {
                if (fileIdx < arr.Elements.Count / 2)
                {
                    arr.Elements.RemoveAt(2 * fileIdx);
                    arr.Elements.RemoveAt(2 * fileIdx);
                    break;
                }
                fileIdx -= arr.Elements.Count / 2;
            }
            if (_stat == GdPictureStatus.OK && leaves.Sum(a => a.Elements.Count) == 0)
                Catalog("/Names").Elements.Remove("/EmbeddedFiles");
            return _stat;
        }

        // ---- pages --------------------------------------------------------------------------

        public int GetPageRotation()
        {
            PdfPage page = Page();
            return page == null ? 0 : ((page.Elements.GetInteger("/Rotate") % 360) + 360) % 360;
        }

        // Turns the current page by a multiple of 90 degrees, clockwise, on top of its rotation.
        public GdPictureStatus RotatePage(int angle)
        {
            PdfPage page = Page();
            if (page != null && angle % 90 != 0)
                _stat = GdPictureStatus.InvalidParameter;
            else if (page != null)
                page.Elements.SetInteger("/Rotate", (((page.Elements.GetInteger("/Rotate") + angle) % 360) + 360) % 360);
            return _stat;
        }

        public GdPictureStatus SwapPages(int page1, int page2)
        {
            int lo = Math.Min(page1, page2), hi = Math.Max(page1, page2);
            if (Doc() != null && (lo < 1 || hi > _doc.PageCount))
                _stat = GdPictureStatus.InvalidParameter;
            if (_stat == GdPictureStatus.OK && lo != hi)
            {
                _doc.Pages.MovePage(hi - 1, lo - 1);
                _doc.Pages.MovePage(lo, hi - 1);
            }
            return _stat;
        }

        public GdPictureStatus DeletePage(int page)
        {
            if (Doc() != null && (page < 1 || page > _doc.PageCount))
                _stat = GdPictureStatus.InvalidParameter;
            if (_stat == GdPictureStatus.OK)
            {
                _doc.Pages.RemoveAt(page - 1);
                _page = Math.Min(_page, _doc.PageCount);
            }
            return _stat;
        }

        // ---- saving -------------------------------------------------------------------------

        // PDFsharp writes only the objects reachable from the trailer. pack: Flate-compress every
        // unfiltered stream (not XMP metadata) and write compactly. linearize: through qpdf.
        public GdPictureStatus SaveToFile(string filePath, bool packDocument, bool linearize)
        {
            if (Doc() == null || _encrypted)
                return _stat = GdPictureStatus.GenericError;
            string tmp = linearize ? Path.GetTempFileName() : null;
            try
            {
                _doc.Options.CompressContentStreams = false; // PDFsharp's zlib streams are unterminated
                if (packDocument)
                {
                    _doc.Options.Layout = PdfWriterLayout.Compact;
                    foreach (PdfObject obj in _doc.Internals.GetAllObjects())
                    {
                        PdfDictionary d = obj as PdfDictionary;
                        if (d != null && d.Stream != null && d.Elements["/Filter"] == null && d.Elements.GetName("/Type") != "/Metadata")
                        {
                            d.Stream.Value = ImageStore.Deflate(d.Stream.Value);
                            d.Elements["/Filter"] = new PdfName("/FlateDecode");
                        }
                    }
                }
                _doc.Save(tmp ?? filePath);
                return _stat = tmp == null || Linearize(tmp, filePath) ? GdPictureStatus.OK : GdPictureStatus.GenericError;
            }
            catch (Exception)
            {
                return _stat = GdPictureStatus.GenericError;
            }
            finally
            {
                if (tmp != null)
                    File.Delete(tmp);
            }
        }

        // qpdf only sees temp paths and .NET copies the result, so the target path is read the
        // way .NET reads it (under Mono too, where MONO_IOMAP may rewrite it).
        private static bool Linearize(string source, string target)
        {
            string linear = source + ".lin";
            ProcessStartInfo psi = new ProcessStartInfo("qpdf", "--linearize \"" + source + "\" \"" + linear + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            try
            {
                using (Process p = Process.Start(psi))
                {
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0 && p.ExitCode != 3) // 3: done, with warnings
                        return false;
                }
                File.Copy(linear, target, true);
            }
            catch (Win32Exception)
            {
                File.Copy(source, target, true); // no qpdf here: the file stays unlinearized
            }
            finally
            {
                File.Delete(linear);
            }
            return true;
        }

        public void CloseDocument()
        {
            if (_doc != null)
                _doc.Dispose();
            _doc = null;
            _page = 0;
            _encrypted = false;
            _stat = GdPictureStatus.OK;
        }

        public void Dispose()
        {
            CloseDocument();
        }
    }
}
