using System.Diagnostics;
using System.Windows.Controls;
using LorvoTia.Core.Interfaces;
using ProcessViewer.Controls;
using ProcessViewer.Properties;

namespace ProcessViewer
{
    public class ProcessViewerBase : SmartToolBase
    {
        public ProcessViewerBase()
        {
            Id = "ProcessViewerBase";
            Name = Resources.SmartToolName;
            Description = Resources.SmartToolDescription;
            IsPro = false;
        }

        protected override string Check()
        {
            // Counts the processes running at the moment of the check, read fresh on every call.
            return string.Format(Resources.CheckResult, Process.GetProcesses().Length);
        }

        protected override Control CreateNewCtrl()
        {
            var processItems = new ProcessItems();
            // Both views get the same ProcessItems instance, so they work on one collection.
            return new BasicOuterView(new ProcessListView(processItems), processItems);
        }
    }
}
