/*
 * Hosts a caller-supplied control in the top row of its grid and enables the terminate and
 * identify buttons only while the ProcessItems collection has a selected item. SetProcesses ties
 * the button-state refresh to the collection's SelectChanged event. The same refresh also runs on
 * Loaded and after AddControl, so the buttons match the selection whichever of these happens
 * first. Both click handlers act on the current SelectedItem: identify opens a modal detail
 * dialog, and terminate asks for confirmation, ends the process and refreshes the collection.
 */
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using MessageBox = LorvoTia.Core.MessageBox;

namespace ProcessViewer.Controls
{
    /// <summary>
    /// Interaction logic for BasicInnerView.xaml
    /// </summary>
    public partial class BasicInnerView : UserControl
    {
        #region --- Members ---

        /// <summary>
        /// Null until SetProcesses runs; every use below goes through a null-conditional check, so
        /// before then the buttons stay disabled and the clicks do nothing instead of failing.
        /// </summary>
        ProcessItems Processes;

        #endregion

        public BasicInnerView()
        {
            this.InitializeComponent();

            Loaded += BasicInnerView_Loaded;
        }

        private void BasicInnerView_Loaded(object sender, RoutedEventArgs e)
        {
            BasicInnerView_OnChanged();
        }

        #region --- Public Methods ---

        public void SetProcesses(ProcessItems processes)
        {
            processes.SelectChanged += BasicInnerView_OnChanged;
            Processes = processes;
        }

        public void AddControl(Control control)
        {
            if (control != null)
            {
                MainGrid.Children.Add(control);
                Grid.SetRow(control, 0);

                // The control may be added after the view has already loaded, with no selection
                // change to follow, so the button state is re-evaluated here.
                BasicInnerView_OnChanged();
            }
        }

        #endregion

        #region --- Private Methods ---

        private void BasicInnerView_OnChanged()
        {
            // Disabled buttons are also dimmed to half opacity so their state is visible, and both
            // buttons always change together.
            if (Processes?.SelectedItem != null)
            {
                BtnTerminate.IsEnabled = true;
                BtnTerminate.Opacity = 1;

                BtnIdentifiy.IsEnabled = true;
                BtnIdentifiy.Opacity = 1;
            }
            else
            {
                BtnTerminate.IsEnabled = false;
                BtnTerminate.Opacity = 0.5;

                BtnIdentifiy.IsEnabled = false;
                BtnIdentifiy.Opacity = 0.5;
            }
        }

        private void BtnIdentifiy_Click(object sender, RoutedEventArgs e)
        {
            if (Processes?.SelectedItem != null)
            {
                var processItemCtrl = new ProcessItemCtrl(Processes.SelectedItem);
                // Opens the detail control in a modal dialog titled with the process Name; the
                // numeric and boolean arguments are passed to Dialogs.ShowModal unchanged.
                Dialogs.ShowModal(processItemCtrl, Processes.SelectedItem.Name, 0.8, 0.5, true);
            }
        }

        private void BtnTerminate_Click(object sender, RoutedEventArgs e)
        {
            if (Processes?.SelectedItem != null)
            {
                var headline = string.Format(ProcessViewer.Properties.Resources.TerminateConfirmationHeadline, Processes.SelectedItem.Name);
                var result = MessageBox.WorkingThreadShowConfirmation(ProcessViewer.Properties.Resources.TerminatenConfirmation, headline, false);
                // Any result other than OK leaves the process running; after OK the collection is
                // refreshed so it reflects the terminated process.
                if (result == MessageBoxResult.OK)
                {
                    Processes.SelectedItem.Terminate();
                    Processes.Refresh();
                }
            }
        }

        #endregion
    }
}
