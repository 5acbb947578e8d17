using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BrowserCleaner.Interfaces;
using LorvoTia.Core.Helpers;

namespace BrowserCleaner.Browsers
{
    /// <summary>
    /// A browser (or plug-in) whose cookies, cache, download, form and browse history are counted and cleaned.
    /// Get*/Solve* return -1 where the category is not supported.
    /// </summary>
    public abstract class Browser : IDetailCtrlItem
    {
        #region to override
        public abstract string DisplayName { get; }
        protected abstract string ProcessName { get; }
        protected abstract string Id { get; }
        protected abstract bool IsInstalled { get; }
        protected abstract bool SupportsCookies { get; }
        protected abstract bool SupportsDownloadHistory { get; }
        protected abstract bool SupportsFormHistory { get; }
        protected abstract bool SupportsBrowseHistory { get; }
        protected abstract bool SupportsCache { get; }
        protected abstract int GetCookies();
        protected abstract int GetDownloadHistory();
        protected abstract int GetFormHistory();
        protected abstract int GetBrowseHistory();
        protected abstract int GetCache();
        protected abstract int SolveCookies();
        protected abstract int SolveDownloadHistory();
        protected abstract int SolveFormHistory();
        protected abstract int SolveBrowseHistory();
        protected abstract int SolveCache();
        #endregion

        #region profile folders
        /// <summary>
        /// Roaming and local AppData of the user whose browser data is cleaned (tests hand in folders of a temp profile)
        /// </summary>
        internal string RoamingAppData { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        internal string LocalAppData { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        #endregion

        #region state
        /// <summary>
        /// This returns a new set of objects on each call, so callers keep the list they get.
        /// </summary>
        public static List<Browser> All => new List<Browser> { new Chrome(), new Edge(), new Firefox(), new InternetExplorer(), new Flash(), new Silverlight() };

        /// <summary>
        /// whether the key exists below HKEY_LOCAL_MACHINE; the key opened to see it is closed again
        /// </summary>
        protected static bool LocalMachineKeyExists(string subKey)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Any exception from the check is logged and counts as not installed.
        /// </summary>
        public bool Installed
        {
            get
            {
                try
                {
                    return IsInstalled;
                }
                catch (Exception Exc)
                {
                    Logger.Instance.Exception(Exc, "IsInstalled " + Id);
                    return false;
                }
            }
        }

        /// <summary>
        /// An empty name means never running. The extension is cut off because GetProcessesByName
        /// takes the bare name, e.g. "chrome.exe" becomes "chrome".
        /// </summary>
        public bool IsRunning => ProcessName != "" && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProcessName)).Length > 0;

        /// <summary>
        /// The setting is saved as "BrowserCleaner." plus Id, e.g. "BrowserCleaner.Chrome", and it
        /// is on when nothing is saved.
        /// </summary>
        public bool IsActive
        {
            get { return bool.Parse(AppSettings.GetSetting("BrowserCleaner." + Id, bool.TrueString)); }
            set { AppSettings.SetSetting("BrowserCleaner." + Id, value.ToString()); }
        }

        /// <summary>
        /// items found by the last check in the active categories
        /// </summary>
        public int Count => Categories.Where(c => c.IsActive).Sum(c => c.Count);

        public IEnumerable<IDetailCtrlItem> SubItems => Categories;

        private List<Category> _categories;
        /// <summary>
        /// The list is built once per object, in this fixed order, and holds only the supported
        /// kinds, so an unsupported Get* or Solve* is never called through it.
        /// </summary>
        internal List<Category> Categories
        {
            get
            {
                if (_categories == null)
                {
                    _categories = new List<Category>();
                    // The name is the resource key, used both for the display text and for the
                    // setting key, so renaming a resource changes which setting is read.
                    if (SupportsCookies) _categories.Add(new Category(this, nameof(Properties.Resources.Cookies), GetCookies, SolveCookies));
                    if (SupportsCache) _categories.Add(new Category(this, nameof(Properties.Resources.Cache), GetCache, SolveCache));
                    if (SupportsDownloadHistory) _categories.Add(new Category(this, nameof(Properties.Resources.DownloadHistory), GetDownloadHistory, SolveDownloadHistory));
                    if (SupportsFormHistory) _categories.Add(new Category(this, nameof(Properties.Resources.FormHistory), GetFormHistory, SolveFormHistory));
                    if (SupportsBrowseHistory) _categories.Add(new Category(this, nameof(Properties.Resources.BrowseHistory), GetBrowseHistory, SolveBrowseHistory));
                }
                return _categories;
            }
        }
        #endregion

        #region check and clean
        /// <summary>
        /// counts the items of every category, returns those of the active ones
        /// </summary>
        public int Check()
        {
            // Inactive categories are counted too, so switching one on shows its number without a
            // new check.
            foreach (Category category in Categories)
            {
                category.Check();
            }
            return Count;
        }

        /// <summary>
        /// cleans the active categories unless the browser runs, then counts again; returns false if it was skipped
        /// </summary>
        public bool Clean(Report report)
        {
            if (IsRunning)
            {
                report.AddLine(string.Format(Properties.Resources.BrowserRunning, DisplayName));
                return false;
            }
            // Categories with nothing found are left alone.
            foreach (Category category in Categories.Where(c => c.IsActive && c.Count > 0))
            {
                if (category.Solve()) // a failed clean removed nothing to report
                {
                    // Count still holds the number from the last check, so the line reports what
                    // was there before cleaning.
                    report.AddLine(string.Format(Properties.Resources.ReportLine, DisplayName, category.DisplayName, category.Count));
                }
            }
            // The counts after cleaning replace the old ones, and a category that could not be
            // cleaned shows what is left.
            Check();
            return true;
        }
        #endregion

        /// <summary>
        /// one kind of data of a browser: its count of the last check, on/off saved in AppSettings
        /// </summary>
        internal class Category : IDetailCtrlItem
        {
            private readonly Browser Browser;
            private readonly string Name;
            private readonly Func<int> CountItems;
            private readonly Func<int> CleanItems;

            public Category(Browser browser, string name, Func<int> get, Func<int> solve)
            {
                Browser = browser;
                Name = name;
                CountItems = get;
                CleanItems = solve;
            }

            public string DisplayName => Properties.Resources.ResourceManager.GetString(Name);

            public bool IsActive
            {
                // The key is e.g. "BrowserCleaner.Chrome.Cookies", and the category is on when
                // nothing is saved.
                get { return bool.Parse(AppSettings.GetSetting("BrowserCleaner." + Browser.Id + "." + Name, bool.TrueString)); }
                set { AppSettings.SetSetting("BrowserCleaner." + Browser.Id + "." + Name, value.ToString()); }
            }

            public int Count { get; private set; }

            public IEnumerable<IDetailCtrlItem> SubItems => Enumerable.Empty<IDetailCtrlItem>();

            /// <summary>
            /// A failed count is shown as 0.
            /// </summary>
            public void Check() => Count = Math.Max(0, Run(CountItems));

            /// <summary>
            /// This is true unless the action threw; the number it returns is not looked at.
            /// </summary>
            public bool Solve() => Run(CleanItems) >= 0;

            /// <summary>
            /// -1 where the action failed: a locked database or a missing folder counts as nothing found
            /// </summary>
            private int Run(Func<int> action)
            {
                try
                {
                    // A negative result of the action is raised to 0, so only an exception gives
                    // -1.
                    return Math.Max(0, action());
                }
                catch (Exception Exc)
                {
                    Logger.Instance.Exception(Exc, Browser.Id + "." + Name);
                    return -1;
                }
            }
        }
    }
}
