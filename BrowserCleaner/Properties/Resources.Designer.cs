namespace BrowserCleaner.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("BrowserCleaner.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to Browse history.
        /// </summary>
        public static string BrowseHistory { get { return ResourceManager.GetString("BrowseHistory", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to {0} is running and was not cleaned: close it and clean again..
        /// </summary>
        public static string BrowserRunning { get { return ResourceManager.GetString("BrowserRunning", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to Cache.
        /// </summary>
        public static string Cache { get { return ResourceManager.GetString("Cache", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to Cookies.
        /// </summary>
        public static string Cookies { get { return ResourceManager.GetString("Cookies", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to Download history.
        /// </summary>
        public static string DownloadHistory { get { return ResourceManager.GetString("DownloadHistory", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to Form history.
        /// </summary>
        public static string FormHistory { get { return ResourceManager.GetString("FormHistory", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to {0}: {2} items of {1} removed.
        /// </summary>
        public static string ReportLine { get { return ResourceManager.GetString("ReportLine", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string SmartCheckBtnCancel { get { return ResourceManager.GetString("SmartCheckBtnCancel", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to Check.
        /// </summary>
        public static string SmartCheckBtnCheck { get { return ResourceManager.GetString("SmartCheckBtnCheck", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to Details.
        /// </summary>
        public static string SmartCheckBtnDetails { get { return ResourceManager.GetString("SmartCheckBtnDetails", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to Clean.
        /// </summary>
        public static string SmartCheckBtnSolve { get { return ResourceManager.GetString("SmartCheckBtnSolve", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to Finds the cookies, cache, download, form and browse history your browsers keep and removes them..
        /// </summary>
        public static string SmartCheckDescription { get { return ResourceManager.GetString("SmartCheckDescription", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to BrowserCleaner.
        /// </summary>
        public static string SmartCheckName { get { return ResourceManager.GetString("SmartCheckName", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to {0} browser data items found.
        /// </summary>
        public static string SmartCheckResultText { get { return ResourceManager.GetString("SmartCheckResultText", resourceCulture); } }

        /// <summary>
        ///   Looks up a localized string similar to No browser data found.
        /// </summary>
        public static string SmartCheckSuccessText { get { return ResourceManager.GetString("SmartCheckSuccessText", resourceCulture); } }
    }
}
