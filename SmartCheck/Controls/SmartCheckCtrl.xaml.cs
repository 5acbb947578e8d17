using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using static SmartCheck.Controls.SmartCtrl;

namespace SmartCheck.Controls {
    /// <summary>
    /// Tile of one smart check on the Smart Check page: name, description, result (a details link when
    /// the check has details) and the action button; the check's events come back on the UI thread.
    /// </summary>
    public partial class SmartCheckCtrl : UserControl {
        ISmartCheck SmartCheck { get; set; }

        public event ShowDetailEventHandler ShowDetail;
        public event ISmartCheck.SmartCheckProgressChangeEventHandler ProgressChange;
        public event ISmartCheck.SmartCheckStateChangeEventHandler StateChange;

        public SmartCheckCtrl(ISmartCheck smartCheck) {
            SmartCheck = smartCheck;
            InitializeComponent();
            TxtName.Text = SmartCheck.DisplayName;
            TxtDescription.Text = SmartCheck.Description;
            // Both events are raised again with the check as sender, not the original sender,
            // because listeners cast the sender to ISmartCheck.
            SmartCheck.StateChange += (s, e) => Dispatcher.InvokeAsync(() => { Refresh(); StateChange?.Invoke(SmartCheck, e); });
            SmartCheck.ProgressChange += (s, e) => Dispatcher.InvokeAsync(() => ProgressChange?.Invoke(SmartCheck, e));
            Refresh();
        }

        void Refresh() {
            // In the Unkown state the result is plain text even when details exist. After that it
            // becomes the details link.
            bool details = SmartCheck.DetailsAvailable && SmartCheck.State != ISmartCheck.eSmartCheckState.Unkown;
            TxtResultLink.Text = details ? SmartCheck.Result : "";
            TxtResult.Text = details ? "" : SmartCheck.Result;
            BtnAction.Content = SmartCheck.BtnCaption;
            BtnAction.IsEnabled = SmartCheck.ActionAvailable;
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e) {
            SmartCheck.StartAction();
            // Refresh at once, so the button shows the started action without waiting for a state
            // event.
            Refresh();
        }

        private void LinkDetails_Click(object sender, RoutedEventArgs e) {
            UATracker.Instance?.Track_SC_Details(SmartCheck.Id);
            ShowDetail?.Invoke(SmartCheck, new ShowDetailCtrlEventArgs() { DetailCtrl = SmartCheck.DetailCtrl });
        }
    }
}
