using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using LorvoTia.Manager;
using SmartCheck.Controls;

namespace LorvoTia.Controls
{
    /// <summary>
    /// Menu of the Smart Check page and the smart tools; the page shown at start is the Smart Check page.
    /// </summary>
    public partial class SmartToolsMenu : UserControl
    {
        public class ShowSmartToolEventArgs : EventArgs
        {
            public Control Ctrl { get; set; }
            public bool IsProTool { get; set; }
        }

        public event EventHandler<ShowSmartToolEventArgs> ShowSmartTool;

        /// <summary>
        /// One menu line: the Smart Check page (Tool null) or a smart tool.
        /// </summary>
        public class Entry : INotifyPropertyChanged
        {
            public ISmartTool Tool { get; set; }
            public string Id { get; set; }
            public string Name { get; set; }
            public bool IsPro { get; set; }
            public string StateText { get { return Tool?.StateText; } }
            public bool WarnState { get { return Tool != null && Tool.WarnState; } }
            /// <summary>
            /// The Smart Check entry has a PageCtrl and no Tool, and tool entries have a Tool and
            /// no PageCtrl, so PageCtrl wins when it is set.
            /// </summary>
            public Control Ctrl { get { return PageCtrl ?? Tool.Ctrl; } }
            public Control PageCtrl { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Tells bindings to re-read the two properties that come from Tool.
            /// </summary>
            public void Refresh()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StateText)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WarnState)));
            }
        }

        Entry _current;

        public SmartToolsMenu()
        {
            InitializeComponent();
            Loaded += SmartToolsMenu_Loaded;
        }

        void SmartToolsMenu_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs only once. Loaded fires again whenever the control is re-added to the tree, and
            // that would build the list a second time.
            Loaded -= SmartToolsMenu_Loaded;

            SmartCtrl smartCtrl = new SmartCtrl();
            SmartManager.Instance.SmartChecks.ForEach(smartCtrl.AddSmartCheck);
            SmartManager.Instance.SmartModes.ForEach(smartCtrl.AddSmartMode);
            ToolList.Items.Add(new Entry() { Id = "SmartCheck", Name = SmartCheck.Properties.Resources.SmartCheckName, PageCtrl = smartCtrl });

            foreach (ISmartTool smartTool in SmartManager.Instance.SmartTools)
            {
                Entry entry = new Entry() { Tool = smartTool, Id = smartTool.Id, Name = smartTool.Name, IsPro = smartTool.IsPro };
                // The refresh is posted through the dispatcher, so the bindings update on the UI
                // thread whatever thread raises StateChange.
                smartTool.StateChange += (s, args) => Dispatcher.InvokeAsync(entry.Refresh);
                ToolList.Items.Add(entry);
            }
            // Select is handed over only after every entry is in the list, so any tool Id can be
            // found.
            SmartManager.Instance.Init(Select);

            // after every Loaded handler, so that MainWindow listens to ShowSmartTool
            Dispatcher.InvokeAsync(() => ToolList.SelectedIndex = 0, DispatcherPriority.Background);
        }

        /// <summary>
        /// Shows the tool with this Id (Dialogs.OpenSmartTool, WindowManager.ShowWindow).
        /// </summary>
        public void Select(string id)
        {
            // An unknown id leaves the selection as it is.
            Entry entry = ToolList.Items.Cast<Entry>().FirstOrDefault(item => item.Id == id);
            if (entry != null)
                ToolList.SelectedItem = entry;
        }

        private void ToolList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Entry entry = ToolList.SelectedItem as Entry;
            // Re-selecting the current entry does nothing, so Leave/Open are not tracked twice.
            if (entry == null || entry == _current)
                return;

            // Leave for the previous entry is tracked before Open for the new one.
            if (_current != null)
                UATracker.Instance?.Track_ST_Leave(_current.Id);
            _current = entry;
            UATracker.Instance?.Track_ST_Open(entry.Id);

            Logger.Instance.Info("ShowSmartTool " + entry.Id);
            ShowSmartTool?.Invoke(this, new ShowSmartToolEventArgs() { Ctrl = entry.Ctrl, IsProTool = entry.IsPro });
        }
    }
}
