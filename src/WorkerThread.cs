/*
 * Splits a batch of documents across worker threads that shrink PDF files or turn image files into
 * PDFs with GdPicture. CollectFiles fills one static queue under SyncLockObj. Each entry pairs an
 * input path with an output path relative to the destination folder. Each WorkerThread instance
 * then runs ProcessBatch on its own thread, taking entries from the front of the queue until it is
 * empty or CancellationPending is set. For each file, page images may be color-reduced,
 * downscaled, recompressed or rebuilt as mixed-raster pages. The result is saved, or the input is
 * copied when no reduction was achieved, and totals go into the shared static counters under the
 * same lock. Progress, log lines and completion reach the main form through synchronous
 * Control.Invoke calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Drawing.Drawing2D;

using GdPicture12;

namespace pdfReducer
{    
    /// <summary>
    /// Instances carry only a thread id and a destination folder. The queue and all totals are
    /// static, so every instance in the process works on the same batch and must touch that state
    /// under SyncLockObj.
    /// </summary>
    class WorkerThread
    {        
        /// <summary>
        /// Guards m_files and every static counter below. DirSearch takes no lock itself and relies
        /// on CollectFiles holding this one while it runs.
        /// </summary>
        internal static object SyncLockObj = new object();                
        /// <summary>
        /// Pending work. CollectFiles appends and ProcessBatch removes index 0, so files start in
        /// the order they were collected even when several workers share the list.
        /// </summary>
        private static readonly List<FileProc> m_files = new List<FileProc>();                
        /// <summary>
        /// Incremented once per file a worker finishes, whether it failed or not. CollectFiles
        /// resets it to 0 together with the queue.
        /// </summary>
        internal static int ProcessedCount = 0;
        /// <summary>
        /// FilePageProc, FilesProc, InfileSize and OutfileSize are added to only for files that end
        /// without hasError. CollectFiles does not clear them, so they keep growing across calls to
        /// CollectFiles.
        /// </summary>
        internal static int FilePageProc = 0;
        internal static int FilesProc = 0;
        internal static long InfileSize = 0;
        internal static long OutfileSize = 0;
        /// <summary>
        /// Read under the lock only before a worker takes its next file. A file already being
        /// processed still runs to completion after this is set.
        /// </summary>
        internal static bool CancellationPending = false;

        /// <summary>
        /// One queue entry: an input path and the output path relative to the worker's destination
        /// folder.
        /// </summary>
        internal struct FileProc
        {
            public string InputPath;
            /// <summary>
            /// Relative path such as "a.pdf" or "sub\a.pdf", appended to _DstFolder in
            /// ProcessBatch. For non-PDF inputs its extension is later changed to pdf.
            /// </summary>
            public string DestinationPath;

            public FileProc(string inputPath, string destinationPath)
            {
                this.InputPath = inputPath;
                this.DestinationPath = destinationPath;
            }
        }
        
        // ------------------------------------------------------------------------------------        
        internal delegate void ShowDemoNagHandler();
        /// <summary>
        /// Signature shared by the progress, status, warning, error and cleanup calls on the form.
        /// NotifyFinish passes null as the text.
        /// </summary>
        internal delegate void UpdateUIHandler(int ThreadID, string strText);
        private readonly int _ThreadId;        
        /// <summary>
        /// Set by StartProcessBatch before the thread starts and always ends with a backslash, so
        /// plain concatenation with DestinationPath forms a full path.
        /// </summary>
        private string _DstFolder;
        
        /// <summary>
        /// Counts files not yet taken by any worker. A file that is being processed is counted
        /// neither here nor in ProcessedCount until it finishes.
        /// </summary>
        internal static int FileCount
        {
            get { return m_files.Count; }
        }


        // ------------------------------------------------------------------------------------
        public static void CollectFiles(string[] data, string outpath, bool processSubFolders, bool singlePath, DocumentFormat[] supportedFormats)
        {
            // Rebuilds the queue from the user's selection. When singlePath is false, each entry
            // of data is either a file or, if processSubFolders is set, a folder to search. When
            // singlePath is true, only data[0] is searched, as a root folder whose relative layout
            // is kept under the destination.
            lock (SyncLockObj)
            {
                // Clears any entries left from a previous batch and restarts the processed count.
                // This runs inside the lock so workers never see a half-built queue.
                m_files.Clear();
                ProcessedCount = 0;

                // Multi-path mode. Entries that are neither existing files nor, with
                // processSubFolders set, folders are skipped silently.
                if (!singlePath)
                {
                    foreach (string path in data)
                    {
                        // A direct file goes straight into the destination root under its own
                        // name, for example "C:\in\x.pdf" becomes "x.pdf". A folder keeps its own
                        // name as the first level, for example "C:\docs\scans" becomes
                        // "scans\...".
                        if (File.Exists(path))
                        {
                            DocumentFormat format = GdPictureDocumentUtilities.GetDocumentFormatFromFileName(path);

                            // Filters by the format implied by the file name. The actual content
                            // is checked again with GetDocumentFormat when the file is processed.
                            if (PdfReducerUtils.isOneOf(supportedFormats, format))
                                m_files.Add(new FileProc(path, Path.GetFileName(path)));
                        }
                        else if (processSubFolders)
                            DirSearch(path, Path.GetFileName(path), true, supportedFormats);
                    }
                }
                else
                    DirSearch(data[0], "", processSubFolders, supportedFormats);
            }
        }


        // ------------------------------------------------------------------------------------
        private static void DirSearch(string dir, string destDir, Boolean processSubFolders, DocumentFormat[] supportedFormats)
        {
            // Recursive search that appends each supported file with destDir plus its name. For
            // example, with data[0] = "C:\in", the file "C:\in\a\b.pdf" is stored with destination
            // "\a\b.pdf".
            try
            {
                if (processSubFolders)
                {
                    // Subfolders are searched before the files of the current folder, so deeper
                    // files end up earlier in the queue.
                    foreach (string d in Directory.GetDirectories(dir))
                        DirSearch(d, destDir + "\\" + Path.GetFileName(d), true, supportedFormats);
                }
                // Files in this folder are added only after all of its subfolders have been
                // searched. Each file is matched by the format implied by its file name.
                foreach (string f in Directory.GetFiles(dir))
                {
                    DocumentFormat format = GdPictureDocumentUtilities.GetDocumentFormatFromFileName(f);

                    if (PdfReducerUtils.isOneOf(supportedFormats, format))
                        m_files.Add(new FileProc(f, destDir + "\\" + Path.GetFileName(f)));
                }
            }
            catch (System.Exception e)
            {                
                // Any I/O error, such as a folder that can't be read, ends the search of this
                // folder and is only written to the console. Entries already added stay in the
                // queue, and sibling folders searched by the caller continue.
                Console.WriteLine(e.Message);                
            }
        }


        // ------------------------------------------------------------------------------------
        public WorkerThread(int ThreadId)
        {
            // The id is passed back with every UI call so the form can tell which worker a message
            // comes from.
            _ThreadId = ThreadId;
        }


        // ------------------------------------------------------------------------------------
        public object ThreadId { get { return _ThreadId; } }


        // ------------------------------------------------------------------------------------
        private void NotifyProgress(string text)
        {
            // Looks up the open form by name. If no form named "frmMain" is open, the message is
            // dropped. Invoke runs UiUpdateThreads on the UI thread and blocks this worker until
            // it returns.
            frmMain mainForm = (frmMain)Application.OpenForms["frmMain"];
            if (mainForm != null)
                mainForm.Invoke(new UpdateUIHandler(mainForm.UiUpdateThreads), new object[] { _ThreadId, text });
        }
        
        
        // ------------------------------------------------------------------------------------
        private void NotifyStatus(string text)
        {
            // Same lookup and blocking Invoke as NotifyProgress, but routes the text to the form's
            // process log. It is used for the per-file "Done" line.
            frmMain mainForm = (frmMain)Application.OpenForms["frmMain"];
            if(mainForm != null)
                mainForm.Invoke(new UpdateUIHandler(mainForm.UiUpdateProcessLog), new object[] { _ThreadId, text });
        }


        // ------------------------------------------------------------------------------------
        private void NotifyWarning(string text)
        {
            // Routes non-fatal messages to the warning log. Callers use it for image-level
            // failures that skip an image but still let the file be saved.
            frmMain mainForm = (frmMain)Application.OpenForms["frmMain"];
            if (mainForm != null)
                mainForm.Invoke(new UpdateUIHandler(mainForm.UiUpdateWarningLog), new object[] { _ThreadId, text });
        }


        // ------------------------------------------------------------------------------------
        private void NotifyError(string text)
        {
            // Routes to the error log. Callers pair it with hasError = true, so the file is left
            // out of the success totals.
            frmMain mainForm = (frmMain)Application.OpenForms["frmMain"];
            if (mainForm != null)
                mainForm.Invoke(new UpdateUIHandler(mainForm.UiUpdateErrorLog), new object[] { _ThreadId, text });
        }

        
        // ------------------------------------------------------------------------------------
        private void UpdateRatio()        
        {
            // Asks the form to refresh its ratio display, which runs synchronously on the UI
            // thread after the shared totals have been updated.
            frmMain mainForm = (frmMain)Application.OpenForms["frmMain"];
            if (mainForm != null)
            {
                frmMain.UpdateRatioDelegate del = new frmMain.UpdateRatioDelegate(mainForm.UpdateRatio);
                mainForm.Invoke(del);
            }
        }
        

        // ------------------------------------------------------------------------------------
        private void NotifyFinish()
        {
            // Calls the form's CleanUpThreads with this worker's id and a null text, as the last
            // UI call a worker makes.
            frmMain mainForm = (frmMain)Application.OpenForms["frmMain"];
            if(mainForm != null)
                mainForm.Invoke(new UpdateUIHandler(mainForm.CleanUpThreads), new object[] { _ThreadId, null });
        }
        
        
        // ------------------------------------------------------------------------------------
        public void StartProcessBatch(string dstFolder)
        {
            // Appends a trailing backslash if missing. For example, "C:\out" plus "a.pdf" becomes
            // "C:\out\a.pdf" rather than "C:\outa.pdf".
            _DstFolder = dstFolder;
            if(!_DstFolder.EndsWith("\\"))
                _DstFolder += "\\";
            
            // A thread created this way is a foreground thread by default, so it keeps the process
            // alive until ProcessBatch returns. Each call starts one more worker on the shared
            // queue.
            Thread thread = new Thread(new ThreadStart(ProcessBatch));
            thread.Start();
        }


        // ------------------------------------------------------------------------------------
        public void ProcessBatch()
        {                       
            // Worker main loop. It takes one file at a time from the shared queue, processes it,
            // adds the totals under the lock, and exits when the queue is empty or cancellation is
            // set.
            NotifyProgress("Starting...");
            Thread.Sleep(200);

            // Runs until the check below breaks out. That check is made under the lock so two
            // workers can't take the same entry.
            while (true)
            {
                FileProc fileProc;
                lock (SyncLockObj)
                {
                    // Cancellation is honoured here only, so a file already being processed is
                    // never cut short.
                    if (m_files.Count == 0 || CancellationPending)
                        break;

                    // Copies the struct out before removing it; both steps stay inside the same
                    // lock so no other worker can take this entry.
                    fileProc = m_files[0];
                    m_files.RemoveAt(0);
                }

                string path = fileProc.InputPath;                
                // Full output path. It may be changed later to a .pdf extension or, when input and
                // output are the same file, to a temporary file.
                string destPath = _DstFolder + fileProc.DestinationPath;

                NotifyProgress("Processing " + path);

                // annotationsRemoved is set whenever anything is stripped from the document
                // (annotations, form fields, bookmarks or embedded files). That later forces the
                // output to be kept even if it is not smaller.
                Boolean annotationsRemoved = false;
                int processedPageCount = 0;
                long inSize = 0;
                long outSize = 0;
                Boolean hasError = false;
                
                // The outer try catches any exception from the file and logs it, so one bad file
                // never ends the worker loop.
                try
                {
                  // Runs exactly once. Each "break" that reaches this level jumps past the "Done"
                  // status line, while the totals under the lock are still updated afterwards.
                  do
                  {
                    // A fresh imaging object and PDF object for each file; both are disposed when
                    // the block ends, including on break or exception.
                    using (GdPictureImaging gdp = new GdPictureImaging())
                        using (GdPicturePDF gdpdf = new GdPicturePDF())
                        {
                            // Handle of the loaded image for non-PDF inputs. Zero means nothing
                            // was loaded, and the finally block releases it only when it is
                            // non-zero.
                            int image = 0;
                            bool isPDF = false;
                            try
                            {
                                GdPictureStatus status;
                                int pages = 0;

                                // The format is determined again here from the path. A
                                // supported-looking name with unknown content ends in "Can not
                                // open file".
                                DocumentFormat format = GdPictureDocumentUtilities.GetDocumentFormat(path);

                                if (format == DocumentFormat.DocumentFormatPDF)
                                {
                                    // On a failed load, isPDF stays false and status is not OK, so
                                    // the file ends in the "Can not open file" branch.
                                    status = gdpdf.LoadFromFile(path, false);

                                    if (status == GdPictureStatus.OK)
                                    {
                                        isPDF = true;
                                        pages = gdpdf.GetPageCount();                                        
                                    }
                                }
                                else if (format != DocumentFormat.DocumentFormatUnknown)
                                {
                                    // These two calls set the imaging object's multi-page TIFF and
                                    // multi-frame GIF write modes to false before the input image
                                    // is loaded.
                                    gdp.TiffOpenMultiPageForWrite(false);
                                    gdp.GifOpenMultiFrameForWrite(false);

                                    // Image inputs are read into one GdPicture image whose pages
                                    // are walked with SelectPage. An empty new PDF receives one
                                    // page per image page.
                                    image = gdp.CreateGdPictureImageFromFile(path);
                                    status = gdp.GetStat();
                                    if (status == GdPictureStatus.OK)
                                    {
                                        pages = gdp.GetPageCount(image);
                                        status = gdpdf.NewPDF();
                                    }
                                }
                                else
                                    status = GdPictureStatus.FileFormatNotSupported;

                                // Any output that is not a loaded PDF is written as a PDF. This
                                // includes failed loads, which then stop at the status check
                                // below.
                                if (!isPDF)
                                    destPath = Path.ChangeExtension(destPath, "pdf");
                                
                                if (status == GdPictureStatus.OK)
                                {
                                    // Encrypted PDFs are rejected outright with an error. The PDF
                                    // created for image inputs is a new, empty document.
                                    if (!gdpdf.IsEncrypted())
                                    {
                                        // Points and a lower-left origin are set on the document
                                        // before any page is edited or added.
                                        gdpdf.SetMeasurementUnit(PdfMeasurementUnit.PdfMeasurementUnitPoint);
                                        gdpdf.SetOrigin(PdfOrigin.PdfOriginLowerLeft);

                                        // Configuration.proEval selects fixed title, producer and
                                        // author strings. Otherwise only the producer is set,
                                        // built from the legal product name.
                                        if (Configuration.proEval)
                                        {
                                            gdpdf.SetTitle("PDF Reducer Demo version");
                                            gdpdf.SetProducer("PDF Reducer Demo version");
                                            gdpdf.SetAuthor("PDF Reducer Demo version");
                                        }
                                        else
                                            gdpdf.SetProducer(Globals.getLegalProductName(true) + " - http://www.docshrink.example");

                                        // Raises the document to the configured output version by
                                        // minor number, for example PdfVersion16 calls
                                        // IncreaseVersion(6). Other values leave the version as
                                        // loaded.
                                        switch (Configuration.outputFormat)
                                        {
                                            case (PdfUtilities.PdfVersion.PdfVersion14):
                                                gdpdf.IncreaseVersion(4);
                                                break;
                                            case (PdfUtilities.PdfVersion.PdfVersion15):
                                                gdpdf.IncreaseVersion(5);
                                                break;
                                                case (PdfUtilities.PdfVersion.PdfVersion16):
                                                gdpdf.IncreaseVersion(6);
                                                break;
                                         case (PdfUtilities.PdfVersion.PdfVersion17):
                                                gdpdf.IncreaseVersion(7);
                                                break;
                                        }

                                        int pdfVersion;
                                        // Expects a string such as "1.5": three characters with a
                                        // dot. The character after "1." is parsed, giving 5. Any
                                        // other form falls back to 5 and raises the document to
                                        // that version, so pdfVersion always has a value for the
                                        // compression setup.
                                        string pdfVersionStr = gdpdf.GetVersion();
                                        if (pdfVersionStr.Length == 3 && pdfVersionStr.IndexOf('.') != -1)
                                            pdfVersion = Int32.Parse(gdpdf.GetVersion().Trim().Substring(2));
                                        else
                                        {
                                            pdfVersion = 5;
                                            gdpdf.IncreaseVersion(5);
                                        }

                                        // Resource names of images already handled in this
                                        // document. A shared image that appears on several pages
                                        // is processed only once.
                                        List<string> imgResNames = new List<string>();

                                        // Step for page progress messages, one per 1% of pages.
                                        // For example, 250 pages gives 2 and 60 pages gives 0.
                                        int progress = pages / 100;

                                        // Pages are walked only when some per-page work is
                                        // configured or the input is an image. Otherwise a PDF
                                        // keeps its pages untouched and its whole page count is
                                        // added at once.
                                        if (!isPDF || Configuration.enableMRC || Configuration.enableColorDetection || Configuration.recompressImages || 
                                            Configuration.downscaleImages || Configuration.removeAnnotations)
                                        {
                                            for (int p = 1; p <= pages; ++p)
                                            {
                                                // Per-file count, so for page p it equals p. It is
                                                // counted even when selecting the page fails below.
                                                processedPageCount++;

                                                if (Configuration.pageProgression)
                                                {
                                                    // A step of 0 (fewer than 100 pages) reports every
                                                    // page. Otherwise only pages that are multiples of
                                                    // the step are reported. For example, with 250 pages
                                                    // the step is 2, so pages 2, 4, 6 and so on are
                                                    // reported.
                                                    if (!(progress > 0) || (processedPageCount % progress == 0))
                                                        NotifyProgress(path + " page: " + p.ToString().Trim() + "/" + pages.ToString().Trim());
                                                }
                                                
                                                // For PDFs the page is selected in the document. For
                                                // image inputs the frame or page is selected inside
                                                // the loaded image, and a failure on either path is
                                                // logged as a warning.
                                                if (isPDF)
                                                    status = gdpdf.SelectPage(p);
                                                else
                                                    status = gdp.SelectPage(image, p);

                                                // A page that can't be selected only gets a warning
                                                // and processing moves to the next page. Its status
                                                // text is read from the PDF object even for image
                                                // inputs.
                                                if (status == GdPictureStatus.OK)
                                                {
                                                    // Annotations are removed before images are
                                                    // examined, so image handling sees the page without
                                                    // them.
                                                    if (isPDF && Configuration.removeAnnotations)
                                                    {
                                                        int annotationCount = gdpdf.GetAnnotationCount();
                                                        if (annotationCount > 0)
                                                        {
                                                            annotationsRemoved = true;
                                                            // Index 0 is removed annotationCount times because
                                                            // each removal shifts the remaining annotations down
                                                            // one place. A count of 3 removes indexes 0, 0, 0.
                                                            for (int i = 0; i < annotationCount; i++)
                                                            {
                                                                // Remove always the first annotation
                                                                gdpdf.RemoveAnnotation(0);
                                                            }
                                                        }
                                                    }

                                                    // Repeats the outer condition minus
                                                    // removeAnnotations. A PDF walked only to strip
                                                    // annotations skips image handling.
                                                    if (!isPDF || Configuration.enableMRC || Configuration.enableColorDetection || Configuration.recompressImages || 
                                                        Configuration.downscaleImages)
                                                    {
                                                        int imageCount;
                                                        if (isPDF)
                                                        {
                                                            // On a failed count, an error is logged and hasError
                                                            // is set, but the loop still continues with whatever
                                                            // count was returned.
                                                            imageCount = gdpdf.GetPageImageCount();
                                                            if (gdpdf.GetStat() != GdPictureStatus.OK)
                                                            {
                                                                hasError = true;
                                                                NotifyError("Unable to compute the number of images of the page " + p + " of document: " + path + ". Status: " + gdpdf.GetStat());
                                                            }
                                                        }
                                                        else
                                                            imageCount = 1;

                                                        // True for every image input. For a PDF it is true
                                                        // when the page holds exactly one image and the page
                                                        // is judged an image page. Both mixed raster and the
                                                        // "unknown" scanner source depend on it.
                                                        bool onlyOneImageInPage = !isPDF || (isPDF && imageCount == 1 && gdpdf.IsPageImage());

                                                        // Pages with more than 500 images get no image
                                                        // processing, while the page itself is still counted
                                                        // and kept.
                                                        if (imageCount <= 500)
                                                        {
                                                            for (int m = 0; m < imageCount; m++)
                                                            {
                                                                string imgResName;
                                                                if (isPDF)
                                                                    imgResName = gdpdf.GetPageImageResName(m);
                                                                else
                                                                    imgResName = "";
                                                                
                                                                // Image inputs have no resource names, so the empty
                                                                // name is accepted for them. For PDFs, an empty name
                                                                // ends the scan of this page.
                                                                if (!isPDF || imgResName != "")
                                                                {
                                                                    Boolean skipImage = false;
                                                                    if (isPDF)
                                                                    {
                                                                        // Linear search of the names handled so far in this
                                                                        // document, so a shared image is converted once even
                                                                        // if it appears on many pages.
                                                                        foreach (string alreadyIncludedRes in imgResNames)
                                                                        {
                                                                            if (alreadyIncludedRes == imgResName)
                                                                            {
                                                                                skipImage = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                    }

                                                                    if (skipImage)
                                                                        continue;

                                                                    // Holds an extracted bitmap for PDFs, or the loaded
                                                                    // image for image inputs. Zero means nothing has
                                                                    // been extracted yet, and later steps extract on
                                                                    // demand.
                                                                    int image2 = 0;

                                                                    int imageBitDepth;
                                                                    PdfImageMaskType imageMask;
                                                                    if (isPDF)
                                                                    {
                                                                        // The name is recorded before any processing, so an
                                                                        // image that fails later is not retried on another
                                                                        // page.
                                                                        imgResNames.Add(imgResName);

                                                                        imageBitDepth = gdpdf.GetPageImageBitDepth(m);
                                                                        imageMask = gdpdf.GetPageImageMaskMode(m);
                                                                    }
                                                                    else
                                                                    {
                                                                        image2 = image;
                                                                        imageBitDepth = gdp.GetBitDepth(image);
                                                                        imageMask = PdfImageMaskType.PdfImageMaskNone;
                                                                    }

                                                                    Boolean hasTransparency;
                                                                    // No mask means opaque. A color-key mask is checked
                                                                    // on the extracted pixels. Any other mask type, such
                                                                    // as a soft mask, is treated as transparent, and the
                                                                    // image is then left untouched.
                                                                    if (imageMask == PdfImageMaskType.PdfImageMaskNone)
                                                                        hasTransparency = false;
                                                                    else if (imageMask == PdfImageMaskType.PdfImageMaskColorKey)
                                                                    {
                                                                        // The extracted bitmap stays in image2, so later
                                                                        // steps reuse it instead of extracting again.
                                                                        // Extraction uses a 1-based index while the other
                                                                        // per-image calls use m.
                                                                        image2 = gdpdf.ExtractPageImage(m + 1);
                                                                        if (gdpdf.GetStat() != GdPictureStatus.OK)
                                                                        {
                                                                            NotifyWarning("Can not extract image " + (m + 1).ToString().Trim() + "  on page " +
                                                                                          p.ToString().Trim() + " of document: " + path + ". Status: " + gdpdf.GetStat());
                                                                            // Ends the image loop for this page only; remaining
                                                                            // images on this page are skipped and the next page
                                                                            // is processed.
                                                                            break;
                                                                        }
                                                                        hasTransparency = gdp.HasTransparency(image2);
                                                                    }
                                                                    else
                                                                        hasTransparency = true; // Soft Mask

                                                                    // Only opaque images reach color reduction,
                                                                    // downscaling, recompression or conversion to a PDF
                                                                    // page.
                                                                    if (!hasTransparency)
                                                                    {                                                    
                                                                        Boolean recompressed = false;
                                                                        Boolean resized = false;                                                

                                                                        Boolean resizedOrRecompress = false;
                                                                        // Mixed raster needs the option enabled, a page that
                                                                        // is a single image, and at least 24-bit color. A
                                                                        // 24-bit full-page scan qualifies, while an 8-bit
                                                                        // one does not.
                                                                        Boolean mrc = Configuration.enableMRC && onlyOneImageInPage && imageBitDepth >= 24;

                                                                        // Color detection                                                
                                                                        if (isPDF && Configuration.enableColorDetection && imageBitDepth > 1)
                                                                        {
                                                                            // Reuses a bitmap already extracted for the
                                                                            // color-key check instead of extracting it again.
                                                                            if (isPDF && image2 == 0)
                                                                            {
                                                                                image2 = gdpdf.ExtractPageImage(m + 1);
                                                                                if (gdpdf.GetStat() != GdPictureStatus.OK)
                                                                                {
                                                                                    NotifyWarning("Can not extract image " + (m + 1).ToString().Trim() + "  on page " +
                                                                                                  p.ToString().Trim() + " of document: " + path + ". Status: " + gdpdf.GetStat());
                                                                                    break;
                                                                                }
                                                                            }

                                                                            Boolean isScan = false;
                                                                            // The scanner setting decides whether ColorReduction
                                                                            // treats the image as a scan. "Unknown" uses whether
                                                                            // the page is a single image as the guess.
                                                                            switch(Configuration.scannerSource)
                                                                            {
                                                                                case (PDFScannerSource.PDFScannerSourceYes):
                                                                                    isScan = true;
                                                                                    break;
                                                                                case (PDFScannerSource.PDFScannerSourceNo):
                                                                                    isScan = false;
                                                                                    break;
                                                                                case (PDFScannerSource.PDFScannerSourceUnknown):
                                                                                    isScan = onlyOneImageInPage;
                                                                                    break;
                                                                            }

                                                                            // ColorReduction works on image2 in place and
                                                                            // reports through recompressed whether it changed
                                                                            // the image. It also receives the file name and
                                                                            // resource name.
                                                                            GdPictureStatus status2 = ColorDetection.ColorReduction(image2, out recompressed, 
                                                                                                                Path.GetFileName(path), imgResName, isScan );
                                                                            // A color-reduced image must be written back, so the
                                                                            // recompression filter check below is skipped. Mixed
                                                                            // raster is also suppressed later because it
                                                                            // requires !recompressed.
                                                                            resizedOrRecompress |= recompressed;

                                                                            if (status2 != GdPictureStatus.OK)
                                                                            {
                                                                                NotifyWarning("Can not detect color of image " + (m + 1).ToString().Trim() + "  on page " +
                                                                                              p.ToString().Trim() + " of document: " + path + ". Status: " + status2);
                                                                                gdp.ReleaseGdPictureImage(image2);
                                                                                break;
                                                                            }
                                                                        }

                                                                        // Downscale
                                                                        if (Configuration.downscaleImages)
                                                                        {
                                                                            float horzRes, vertRes;
                                                                            // For PDFs the resolution comes from the page
                                                                            // placement of image m without extracting. For image
                                                                            // inputs it is read from the loaded bitmap.
                                                                            if (isPDF)
                                                                            {
                                                                                horzRes = vertRes = 0;
                                                                                // Any failure here releases an extracted bitmap and
                                                                                // skips the page's remaining images.
                                                                                GdPictureStatus status2 = gdpdf.GetPageImageResolution(m, ref vertRes, ref horzRes);

                                                                                if (status2 != GdPictureStatus.OK)
                                                                                {
                                                                                    NotifyWarning("Can not obtain resolution of image " + (m + 1).ToString().Trim() + "  on page " +
                                                                                                  p.ToString().Trim() + " of document: " + path + ". Status: " + status2);
                                                                                    if (image2 != 0)
                                                                                        gdp.ReleaseGdPictureImage(image2);
                                                                                    break;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                vertRes = gdp.GetHorizontalResolution(image2);
                                                                                horzRes = gdp.GetVerticalResolution(image2);
                                                                            }

                                                                            // Downscales only when both rounded resolutions
                                                                            // exceed the target. With a target of 150, a 300×300
                                                                            // dpi image is scaled, while a 150.4 dpi image
                                                                            // rounds to 150 and is left alone.
                                                                            if (Math.Round(vertRes) > Configuration.downscaleResolution && Math.Round(horzRes) > Configuration.downscaleResolution)
                                                                            {
                                                                                if (isPDF && image2 == 0)
                                                                                    image2 = gdpdf.ExtractPageImage(m + 1);

                                                                                if (image2 != 0)
                                                                                {
                                                                                    // Scale factor as a percentage from the horizontal
                                                                                    // value. A target of 150 with 300 dpi gives 50%. For
                                                                                    // image inputs this scales the loaded image itself.
                                                                                    GdPictureStatus status2 = gdp.Scale(image2, ((Configuration.downscaleResolution / horzRes) * 100F), InterpolationMode.HighQualityBicubic);

                                                                                    if (status2 == GdPictureStatus.OK)
                                                                                    {
                                                                                        // resized also disables the later recrop, because
                                                                                        // the scaled bitmap's size is meant to differ from
                                                                                        // the original placement size.
                                                                                        resized = resizedOrRecompress = true;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        NotifyWarning("Can not resize image " + (m + 1).ToString().Trim() + "  on page " +
                                                                                                      p.ToString().Trim() + " of document: " + path + ". Status: " + gdp.GetStat());
                                                                                        // Only PDF bitmaps are released here. For image
                                                                                        // inputs image2 is the loaded image, which the
                                                                                        // finally block releases.
                                                                                        if (isPDF)
                                                                                            gdp.ReleaseGdPictureImage(image2);
                                                                                        break;
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    NotifyWarning("Can not extract image " + (m + 1).ToString().Trim() + "  on page " +
                                                                                                  p.ToString().Trim() + " of document: " + path + ". Status: " + gdpdf.GetStat());
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }

                                                                        // Image re-compression                                                
                                                                        if (isPDF && Configuration.recompressImages && !resizedOrRecompress)
                                                                        {
                                                                            // Decides from the image's filter chain whether
                                                                            // recompression is worth trying. It runs only for
                                                                            // PDFs when nothing above has already changed the
                                                                            // image.
                                                                            string[] filters = gdpdf.GetPageImageFilters(m);

                                                                            // When the chain contains a filter that
                                                                            // PdfUtilities.hasNonCompFilter flags, the image is
                                                                            // always re-encoded.
                                                                            if (PdfUtilities.hasNonCompFilter(filters))
                                                                                resizedOrRecompress = true;
                                                                            else
                                                                            {
                                                                                // Bilevel images are re-encoded unless their last
                                                                                // filter is JBIG2Decode; an image with no filters at
                                                                                // all is also re-encoded.
                                                                                if (imageBitDepth == 1)
                                                                                    resizedOrRecompress = filters == null || (filters != null && filters[filters.Length - 1] != "JBIG2Decode");
                                                                                else if (imageBitDepth > 1 && imageBitDepth < 8)
                                                                                    resizedOrRecompress = filters != null && filters[filters.Length - 1] != "FlateDecode" && filters[filters.Length - 1] != "LZWDecode" || filters == null;
                                                                                else if (imageBitDepth == 32 || imageBitDepth == 24 || imageBitDepth == 8)
                                                                                {
                                                                                    // Bit depths of 8, 24 and 32 are re-encoded unless
                                                                                    // the last filter is JPXDecode or DCTDecode, or when
                                                                                    // there are no filters. Other depths, such as 16,
                                                                                    // are left as they are.
                                                                                    resizedOrRecompress = filters != null && filters[filters.Length - 1] != "JPXDecode" && filters[filters.Length - 1] != "DCTDecode" || filters == null;

                                                                                    // Reached only with a non-null chain ending in
                                                                                    // JPXDecode or DCTDecode. When that is the only
                                                                                    // filter, the image is still sent for re-encoding.
                                                                                    if (!resizedOrRecompress && filters.Length == 1)
                                                                                        resizedOrRecompress = true; // Raw pixels: Let the API find the best compression (or not).
                                                                                }
                                                                            }
                                                                        }

                                                                        // Both write paths below need a bitmap, so one is
                                                                        // extracted now if no earlier step produced it.
                                                                        if (isPDF && (resizedOrRecompress || mrc))
                                                                        {
                                                                            if (image2 == 0)
                                                                                image2 = gdpdf.ExtractPageImage(m + 1); // Extract image

                                                                            if (image2 != 0)
                                                                            {
                                                                                // Recropping (if size != then we extrated the raw images and they need recropping
                                                                                if (!resized)
                                                                                {
                                                                                    // When the image was not scaled, the extracted
                                                                                    // bitmap is compared with the image size reported by
                                                                                    // the page. A mismatch is cropped from the top-left
                                                                                    // corner to that size.
                                                                                    int width = 0, height = 0;
                                                                                    gdpdf.GetPageImageSize(m, ref width, ref height);

                                                                                    if (width != gdp.GetWidth(image2) || height != gdp.GetHeight(image2))
                                                                                    {
                                                                                        if (gdp.Crop(image2, 0, 0, width, height) != GdPictureStatus.OK)
                                                                                        {
                                                                                            NotifyWarning("Can not crop image " + (m + 1).ToString().Trim() + "  on page " +
                                                                                                          p.ToString().Trim() + " of document: " + path + ". Status: " + gdpdf.GetStat());
                                                                                            gdp.ReleaseGdPictureImage(image2);
                                                                                            break;
                                                                                        }
                                                                                    }
                                                                                }

                                                                                // Find best compression scheme
                                                                                PdfUtilities.setupCompressionSchemes(gdpdf, gdp, pdfVersion, image2);

                                                                                // Before this, PdfUtilities.setupCompressionSchemes
                                                                                // configures the document for image2 and pdfVersion,
                                                                                // and both write paths rely on that setup. Mixed
                                                                                // raster rebuilds the whole page and runs only when
                                                                                // color reduction did not already change the image;
                                                                                // otherwise the image is replaced in place.
                                                                                if (mrc && !recompressed)
                                                                                {
                                                                                    // Add background image, then replace foreground (publisher can do the MRC).
                                                                                    int rot = gdpdf.GetPageRotation();

                                                                                    // Adds image2 as a mixed-raster page, which the code
                                                                                    // then treats as page pages + 1. The original
                                                                                    // rotation, read just before, is applied to it.
                                                                                    GdPictureStatus status2 = gdpdf.AddImageFromGdPictureImage(image2, PdfAdvancedImageCompression.PdfAdvancedImageCompressionMixedRaster);
                                                                                    if (status2 == GdPictureStatus.OK)
                                                                                    {
                                                                                        if (rot != 0)
                                                                                            gdpdf.RotatePage(rot);

                                                                                        // Puts the new page at position p and deletes the
                                                                                        // old one, now at the end. With 10 pages and p = 3,
                                                                                        // page 11 moves to 3, the original page 3 is
                                                                                        // deleted, and the count returns to 10, keeping the
                                                                                        // loop bound valid.
                                                                                        status2 = gdpdf.SwapPages(p, (pages + 1));
                                                                                        if (status2 == GdPictureStatus.OK)
                                                                                            status2 = gdpdf.DeletePage(pages + 1);

                                                                                        if (status2 == GdPictureStatus.OK)
                                                                                        {
                                                                                            gdp.ReleaseGdPictureImage(image2);
                                                                                            // The page holds only this one image, so continuing
                                                                                            // the image loop ends work on this page.
                                                                                            continue;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            hasError = true;
                                                                                            NotifyError("(MRC) Post operations failed on page " +  p.ToString().Trim() + " of document: " + path + ". Status:" + status2);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                        NotifyWarning("(MRC) Can not replace image " + (m+1).ToString().Trim() + "  on page " +
                                                                                                      p.ToString().Trim() + " of document: " + path + ". Status:" + status2);
                                                                                        
                                                                                    // On a failed add or a failed swap and delete, the
                                                                                    // bitmap is released and the page's image loop ends.
                                                                                    // Only the swap and delete failure marks the file as
                                                                                    // errored.
                                                                                    gdp.ReleaseGdPictureImage(image2);
                                                                                    break;
                                                                                }
                                                                                else if (isPDF)
                                                                                {
                                                                                    // The stencil flag follows the mask type. On OK the
                                                                                    // code continues without releasing image2 here, and
                                                                                    // an Aborted result counts as success.
                                                                                    GdPictureStatus status2 = gdpdf.ReplaceImage(imgResName, image2, (imageMask == PdfImageMaskType.PdfImageMaskStencil), true);
                                                                                    if (status2 == GdPictureStatus.Aborted)
                                                                                        status2 = GdPictureStatus.OK;     // Image doesn't exist anymore (very likely this image was part of a shared object like a form),
                                                                                    // we will process it again if it is accessible from another xobject in the
                                                                                    // (extended) scope as we need to keep track of its associated resource name.

                                                                                    if (status2 == GdPictureStatus.OK)   // Replace image. image2 will be released automatically
                                                                                        continue;
                                                                                    else
                                                                                    {
                                                                                        NotifyWarning("Can not replace image " + (m + 1).ToString().Trim() + "  on page " +
                                                                                                      p.ToString().Trim() + " of document: " + path + ". Status:" + status2);
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                NotifyWarning("Can not extract image " + (m + 1).ToString().Trim() + "  on page " +
                                                                                              p.ToString().Trim() + " of document: " + path + ". Status: " + gdpdf.GetStat());
                                                                                break;
                                                                            }
                                                                        }
                                                                    }

                                                                    // Reached when nothing consumed image2. For PDFs the
                                                                    // extracted copy, if any, is freed here. Image
                                                                    // inputs continue on the conversion path below.
                                                                    if (isPDF)
                                                                    {
                                                                        if (image2 != 0)
                                                                            gdp.ReleaseGdPictureImage(image2);                                            
                                                                    }
                                                                    else
                                                                    {
                                                                        // Image to PDF
                                                                        PdfUtilities.setupCompressionSchemes(gdpdf, gdp, pdfVersion, image2);

                                                                        PdfAdvancedImageCompression mode;
                                                                        // Mixed raster takes precedence over smart filters,
                                                                        // which take precedence over automatic compression
                                                                        // when the image page becomes a PDF page.
                                                                        if (Configuration.enableMRC)
                                                                            mode = PdfAdvancedImageCompression.PdfAdvancedImageCompressionMixedRaster;
                                                                        else if (Configuration.enableColorDetection)
                                                                            mode = PdfAdvancedImageCompression.PdfAdvancedImageCompressionSmartFilters;
                                                                        else
                                                                            mode = PdfAdvancedImageCompression.PdfAdvancedImageCompressionAuto;

                                                                        // Each input page becomes one PDF page. The
                                                                        // following continue ends the one-iteration image
                                                                        // loop, so the next input page is selected.
                                                                        GdPictureStatus status2 = gdpdf.AddImageFromGdPictureImage(image2, mode);
                                                                        if(status2 == GdPictureStatus.OK)
                                                                            continue;
                                                                        else
                                                                        {
                                                                            hasError = true;
                                                                            NotifyError("Can't convert page " + p.ToString().Trim() + " to PDF of document: " + path + ". Status:" + status2);
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Without a resource name the image can't be tracked
                                                                    // or replaced, so the rest of the page's images are
                                                                    // skipped.
                                                                    NotifyWarning("Can not obtain image " + (m + 1).ToString().Trim() + " resource name on page " +
                                                                                  p.ToString().Trim() + " of document: " + path);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                    NotifyWarning("Can't select page " + p.ToString().Trim() + " of document: " + path + ". Status: " + gdpdf.GetStat());
                                            }
                                        }
                                        else
                                            processedPageCount += gdpdf.GetPageCount();

                                        // Form fields, bookmarks and embedded files are stripped
                                        // after the page loop. Any removal sets
                                        // annotationsRemoved, which keeps the output even if it
                                        // turns out larger.
                                        if (Configuration.removeFormFields)
                                        {
                                            if (gdpdf.GetFormFieldsCount() > 0)
                                            {
                                                annotationsRemoved = true;
                                                gdpdf.RemoveFormFields();
                                            }
                                        }

                                        // Remove all bookmarks also.
                                        if (Configuration.removeBookmarks)
                                        {
                                            // Checks the bookmark count first so
                                            // annotationsRemoved is set only when bookmarks were
                                            // actually present.
                                            if (gdpdf.GetBookMarkCount() > 0)
                                            {
                                                annotationsRemoved = true;
                                                gdpdf.RemoveBookMarks();
                                            }
                                        }

                                        if (Configuration.removeEmbeddedFiles)
                                        {
                                            // The count is read once and index 0 is deleted that
                                            // many times, because each deletion shifts the
                                            // remaining files down.
                                            int efileCount = gdpdf.GetEmbeddedFileCount();
                                            if (efileCount > 0)
                                            {
                                                annotationsRemoved = true;
                                                for (int i = 0; i < efileCount; i++)
                                                {
                                                    gdpdf.DeleteEmbeddedFile(0); // Remove always the first file
                                                }
                                            }
                                        }
                                             
                                        // Create output folder if necessary
                                        string dstFolder = Path.GetDirectoryName(destPath);
                                        // Creates the output folder when needed, including nested
                                        // relative folders from a folder search. A failure marks
                                        // the file as errored and skips saving.
                                        if (!Directory.Exists(dstFolder))
                                        {
                                            try
                                            {
                                                Directory.CreateDirectory(dstFolder);
                                            }
                                            catch (System.Exception e)
                                            {
                                                NotifyError("Can not create output directory for file: " + destPath + ". Status: " + e.Message);
                                                hasError = true;
                                                break;
                                            }
                                        }

                                        // Save document
                                        FileInfo fi = new FileInfo(path);
                                        // sameInOut and origFile let the result be written to a
                                        // temporary file and moved over the input at the end.
                                        Boolean sameInOut = false;
                                        string origFile = destPath;

                                        inSize = fi.Length;
                                        // An existing destination is either the input file itself,
                                        // which must stay readable until saving is done, or an
                                        // unrelated file, which is deleted before saving.
                                        if (File.Exists(destPath))
                                        {
                                            // Compares the input and destination paths with
                                            // PdfReducerUtils.samePath. When they match, the
                                            // result is written to a temporary file instead of
                                            // over the input.
                                            sameInOut = PdfReducerUtils.samePath(path, destPath);
                                            if (sameInOut)
                                            {
                                                // We can not overwrite it at this time as it is reused like a source file for the output PDF
                                                // As we will copy it to the output location at the end, we process in a temp file for now.
                                                destPath = Path.GetTempFileName();
                                            }
                                            else
                                            {
                                                try
                                                {                                                    
													// Deletes the old output first. If that fails, the
													// file is errored and the save is skipped.
													PdfReducerUtils.deleteFileEx(destPath);
                                                }
                                                catch (System.Exception e)
                                                {
                                                    NotifyError("Can not overwrite the document: " + destPath + ". Status: " + e.Message);
                                                    hasError = true;
                                                    break;
                                                }
                                            }
                                        }

                                        // Packing is requested only for PDF inputs. Fast web view
                                        // comes straight from the configuration.
                                        status = gdpdf.SaveToFile(destPath, (Configuration.packDocument && isPDF), Configuration.fastWebView);
                                        // The document is closed right after saving, before the
                                        // source file is copied or the saved file is deleted or
                                        // moved below.
                                        gdpdf.CloseDocument();

                                        if (status != GdPictureStatus.OK)
                                        {
                                            NotifyError("Can not save document: " + destPath + ". Status: " + status);
                                            hasError = true;
                                            break;
                                        }

                                        // Reloads file information from the saved output so its
                                        // length can be compared with the input size.
                                        if(status == GdPictureStatus.OK)
                                            fi = new FileInfo(destPath);
										
										// Keeps the output if it is smaller, if the input was an
										// image, or if fast web view or a removal was requested.
										// For example, a 500000-byte PDF saved as 450000 bytes is
										// kept. Saved as 520000 bytes with nothing removed, it is
										// deleted, the input is copied back, and the ratio becomes
										// 100%.
										if ((status == GdPictureStatus.OK && fi.Length < inSize) || !isPDF || Configuration.fastWebView || annotationsRemoved)
										{
											// The output takes the input's creation time, so a
											// kept result shows the same creation date as the
											// source.
											File.SetCreationTime(destPath, File.GetCreationTime(path));
											outSize = fi.Length;

											// The output is kept because of the conditions above
											// even though it grew, so only a warning is shown.
											if (fi.Length > inSize)
												NotifyWarning("Unable to reduce size of file " + path + ""); // Very unlikely to fail
										  }
										  else
										  {
											  // Reports no gain and replaces the saved output with
											  // an exact copy of the input. When the input and
											  // output are the same file, destPath is still the
											  // temporary file here.
											  outSize = inSize;
											  NotifyWarning("Unable to reduce size of file " + path + ". File will be kept as is.");
                                              if (File.Exists(destPath))
                                              {
                                                  try
                                                  {
													  PdfReducerUtils.deleteFileEx(destPath);
                                                  }
                                                  catch (System.Exception e)
                                                  {
                                                      NotifyError("Can not overwrite the document (1): " + destPath + ". Status: " + e.Message);
                                                      hasError = true;
                                                      break;
                                                  }
                                              }

											  try
											  {
												  // Copies the input over the destination. In the
												  // same-path case the copy lands in the temporary
												  // file and is moved over the original below.
												  File.Copy(path, destPath, true);
											  }
											  catch (System.Exception e)
											  {
												  NotifyError("Can not copy the document (2): " + destPath + ". Status: " + e.Message);
												  hasError = true;
												  break;
											  }
										  }

                                          // When input and output are the same file, the original
                                          // is deleted, the temporary result is moved into its
                                          // place, and destPath is restored for the status line.
                                          if (sameInOut)
                                          {
                                              try
                                              {
                                                  PdfReducerUtils.deleteFileEx(origFile);
                                                  File.Move(destPath, origFile);
                                                  destPath = origFile;
                                              }
                                              catch (System.Exception e)
                                              {
                                                  NotifyError("Can not overwrite the document (3): " + origFile + ". Status: " + e.Message);
                                                  hasError = true;
                                                  break;
                                              }
                                          }
                                    }
                                    else
                                    {
                                        NotifyError("Can't process encrypted document: " + path);
                                        hasError = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    NotifyError("Can not open file: " + path);
                                    hasError = true;
                                    break;
                                }
                            }
                            catch
                            {
                                // Rethrows to the outer handler, which logs the file as errored;
                                // the finally below still releases the loaded input image first.
                                throw;
                            }
                            finally
                            {
                                // Releases the loaded input image on every exit path, since
                                // continue and break inside the loops never free it.
                                if (image != 0)
                                    gdp.ReleaseGdPictureImage(image);
                            }
                    }

                    // Note: Do not use the method Save document as it also adds images from the annotations, links, rendering the document bigger (it's a feature not a bug... )         

                    double outputratio = Math.Round(inSize > 0 ? ((double)outSize / inSize) * 100.0 : 100.0, 2);
                    // Rounds the percentage to two places, or to four if that gives exactly 100.
                    // For example, 199999 of 200000 bytes gives 99.9995 instead of 100.
                    if (outputratio == 100.0)
                        outputratio = Math.Round(inSize > 0 ? ((double)outSize / inSize) * 100.0 : 100.0, 4);
                    // Reached only when no break left the do-block, so every file that gets this
                    // line has been saved or copied.
                    NotifyStatus("Done - " + destPath + " (" + outputratio + "% of input)");
                  } while (false);
                }
                catch (System.Exception e)
                {
                    // Logs any exception with the full path and marks the file as errored. The
                    // loop then continues with the next file.
                    NotifyError("An unexpected error occured with the file: " + path + ". Exception: " + e.ToString());
                    hasError = true;
                }

                // Totals are shared by all workers, so they are updated under the same lock that
                // protects the queue.
                lock (SyncLockObj)
                {
                    // Counted for every file taken from the queue, successful or not, so progress
                    // can reach the batch size even with errors.
                    WorkerThread.ProcessedCount++;
                    if (!hasError)
                    {                        
                        FilesProc++;
                        FilePageProc += processedPageCount;
                        InfileSize += inSize;
                        OutfileSize += outSize;

                        // Counter shared through Globals. At 0 it is reset to 5 and the form's
                        // ShowDemoNag runs on the UI thread. Otherwise it is decremented, so from
                        // 5 it counts down over five successful files and fires on the sixth.
                        if (Globals.nagScreenDocRemains == 0)
                        {
                            //  Every 5 docs, show demo nag
                            Globals.nagScreenDocRemains = 5;

                            frmMain mainForm = (frmMain)Application.OpenForms["frmMain"];
                            mainForm.Invoke(new ShowDemoNagHandler(mainForm.ShowDemoNag));
                        }
                        else
                            Globals.nagScreenDocRemains--;
                    }
                }

                // Called after the lock is released, so the blocking UI call doesn't hold up other
                // workers waiting for the queue.
                UpdateRatio();

                // Short pause between files before the next queue check.
                Thread.Sleep(10);
            }

            // Reached once the queue is empty or cancellation is seen; the worker reports idle and
            // exiting states with short pauses between them.
            NotifyProgress("Idle (No work)");                                    
            Thread.Sleep(200);
            
            NotifyProgress(" <-- Exiting");
            Thread.Sleep(200);

            // Last call of the worker; the form's CleanUpThreads receives this worker's id, after
            // which the thread ends.
            NotifyFinish();
        }
    }    
}
