/*
 * Adapts the privacy settings check to the SmartCheckBase lifecycle. Check and Solve delegate to
 * PrivacyShieldCore, pass cancel polling and progress reporting through, and turn the count of
 * unresolved settings into the result text and state. The details view is built from a fresh
 * enumeration of settings. When that view is unloaded, the check runs again without delay, so
 * edits made there update the result and move the state between Checked and Solved.
 */
using PrivacyShield.Controls;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using static LorvoTia.Core.Interfaces.ISmartCheck;

namespace PrivacyShield
{
    public class PrivacyShieldBase : SmartCheckBase
    {
        private Report Report = Report.GetReport(Properties.Resources.SmartCheckName, Properties.Resources.SmartCheckDescription);

        #region Properties to override

        protected override string CurrentResultText { get; set; } = "";

        #endregion Properties to override

        private PrivacyShieldCore PSC = new PrivacyShieldCore();

        public PrivacyShieldBase()
        {
            Id = "PrivacyShieldBase";
            Name = Properties.Resources.SmartCheckName;
            Description = Properties.Resources.SmartCheckDescription;

            AutoSolveIsPossible = false;
        }

        #region Lables

        protected override string BtnCheckCaption { get { return Properties.Resources.SmartCheckBtnCheck; } }

        protected override string BtnSolveCaption { get { return Properties.Resources.SmartCheckBtnSolve; } }

        protected override string BtnCancelCaption { get { return Properties.Resources.SmartCheckBtnCancel; } }

        protected override string BtnDetailsCaption { get { return Properties.Resources.SmartCheckBtnDetails; } }
        #endregion Lables
        #region Methods

        private bool IsCancel()
        {
            // Polled by PrivacyShieldCore between items; a cancel requested through the base class
            // shows up here as the Canceling state.
            return State == eSmartCheckState.Canceling;
        }

        private void SetInternalProgress(double progress)
        {
            SetProgress(progress);
        }

        protected override eResultState Check()
        {
            int count = PSC.Check(IsCancel, SetInternalProgress);
            if (count > 0)
            {
                // The unresolved count is formatted into SmartCheckResultText, so 3 bad settings
                // produce that text with 3 filled in.
                CurrentResultText = string.Format(Properties.Resources.SmartCheckResultText, count);
                return eResultState.Bad;
            }
            CurrentResultText = Properties.Resources.SmartCheckSuccessText;
            return eResultState.Good;
        }

        protected override Control CreateNewDetailCtrl()
        {
            BasicOuterView view = new BasicOuterView(new DetailCtrl(PrivacyShieldSetting.Settings()));
            view.Unloaded += View_Unloaded;
            return view;
        }

        private void View_Unloaded(object sender, RoutedEventArgs e)
        {
            // A sleep of 0 skips the per-item delay, so the re-check after closing the details
            // view runs immediately.
            int count = PSC.Check(IsCancel, SetInternalProgress, 0);
            if (count > 0)
            {
                CurrentResultText = string.Format(Properties.Resources.SmartCheckResultText, count);
                ResultState = eResultState.Bad;
                // Only Solved and Checked are swapped here; any other state is left as it is
                // before RefreshState is called.
                if (State == eSmartCheckState.Solved)
                {
                    State = eSmartCheckState.Checked;
                }
            }
            else
            {
                CurrentResultText = Properties.Resources.SmartCheckSuccessText;
                ResultState = eResultState.Good;
                if (State == eSmartCheckState.Checked)
                {
                    State = eSmartCheckState.Solved;
                }
            }
            RefreshState();
        }

        protected override eResultState Solve()
        {
            // Unlike Check, this count reflects the settings after the automatic fixes were
            // applied.
            int count = PSC.Solve(IsCancel, SetInternalProgress);
            if (count > 0)
            {
                CurrentResultText = string.Format(Properties.Resources.SmartCheckResultText, count);
                return eResultState.Bad;
            }
            CurrentResultText = Properties.Resources.SmartCheckSuccessText;
            return eResultState.Good;
        }

        #endregion Methods
    }
}
