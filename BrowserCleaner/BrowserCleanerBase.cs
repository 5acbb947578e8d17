/*
 * Counts the stored cookies, cache and histories of installed browsers and cleans the switched-on
 * ones, as a smart check. Check counts every category of each installed browser, and Solve cleans
 * the active browsers. Both then derive the state and result text through CountResult, which sums
 * only the active browsers' active categories. The detail control receives the installed browsers,
 * and their on/off switches change what later counts and cleans include.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BrowserCleaner.Browsers;
using BrowserCleaner.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;

namespace BrowserCleaner
{
    /// <summary>
    /// Smart check that counts cookies, cache and histories of the installed browsers and cleans the active categories.
    /// </summary>
    public class BrowserCleanerBase : SmartCheckBase
    {
        /// <summary>
        /// One report is shared by every Solve run: each browser's Clean appends its lines to it,
        /// including the line for a browser skipped because it is running.
        /// </summary>
        private Report Report = Report.GetReport(Properties.Resources.SmartCheckName, Properties.Resources.SmartCheckDescription);

        protected override string CurrentResultText { get; set; } = "";

        /// <summary>
        /// Browser.All builds new instances on each access, so this field keeps one set of browsers
        /// whose category counts survive from Check to Solve and to the detail view.
        /// </summary>
        private readonly List<Browser> Browsers = Browser.All;

        public BrowserCleanerBase()
        {
            Id = "BrowserCleanerBase";
            Name = Properties.Resources.SmartCheckName;
            Description = Properties.Resources.SmartCheckDescription;

            ReCheckIsPossible = true;
        }

        #region Lables
        protected override string BtnCheckCaption { get { return Properties.Resources.SmartCheckBtnCheck; } }

        protected override string BtnSolveCaption { get { return Properties.Resources.SmartCheckBtnSolve; } }

        protected override string BtnCancelCaption { get { return Properties.Resources.SmartCheckBtnCancel; } }

        protected override string BtnDetailsCaption { get { return Properties.Resources.SmartCheckBtnDetails; } }
        #endregion Lables

        #region Methods
        /// <summary>
        /// Installed swallows detection exceptions and returns false, so a browser whose check
        /// throws is left out of checking, cleaning and the detail list.
        /// </summary>
        private IEnumerable<Browser> InstalledBrowsers => Browsers.Where(b => b.Installed);

        protected override ISmartCheck.eResultState Check()
        {
            // Every category is counted, including switched-off ones, so switching one on later
            // shows its count without a new check.
            foreach (Browser browser in InstalledBrowsers)
            {
                browser.Check();
            }
            return CountResult();
        }

        protected override ISmartCheck.eResultState Solve()
        {
            // Clean skips a running browser and re-checks the others after cleaning, so the
            // following CountResult reflects what is left.
            foreach (Browser browser in InstalledBrowsers.Where(b => b.IsActive))
            {
                browser.Clean(Report);
            }
            return CountResult();
        }

        /// <summary>
        /// the items of the active categories of the active installed browsers
        /// </summary>
        private ISmartCheck.eResultState CountResult()
        {
            // Only active browsers add, and Count itself sums only active categories; e.g. cookies
            // 12 (on) and cache 30 (off) for an active browser, plus 50 for an inactive one, gives
            // 12 and a Bad state.
            int count = InstalledBrowsers.Where(b => b.IsActive).Sum(b => b.Count);
            if (count > 0)
            {
                CurrentResultText = string.Format(Properties.Resources.SmartCheckResultText, count);
                return ISmartCheck.eResultState.Bad;
            }
            CurrentResultText = Properties.Resources.SmartCheckSuccessText;
            return ISmartCheck.eResultState.Good;
        }

        protected override Control CreateNewDetailCtrl()
        {
            return new DetailCtrl(InstalledBrowsers.ToList());
        }
        #endregion Methods
    }
}
