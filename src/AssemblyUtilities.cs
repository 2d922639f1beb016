/*
 * Builds version strings from the version resource of the running assembly's file on disk, not
 * from its assembly version attributes.
 */
using System.Diagnostics;
using System.Reflection;

namespace pdfReducer
{
    static class AssemblyUtilities
    {
        public static string GetVersion()
        {
            FileVersionInfo v = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return GetMajorVersion() + "." + v.FileMinorPart.ToString() + "." + v.FilePrivatePart.ToString();
        }

        public static string GetMajorVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileMajorPart.ToString();
        }
    }
}
