/*
 * Counts and deletes Internet Explorer data by walking the Windows special folders for history,
 * temporary internet files and cookies, found through Environment.GetFolderPath. Each Get counts
 * every file at any depth in its folder, and each Solve deletes those same files, ignoring
 * failures on single files. Any error while locating or walking a folder becomes a count of 0 or a
 * silent return. Download and form history are not supported and their methods return -1. The
 * browser always reports itself as installed, with no registry or folder check.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace BrowserCleaner.Browsers
{
    [ExcludeFromCodeCoverage]
    internal class InternetExplorer : Browser
    {
        public override string DisplayName
        {
            get
            {
                return "Microsoft Internet Explorer";
            }
        }

        protected override string ProcessName
        {
            get
            {
                return "iexplore.exe";
            }
        }

        protected override string Id
        {
            get
            {
                return "InternetExplorer";
            }
        }

        protected override bool IsInstalled
        {
            get
            {
                return true;
            }
        }

        protected override bool SupportsCookies
        {
            get
            {
                return true;
            }
        }

        protected override bool SupportsDownloadHistory
        {
            get
            {
                return false;
            }
        }

        protected override bool SupportsFormHistory
        {
            get
            {
                return false;
            }
        }

        protected override bool SupportsBrowseHistory
        {
            get
            {
                return true;
            }
        }

        protected override bool SupportsCache
        {
            get
            {
                return true;
            }
        }

        protected override int GetBrowseHistory()
        {
            try
            {
                // Counts every file in the History folder and its subfolders; any exception, such
                // as a missing folder or denied access, yields 0 through the catch below.
                return Directory.EnumerateFiles(Environment.GetFolderPath(Environment.SpecialFolder.History), "*.*", SearchOption.AllDirectories).Count();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        protected override int GetCache()
        {
            try
            {
                // Same count over the InternetCache folder, which holds temporary internet files.
                return Directory.EnumerateFiles(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "*.*", SearchOption.AllDirectories).Count();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        protected override int GetCookies()
        {
            try
            {
                // Same count over the Cookies folder, including files of any extension.
                return Directory.EnumerateFiles(Environment.GetFolderPath(Environment.SpecialFolder.Cookies), "*.*", SearchOption.AllDirectories).Count();
            }
            catch (Exception)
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
            // The outer try covers the lazy enumeration: if walking the folder throws partway, the
            // loop stops, files already deleted stay deleted, and the method still returns 0.
            try
            {
                foreach (var file in Directory.EnumerateFiles(Environment.GetFolderPath(Environment.SpecialFolder.History), "*.*", SearchOption.AllDirectories))
                {
                    // The inner try lets one locked or protected file fail without stopping the
                    // others.
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return 0;
        }

        protected override int SolveCache()
        {
            try
            {
                // Mirrors SolveBrowseHistory over the InternetCache folder, with the same two
                // levels of swallowed errors.
                foreach (var file in Directory.EnumerateFiles(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "*.*", SearchOption.AllDirectories))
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
            catch (Exception)
            {
            }

            return 0;
        }

        protected override int SolveCookies()
        {
            try
            {
                // Mirrors SolveBrowseHistory over the Cookies folder, deleting every file found
                // whatever its extension.
                foreach (var file in Directory.EnumerateFiles(Environment.GetFolderPath(Environment.SpecialFolder.Cookies), "*.*", SearchOption.AllDirectories))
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
            catch (Exception)
            {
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
