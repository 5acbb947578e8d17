/*
 * Counts and deletes files under a per-user Silverlight folder as the only data this entry cleans.
 * Installation is detected through an uninstall registry key in either the native or the 32-bit
 * registry view. Every other category returns -1 from both its Get and Solve methods, matching its
 * Supports flag of false.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace BrowserCleaner.Browsers
{
    class Silverlight : Browser
    {
        public override string DisplayName => "Microsoft Silverlight";
        protected override string ProcessName => "";

        protected override string Id => "Silverlight";
        protected override bool IsInstalled
        {
            get
            {
                // The native registry view is checked first; the WOW6432Node path covers 32-bit
                // installs registered on 64-bit Windows.
                bool installed = LocalMachineKeyExists(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{89F4137D-6C26-4A84-BDB8-2E5A4BB71E00}");
                if (!installed)
                {
                    installed = LocalMachineKeyExists(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{89F4137D-6C26-4A84-BDB8-2E5A4BB71E00}");
                }
                return installed;
            }
        }

        /// <summary>
        /// Tries the folder under Local AppData, then the LocalLow sibling reached through "..".
        /// The fallback path is returned even when it does not exist, so callers must test
        /// Directory.Exists themselves.
        /// </summary>
        string CookieFolder
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Silverlight", "is");
                if (!Directory.Exists(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"..", "LocalLow", "Microsoft", "Silverlight", "is");
                }
                return folder;
            }
        }

        protected override bool SupportsCookies => true;
        protected override bool SupportsDownloadHistory => false;
        protected override bool SupportsFormHistory => false;
        protected override bool SupportsBrowseHistory => false;
        protected override bool SupportsCache => false;

        protected override int GetBrowseHistory()
        {
            return -1;
        }

        protected override int GetCache()
        {
            return -1;
        }

        /// <summary>
        /// Counts every file recursively, so files in nested subfolders are included; a missing
        /// folder yields 0 rather than -1.
        /// </summary>
        protected override int GetCookies()
        {
            if (Directory.Exists(CookieFolder))
            {
                return Directory.EnumerateFiles(CookieFolder, "*.*", SearchOption.AllDirectories).Count();
            }
            else
            {
                return 0;
            }
        }

        protected override int GetDownloadHistory()
        {
            return -1;
        }

        protected override int GetFormHistory()
        {
            return -1;
        }

        protected override int SolveBrowseHistory()
        {
            return -1;
        }

        protected override int SolveCache()
        {
            return -1;
        }

        /// <summary>
        /// Files are deleted one at a time, and a failure on any single file is swallowed so the
        /// rest are still tried. Subfolders are left in place, and 0 is returned however many files
        /// were removed.
        /// </summary>
        protected override int SolveCookies()
        {
            if (Directory.Exists(CookieFolder))
            {
                var files = Directory.EnumerateFiles(CookieFolder, "*.*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return 0;
        }

        protected override int SolveDownloadHistory()
        {
            return -1;
        }

        protected override int SolveFormHistory()
        {
            return -1;
        }
    }
}
