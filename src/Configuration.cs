/*
 * Holds the batch options as static fields, shared by the main window and the worker threads.
 * frmMain_Load copies the defaults below into the controls, and btnStart_Click copies the controls
 * back before any worker starts. The enum fields round-trip through combo-box indexes, so each
 * enum's order must match its combo's item order.
 */
namespace pdfReducer
{
    // The options of the running batch: the main window copies its controls here before a batch starts, and the
    // worker threads read them.
    static class Configuration
    {
        public static PdfUtilities.ImageQuality ImageQuality = PdfUtilities.ImageQuality.ImageQualityMedium;
        public static PdfUtilities.PdfVersion outputFormat = PdfUtilities.PdfVersion.PdfVersionRetainExisting;
        public static PDFScannerSource scannerSource = PDFScannerSource.PDFScannerSourceUnknown;
        /// <summary>
        /// The value is assigned to a NumericUpDown bounded to 50..1200 when the form loads, so a
        /// default outside that range makes the load throw.
        /// </summary>
        public static int downscaleResolution = 150;
        public static bool recompressImages = true;
        public static bool downscaleImages = true;
        public static bool enableColorDetection = true;
        public static bool enableMRC = false;
        public static bool enableJPEG2000 = false;
        public static bool removeAnnotations = false;
        public static bool removeFormFields = false;
        public static bool removeBookmarks = false;
        public static bool removeEmbeddedFiles = false;
        public static bool packDocument = true;
        public static bool fastWebView = false;
        public static bool pageProgression = false;
        public static bool proEval = false;

        public static string lastVersion = "";
        /// <summary>
        /// Read once, when the class is first touched. Later changes to the setting do not reach
        /// this field.
        /// </summary>
        public static bool checkForUpdates = Properties.Settings.Default.CheckForUpdates;
    }
}
