/*
 * Registers the uninstall tool with its host base class. The constructor publishes itself in a
 * static field so the views can call Refresh, which sets the state text from the formatted product
 * count. CreateNewCtrl supplies the loader control.
 */
using System.Windows.Controls;
using LorvoTia.Core.Interfaces;
using UninstallWizard.Controls;
using UninstallWizard.Properties;

namespace UninstallWizard
{
    public class UninstallWizardBase : SmartToolBase
    {
        /// <summary>
        /// Each construction overwrites this; views check it for null before refreshing.
        /// </summary>
        public static UninstallWizardBase Instance = null;

        public UninstallWizardBase()
        {
            Id = "UninstallWizardBase";
            Name = Resources.SmartToolName;
            Description = Resources.SmartToolDescription;
            IsPro = false;

            UninstallWizardBase.Instance = this;
        }

        public void Refresh()
        {
            StateText = Check();
        }

        protected override string Check()
        {
            return string.Format(Resources.CheckResult, UninstallProduct.CountOfProducts());
        }

        protected override Control CreateNewCtrl()
        {
            return new UninstallLoaderCtrl();
        }

    }
}
