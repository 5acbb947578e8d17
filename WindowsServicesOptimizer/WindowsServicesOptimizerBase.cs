/*
 * Connects the service optimizer to the smart-check framework, turning the number of optimizable
 * services from Check and Solve into a Bad or Good state with a matching result text.
 */
using System.Windows.Controls;
using LorvoTia.Core.Interfaces;
using WindowsServicesOptimizer.Controls;

namespace WindowsServicesOptimizer
{
    public class WindowsServicesOptimizerBase : SmartCheckBase
    {
        protected override string CurrentResultText { get; set; } = "";

        private WindowsServiceOptimizerCore WSOCore = new WindowsServiceOptimizerCore();

        public WindowsServicesOptimizerBase() : base()
        {
            this.Id = "WindowsServicesOptimizerBase";
            this.Name = Properties.Resources.SmartCheckName;
            this.Description = Properties.Resources.SmartCheckDescription;
            // No detail view until a check has filled the item list; Check turns it on.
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

        protected override ISmartCheck.eResultState Check()
        {
            int optimizable = WSOCore.Check();
            DetailsAvailable = true;
            return ResultOf(optimizable);
        }

        protected override Control CreateNewDetailCtrl()
        {
            // Passes the core's own Items list, which later checks clear and refill in place, so
            // this view shows the latest results.
            return new DetailCtrl(WSOCore.Items);
        }

        protected override ISmartCheck.eResultState Solve()
        {
            // Solve counts the services still optimizable after the changes, so failed changes
            // keep the state Bad.
            return ResultOf(WSOCore.Solve());
        }

        private ISmartCheck.eResultState ResultOf(int optimizable)
        {
            if (optimizable > 0)
            {
                CurrentResultText = string.Format(Properties.Resources.SmartCheckResultText, optimizable);
                return ISmartCheck.eResultState.Bad;
            }

            // The success text gets the number of all listed services, e.g. 240 services with none
            // optimizable give this text and Good.
            CurrentResultText = string.Format(Properties.Resources.SmartCheckSuccessText, WSOCore.Items.Count);
            return ISmartCheck.eResultState.Good;
        }
    }
}
