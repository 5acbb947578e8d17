/*
 * Wraps a BasicInnerView and forwards control changes to it. On its first Loaded event while the
 * protector reports a sale, it moves itself 10 units down. It also offers Next and Back calls that
 * step the state manager on the UI thread and then redraw the inner view's buttons.
 */
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Controls;

namespace DuplicateFinder.Controls
{
    public partial class BasicOuterView : UserControl
    {
        /// <summary>
        /// Keeps the 10-unit shift from piling up when Loaded fires again, for example after the
        /// view is re-attached.
        /// </summary>
        bool marginChanged = false;

        public BasicOuterView(Control control)
        {
            InitializeComponent();
            InnerView.AddControl(control);
            Loaded += BasicOuterView_Loaded;
        }

        private void BasicOuterView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!marginChanged && SmartProtect.Protector.Instance.IsOnSale)
            {
                Thickness t = Margin;
                t.Top += 10;
                Margin = t;
                marginChanged = true;
            }
        }

        public void ResetControl()
        {
            InnerView.ResetControl();
        }
        public void AddControl(Control control)
        {
            InnerView.AddControl(control);
        }

        private void Next()
        {
            DuplicateFinderStateManager.Instance.Next();
            InnerView.RefreshBtnText();
        }

        private delegate void Delegate_Next();
        /// <summary>
        /// Queues Next on the dispatcher, so callers on other threads can advance the state safely
        /// for the UI.
        /// </summary>
        public void Dispatched_Next()
        {
            Dispatcher.BeginInvoke(new Delegate_Next(Next));
        }

        private void Back()
        {
            DuplicateFinderStateManager.Instance.Back();
            InnerView.RefreshBtnText();
        }

        public void Dispatched_Back()
        {
            // Reuses Delegate_Next because Back has the same empty signature.
            Dispatcher.BeginInvoke(new Delegate_Next(Back));
        }
    }

}
