/*
 * Runs the startup-entry scan and cleanup as a smart check. Check and Solve hand the work to one
 * StartUpBoosterCore instance and pass it the cancel test and the progress setter as delegates.
 * They then turn the returned count of active Bad entries into a Good or Bad result and a
 * formatted result text. Details stay unavailable until a Check has run, and the details view
 * shows the core's item list.
 */
using StartUpBooster.Controls;
using System.Windows.Controls;
using LorvoTia.Core.Interfaces;

namespace StartUpBooster
{
    public class StartUpBoosterBase : SmartCheckBase
    {
        protected override string CurrentResultText { get; set; } = "";

        /// <summary>
        /// One core serves every call, so Check, Solve and the details control all work on the same
        /// Items list.
        /// </summary>
        private StartUpBoosterCore SUBCore = new StartUpBoosterCore();

        public StartUpBoosterBase() : base()
        {
            this.Id = "StartUpBoosterBase";
            this.Name = Properties.Resources.SmartCheckName;
            this.Description = Properties.Resources.SmartCheckDescription;
            this.DetailsAvailable = false;
        }

        protected override string BtnCheckCaption
        {
            get { return Properties.Resources.SmartCheckBtnCheck; }
        }

        protected override string BtnSolveCaption
        {
            get { return Properties.Resources.SmartCheckBtnSolve; }
        }

        protected override string BtnCancelCaption
        {
            get { return Properties.Resources.SmartCheckBtnCancel; }

        }

        protected override string BtnDetailsCaption
        {
            get { return Properties.Resources.SmartCheckBtnDetails; }
        }

        /// <summary>
        /// The core polls this between scan phases in Check and before each entry in Solve, so a
        /// cancel request takes effect only at those points.
        /// </summary>
        private bool IsCancel()
        {
            return State == ISmartCheck.eSmartCheckState.Canceling;
        }

        private void SetInternalProgress(double progress)
        {
            SetProgress(progress);
        }

        protected override ISmartCheck.eResultState Check()
        {
            int unsafeEntries = SUBCore.Check(IsCancel, SetInternalProgress);
            // Set only after a scan, because before the first Check the core's Items list is still
            // empty.
            DetailsAvailable = true;

            if (unsafeEntries > 0)
            {
                CurrentResultText = string.Format(Properties.Resources.SmartCheckResultText, unsafeEntries);
                return ISmartCheck.eResultState.Bad;
            }
            else
            {
                CurrentResultText = string.Format(Properties.Resources.SmartCheckSuccessText, SUBCore.Items.Count);
                return ISmartCheck.eResultState.Good;
            }
        }

        protected override Control CreateNewDetailCtrl()
        {
            return new BasicOuterView(new DetailCtrl(SUBCore.Items));
        }

        protected override ISmartCheck.eResultState Solve()
        {
            int remainingEntries = SUBCore.Solve(IsCancel, SetInternalProgress);

            if (remainingEntries > 0)
            {
                CurrentResultText = string.Format(Properties.Resources.SmartCheckResultText, remainingEntries);
                return ISmartCheck.eResultState.Bad;
            }

            CurrentResultText = string.Format(Properties.Resources.SmartCheckSuccessText, SUBCore.Items.Count);
            return ISmartCheck.eResultState.Good;
        }
    }
}
