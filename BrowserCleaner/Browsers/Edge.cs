/*
 * Counts and deletes Microsoft Edge data by listing files under the Edge package folder beneath
 * LocalAppData and filtering their full paths by substring. Each Get method stores its matching
 * paths in a private list, and the Solve method of the same category deletes exactly that stored
 * list. A Solve therefore removes something only after its Get has run, and only the files seen at
 * that time. Form history is not supported, and both of its methods return -1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace BrowserCleaner.Browsers
{
    [ExcludeFromCodeCoverage]
    internal class Edge : Browser
    {
        /// <summary>
        /// Path lists filled by the Get methods and consumed by the Solve methods; each stays null
        /// until its Get has run at least once.
        /// </summary>
        private List<string> _browseHistory;

        private List<string> _cache;

        private List<string> _cookies;

        private List<string> _downloadHistory;

        private string AppData => Path.Combine(LocalAppData, "Packages", "Microsoft.MicrosoftEdge_8wekyb3d8bbwe");

        public override string DisplayName => "Microsoft Edge";

        protected override string ProcessName => "MicrosoftEdge.exe";

        protected override string Id => "Edge";

        /// <summary>
        /// Installed means the package folder exists, the same folder that the browse history and
        /// cache listings search.
        /// </summary>
        protected override bool IsInstalled => Directory.Exists(AppData);

        protected override bool SupportsCookies => true;

        protected override bool SupportsDownloadHistory => true;

        protected override bool SupportsFormHistory => false;

        protected override bool SupportsBrowseHistory => true;

        protected override bool SupportsCache => true;

        protected override int GetBrowseHistory()
        {
            // Directory.GetFiles throws DirectoryNotFoundException when the package folder is
            // missing, since nothing checks for it here.
            var files = Directory.GetFiles(AppData, "*.*", SearchOption.AllDirectories).ToList();
            files.RemoveAll(m => m.Contains("desktop.ini"));
            // DownloadHistory paths are dropped first because they also contain "History\" and
            // would pass the filter below; a path ending in DownloadHistory\a.xml, for example,
            // would otherwise count as browse history. Contains is case-sensitive, so only these
            // exact spellings match.
            files.RemoveAll(m => m.Contains(@"DownloadHistory\"));
            _browseHistory = files.Where(m => m.Contains(@"History\")).ToList();

            return _browseHistory.Count;
        }

        protected override int GetCache()
        {
            var files = Directory.GetFiles(AppData, "*.*", SearchOption.AllDirectories).ToList();
            // Keeps only paths containing "Cache\", then removes the named subfolders and
            // User\Default from that set before storing it.
            files = files.Where(m => m.Contains(@"Cache\")).ToList();
            files.RemoveAll(m => m.Contains("desktop.ini"));
            files.RemoveAll(m => m.Contains(@"CryptnetUrlCache"));
            files.RemoveAll(m => m.Contains(@"IECompat"));
            files.RemoveAll(m => m.Contains(@"IEFlipArea"));
            files.RemoveAll(m => m.Contains(@"IEFlipAhead"));
            files.RemoveAll(m => m.Contains(@"IEBingPageData"));
            files.RemoveAll(m => m.Contains(@"User\Default"));
            _cache = files;
            return _cache.Count;
        }

        protected override int GetCookies()
        {
            if (Directory.Exists(Path.Combine(AppData, "Cookies")))
            {
                _cookies = Directory.GetFiles(Path.Combine(AppData, "Cookies"), "*.txt", SearchOption.AllDirectories)
                    .ToList();
            }

            // When the Cookies folder is missing, _cookies keeps the list from any earlier call,
            // or stays null and the count is 0.
            if (_cookies == null)
            {
                return 0;
            }

            return _cookies.Count;
        }

        protected override int GetDownloadHistory()
        {
            if (Directory.Exists(Path.Combine(AppData, "DownloadHistory")))
            {
                var result = Directory.GetFiles(Path.Combine(AppData, "DownloadHistory"), "*.*", SearchOption.AllDirectories).ToList();
                result.RemoveAll(m => m.Contains("desktop.ini"));
                _downloadHistory = result;
            }

            if (_downloadHistory == null)
            {
                return 0;
            }

            return _downloadHistory.Count;
        }

        protected override int GetFormHistory()
        {
            return -1;
        }

        /// <summary>
        /// Deletes a copy of the given list one file at a time and ignores each failure; a null
        /// list does nothing, and the result is always 0.
        /// </summary>
        private int DeleteFileList(List<string> list)
        {
            if (list != null)
            {
                foreach (var file in list.ToList())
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

        protected override int SolveBrowseHistory()
        {
            return DeleteFileList(_browseHistory);
        }

        protected override int SolveCache()
        {
            return DeleteFileList(_cache);
        }

        protected override int SolveCookies()
        {
            return DeleteFileList(_cookies);
        }

        protected override int SolveDownloadHistory()
        {
            return DeleteFileList(_downloadHistory);
        }

        protected override int SolveFormHistory()
        {
            return -1;
        }
    }
}
