/*
 * Runs RegistryCleanerCore as a smart check. Check and Solve give the core two callbacks, IsCancel
 * and SetInternalProgress, then turn the count it returns into a Bad or Good result with matching
 * text. Check, Solve and the detail view share one core instance, so Solve and the view work on
 * the entries the last Check found. When the detail view unloads, the count is taken again and the
 * result and state are updated to match it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RegistryCleaner.Interfaces;
using static RegistryCleaner.RegistryCleanerCore;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using RegistryCleaner.Properties;
using RegistryCleaner.Controls;

namespace RegistryCleaner
{
    /// <summary>
    /// Smart check that scans the registry for obsolete entries and removes them.
    /// </summary>
    public class RegistryCleanerBase : SmartCheckBase
    {
        private Report Report = Report.GetReport(Properties.Resources.SmartCheckName, Properties.Resources.SmartCheckDescription);

        protected override String CurrentResultText { get; set; } = "";

        /// <summary>
        /// Keeps the found entries between calls; replacing this instance would drop the results of
        /// the last Check.
        /// </summary>
        private RegistryCleanerCore RCC = new RegistryCleanerCore();

        public RegistryCleanerBase()
        {
            Id = "RegistryCleanerBase";
            Name = Properties.Resources.SmartCheckName;
            Description = Properties.Resources.SmartCheckDescription;

            ReCheckIsPossible = true;
        }

        protected override String BtnCheckCaption
        {
            get { return Properties.Resources.SmartCheckBtnCheck; }
        }

        protected override String BtnSolveCaption
        {
            get { return Properties.Resources.SmartCheckBtnSolve; }
        }
        protected override String BtnCancelCaption
        {
            get { return Properties.Resources.SmartCheckBtnCancel; }
        }
        protected override String BtnDetailsCaption
        {
            get { return Properties.Resources.SmartCheckBtnDetails; }
        }

        /// <summary>
        /// Returns whether cancellation was requested.
        /// </summary>
        /// <returns></returns>
        private bool IsCancel()
        {
            // The core polls this after each scanned item and after each deleted key, so a cancel
            // request takes effect within one item.
            return (State == ISmartCheck.eSmartCheckState.Canceling);
        }

        /// <summary>
        /// Passes the progress of the core on. Just call SetProgress.
        /// </summary>
        /// <param name="progress"></param>
        private void SetInternalProgress(double progress)
        {
            SetProgress(progress);
        }

        /// <summary>
        /// Runs the check.
        /// </summary>
        /// <returns></returns>
        protected override ISmartCheck.eResultState Check()
        {
            // The count covers only active categories. For example, 3 remaining keys give the
            // result text formatted with 3 and a Bad result.
            int count = this.RCC.Check(this.IsCancel, this.SetInternalProgress);

            if (count > 0)
            {
                CurrentResultText =  String.Format(Properties.Resources.SmartCheckResultText, count);
                return ISmartCheck.eResultState.Bad;
            }

            CurrentResultText = Properties.Resources.SmartCheckSuccessText;
            return ISmartCheck.eResultState.Good;
        }

        protected override System.Windows.Controls.Control CreateNewDetailCtrl()
        {
            // The view is built over the core's own category list, so it reads the same
            // settings-backed objects that GetCurrentCount uses.
            var detailControl = new BasicOuterView(new DetailCtrl(this.RCC.RegistryCleanerCategories));
            detailControl.Unloaded += this.View_Unloaded;
            return detailControl;
        }

        /// <summary>
        /// Recounts after the view closes, because GetCurrentCount depends on each category's
        /// stored IsActive setting. If entries remain, a Solved check goes back to Checked. If none
        /// remain, a Checked check becomes Solved. Other states are kept, and RefreshState applies
        /// the new values.
        /// </summary>
        private void View_Unloaded(object sender, RoutedEventArgs e)
        {
            int count = this.RCC.GetCurrentCount();
            if (count > 0)
            {
                CurrentResultText = String.Format(Properties.Resources.SmartCheckResultText, count);
                ResultState = ISmartCheck.eResultState.Bad;

                if (State == ISmartCheck.eSmartCheckState.Solved)
                {
                    State = ISmartCheck.eSmartCheckState.Checked;
                }
             }
            else
            {
                CurrentResultText = Properties.Resources.SmartCheckSuccessText;
                ResultState = ISmartCheck.eResultState.Good;

                if (State == ISmartCheck.eSmartCheckState.Checked)
                {
                    State = ISmartCheck.eSmartCheckState.Solved;
                }
            }

            RefreshState();
        }

        /// <summary>
        /// Runs the solve.
        /// </summary>
        /// <returns></returns>
        protected override ISmartCheck.eResultState Solve()
        {
            // Returns what is left after deletion: keys that failed to delete, and keys skipped
            // because of a cancel, still count.
            int count = this.RCC.Solve(this.IsCancel, this.SetInternalProgress);
            if (count > 0)
            {
                CurrentResultText = String.Format(Properties.Resources.SmartCheckResultText, count);
                return ISmartCheck.eResultState.Bad;
            }

            CurrentResultText = Properties.Resources.SmartCheckSuccessText;
            return ISmartCheck.eResultState.Good;
        }
    }
}
