/*
 * Entry point: applies a saved UI culture, allows only one running instance per assembly identity
 * through a named mutex, and starts the main form only when the process is named pdfReducer.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Reflection;

namespace pdfReducer
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (pdfReducer.Properties.Settings.Default.CultureInfo != "")
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(pdfReducer.Properties.Settings.Default.CultureInfo);

            Mutex appMutex = null;
            bool isNewInstance = false;

            try
            {
                // The mutex is named after the assembly's full name, so different versions don't
                // block each other; a second instance kills itself.
                appMutex = new Mutex(true, Assembly.GetExecutingAssembly().FullName, out isNewInstance);
                if (!isNewInstance)
                    Process.GetCurrentProcess().Kill(); // kill all other requests via copy/paste of the EXE on windows explorer
            }
            finally
            {
                // The first instance releases ownership at once. Later instances detect the
                // still-open handle, which GC.KeepAlive below keeps alive.
                if (appMutex != null && isNewInstance)
                {
                    appMutex.ReleaseMutex();
                }
            }

            // The comparison ignores case; a renamed executable exits without showing the form.
            if (String.Compare(Process.GetCurrentProcess().ProcessName, "pdfReducer", true) == 0)
            {
                Application.EnableVisualStyles();
                Application.Run(new frmMain());
            }
            GC.KeepAlive(appMutex); // the named mutex lives as long as this instance
        }
    }
}
