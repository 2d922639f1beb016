/*
 * Creates the Windows Shell automation object from its COM type and late-binds its NameSpace
 * method to get a Shell32.Folder for a path.
 */
using System;
using System.Reflection;
using Shell32;

namespace pdfReducer
{
    static class ShellUtils
    {
        public static Shell32.Folder GetShell32Folder(string folderPath)
        {
            Type shellAppType = typeof(Shell32.Shell); // "Shell.Application": Mono has no ProgID lookup

            Object shell = Activator.CreateInstance(shellAppType);
            // InvokeMember calls NameSpace by name at run time, so a bad argument fails then
            // rather than at compile time.
            return (Shell32.Folder)shellAppType.InvokeMember("NameSpace",
                BindingFlags.InvokeMethod, null, shell, new object[] { folderPath });
        }
    }
}
