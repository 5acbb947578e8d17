/*
 * Shows the software-update tool's status text in the host. The text comes from the update count
 * that the update machine has stored. The first Check also starts a background winget search, and
 * that search's completion event runs Check again so the text picks up the new count.
 */
using System.Windows.Controls;
using LorvoTia.Core.Interfaces;
using LorvoTia.Core.Helpers;

namespace SoftwareUpdate
{
    public class SoftwareUpdateBase : LorvoTia.Core.Interfaces.SmartToolBase
    {
        public static SoftwareUpdateBase Instance;
        public SoftwareUpdateBase()
        {
            Id = "SoftwareUpdateBase";
            Name = Properties.Resources.SmartToolName;
            Description = Properties.Resources.SmartToolDescription;

            IsPro = false;
            Instance = this;
            // The subscription lasts for the life of the singleton update machine, so every
            // constructed instance is refreshed when a search finishes.
            UpdaterEngine.UpdateMachine.Instance.OnCheckDone += Instance_OnCheckDone;
        }

        private void Instance_OnCheckDone(object sender)
        {
            Refresh();
        }

        public void Refresh()
        {
            StateText = Check();
        }
        /// <summary>
        /// Maps the stored count to text: 3 gives CheckResult formatted with 3, 0 gives
        /// CheckResult0, and the default -1 (no search has finished yet) gives an empty string.
        /// </summary>
        protected override string Check()
        {
            int updates = UpdaterEngine.UpdateMachine.Instance.Check();
            if (updates > 0)
            {
                return string.Format(SoftwareUpdate.Properties.Resources.CheckResult, updates);
            }
            else
            if (updates == 0)
            {
                return Properties.Resources.CheckResult0;
            }
            return "";
        }
        protected override Control CreateNewCtrl()
        {
            return new Controls.UpdateLoaderCtrl();
        }
    }
}
