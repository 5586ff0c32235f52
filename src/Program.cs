/*
 * Starts the app: sets the embedded browser's emulation registry value for this executable, then
 * runs MainForm on an STA thread, as the WebBrowser control requires.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace JarvisGoldSaaS
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Runs before MainForm exists so the value is already in place when its WebBrowser is
            // created.
            SetBrowserEmulation();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        private static void SetBrowserEmulation()
        {
            try
            {
                string exeName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                    "Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION"))
                {
                    if (key != null)
                    {
                        // The value is stored per user under the executable's file name, so a
                        // renamed exe gets no entry until this runs again; failures are ignored
                        // and the control keeps its default mode.
                        key.SetValue(exeName, 11001, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                }
            }
            catch { }
        }
    }
}
