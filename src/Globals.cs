/*
 * Holds the licence in force and the self-update state, and turns the licence into the product
 * name shown in the title bar.
 */
namespace pdfReducer
{
    enum PdfReducerLicense
    {
        Unknown,
        Desktop,
        Server
    }

    /// <summary>
    /// frmMain casts these values to and from cmbScannerSource indexes, so the order must stay Yes,
    /// No, Unknown, the same as the combo items.
    /// </summary>
    enum PDFScannerSource
    {
        PDFScannerSourceYes,
        PDFScannerSourceNo,
        PDFScannerSourceUnknown
    }

    static class Globals
    {
        public static string SetupPackagePath = "";
        /// <summary>
        /// ShowNewVersion reads this flag and SetupPackagePath after the new-version dialog closes.
        /// When the flag is true it starts the setup package and closes the main window.
        /// </summary>
        public static bool Updating = false;
        public static int nagScreenDocRemains = 5;
        public static PdfReducerLicense License = PdfReducerLicense.Unknown;

        /// <summary>
        /// Any licence other than Desktop or Server falls to the default name. With withVersion
        /// true, the assembly version is appended after one space.
        /// </summary>
        public static string getLegalProductName(bool withVersion)
        {
            string name;
            switch (License)
            {
                case PdfReducerLicense.Desktop:
                    name = "PDF Reducer Pro Desktop";
                    break;
                case PdfReducerLicense.Server:
                    name = "PDF Reducer Pro Server";
                    break;
                default:
                    name = "PDF Reducer Free";
                    break;
            }
            return withVersion ? name + " " + AssemblyUtilities.GetVersion() : name;
        }
    }
}
