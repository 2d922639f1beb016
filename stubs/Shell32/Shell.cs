// Stand-in for Windows' Shell32 COM library ("Shell.Application"), which Mono lacks; it hands on to
// System.IO.Compression: a zip file's folder lists the archive's entries, and CopyHere into a directory's folder
// extracts them there.
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace Shell32
{
    [ProgId("Shell.Application")]
    public class Shell
    {
        public Folder NameSpace(object vDir)
        {
            string path = vDir.ToString();
            return File.Exists(path) || Directory.Exists(path) ? new Folder(path) : null;
        }
    }

    public class Folder
    {
        private readonly string _path;

        internal Folder(string path)
        {
            _path = path;
        }

        public FolderItems Items()
        {
            return new FolderItems(_path);
        }

        public void CopyHere(object vItem, object vOptions)
        {
            using (ZipArchive zip = ZipFile.OpenRead(((FolderItems)vItem).Path))
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = System.IO.Path.Combine(_path, entry.FullName);
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                    if (entry.Name != "")
                        entry.ExtractToFile(target, true);
                }
        }
    }

    public class FolderItems
    {
        internal readonly string Path;

        internal FolderItems(string path)
        {
            Path = path;
        }
    }
}
