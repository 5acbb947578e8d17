/*
 * Counts and deletes the files Adobe Flash keeps under macromedia\flash player in RoamingAppData,
 * treating them as browse history. That is the only category it supports, and every other Get and
 * Solve method returns -1. The file at macromedia.com\support\flashplayer\sys\settings.sol is left
 * out of both counting and deleting.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace BrowserCleaner.Browsers
{
    [ExcludeFromCodeCoverage]
    internal class Flash : Browser
    {
        public override string DisplayName => "Adobe Flash";

        /// <summary>
        /// Empty string, unlike the other browsers here, which each name an executable.
        /// </summary>
        protected override string ProcessName => "";

        protected override string Id => "Flash";

        /// <summary>
        /// Counts as installed when LocalMachineKeyExists reports the
        /// Software\Macromedia\FlashPlayer key.
        /// </summary>
        protected override bool IsInstalled => LocalMachineKeyExists(@"Software\Macromedia\FlashPlayer");

        private string AppData => Path.Combine(RoamingAppData, @"macromedia\flash player");

        protected override bool SupportsCookies => false;

        protected override bool SupportsDownloadHistory => false;

        protected override bool SupportsFormHistory => false;

        protected override bool SupportsBrowseHistory => true;

        protected override bool SupportsCache => false;

        protected override int GetBrowseHistory()
        {
            if (Directory.Exists(AppData))
            {
                var files = Directory.EnumerateFiles(AppData, "*.*", SearchOption.AllDirectories).ToList();
                // A case-sensitive substring match on the full path, so any file whose path
                // contains this settings.sol path is neither counted nor deleted.
                files.RemoveAll(m => m.Contains(@"macromedia.com\support\flashplayer\sys\settings.sol"));
                return files.Count;
            }

            return 0;
        }

        protected override int GetCache()
        {
            return -1;
        }

        protected override int GetCookies()
        {
            return -1;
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
            if (Directory.Exists(AppData))
            {
                // Some items are locked, solve what we can...
                var files = Directory.EnumerateFiles(AppData, "*.*", SearchOption.AllDirectories).ToList();
                // Same exclusion as GetBrowseHistory, so the set counted and the set deleted
                // match.
                files.RemoveAll(m => m.Contains(@"macromedia.com\support\flashplayer\sys\settings.sol"));

                foreach (var file in files)
                {
                    try
                    {
                        // A failed delete is swallowed and the loop moves on; the method returns 0
                        // either way.
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return 0;
        }

        protected override int SolveCache()
        {
            return -1;
        }

        protected override int SolveCookies()
        {
            return -1;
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
