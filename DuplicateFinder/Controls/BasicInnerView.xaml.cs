/*
 * Hosts one inner control in row 0 of MainGrid, above an action button and a restart button. The
 * button's text, enabled state, opacity and lock icon follow the current
 * DuplicateFinderStateManager state. A click on the action button picks a folder and starts the
 * scan, cancels a running step, or passes a lock check and moves on from the results. Each path
 * through the click handler that finishes re-reads the state with RefreshBtnText. The state
 * manager's IsNextPossibleChanged event is routed through the dispatcher, so the refresh always
 * runs on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core;
using LorvoTia.Core.Controls;

namespace DuplicateFinder.Controls
{
    public partial class BasicInnerView : UserControl
    {
        /// <summary>
        /// Only the most recently added control is tracked, so ResetControl can remove that one
        /// alone.
        /// </summary>
        Control innerControl;
        public BasicInnerView()
        {
            InitializeComponent();
            // The lock image is loaded from an absolute path under the shared resources directory;
            // it stays hidden until RefreshBtnText shows it in ResultView.
            ImgLock.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(LorvoTia.Core.Helpers.Globals.AbsoluteResourcesDirectory, "lock.png")));
            // The starting look matches the Init case of RefreshBtnText.
            GridBtn.Opacity = 1;
            BtnAction.IsEnabled = true;
            TextBtnAction.Text = Properties.Resources.BtnOpen;
            // The handler queues the refresh on this control's dispatcher, so the event may be
            // raised from any thread.
            DuplicateFinderStateManager.Instance.IsNextPossibleChanged += RefreshBtnTextDispatched;
        }

        /// <summary>
        /// Removes the hosted control from the grid but keeps the reference, then redraws the
        /// buttons for the current state.
        /// </summary>
        public void ResetControl()
        {
            if (innerControl != null)
            {
                MainGrid.Children.Remove(innerControl);
            }
            RefreshBtnText();
        }
        
        /// <summary>
        /// A control already in the grid is not removed here, so call ResetControl first or both
        /// will share row 0.
        /// </summary>
        public void AddControl(Control control)
        {
            innerControl = control;
            MainGrid.Children.Add(innerControl);
            Grid.SetRow(innerControl, 0);
        }
        private delegate void Delegate_RefreshBtnText();
        public void RefreshBtnTextDispatched()
        {
            // BeginInvoke returns at once; the refresh runs later on the UI thread.
            Dispatcher.BeginInvoke(new Delegate_RefreshBtnText(RefreshBtnText));
        }
        public void RefreshBtnText()
        {
            // The icon is hidden first, so only the locked ResultView branch below can show it
            // again.
            ImgLock.Visibility = Visibility.Collapsed;
            switch (DuplicateFinderStateManager.Instance.State)
            {
                case DuplicateFinderStateManager.DuplicateFinderState.Init:
                    GridBtn.Opacity = 1;
                    GridBtnAction.Opacity = 1;
                    BtnAction.IsEnabled = true;
                    TextBtnAction.Text = Properties.Resources.BtnOpen;
                    GridBtnRestart.Visibility = Visibility.Collapsed;
                    return;
                case DuplicateFinderStateManager.DuplicateFinderState.Checking:
                    GridBtn.Opacity = 1;
                    GridBtnAction.Opacity = 1;
                    BtnAction.IsEnabled = true;
                    TextBtnAction.Text = Properties.Resources.BtnCancel;
                    GridBtnRestart.Visibility = Visibility.Collapsed;
                    return;
                case DuplicateFinderStateManager.DuplicateFinderState.ResultView:
                    GridBtn.Opacity = 1;
                    // The delete button is enabled only when the state manager reports a next step
                    // is possible. While the protector is not Unlocked the button stays clickable
                    // and shows the lock, so a click can start the unlock.
                    if (DuplicateFinderStateManager.Instance.IsNextPossible())
                    {
                        GridBtnAction.Opacity = 1;
                        BtnAction.IsEnabled = true;
                        if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
                        {
                            ImgLock.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // With nothing to delete, the button is dimmed to 0.7 and disabled.
                        GridBtnAction.Opacity = 0.7;
                        BtnAction.IsEnabled = false;
                    }
                    TextBtnAction.Text = Properties.Resources.BtnDelete;
                    GridBtnRestart.Visibility = Visibility.Visible;
                    return;
                case DuplicateFinderStateManager.DuplicateFinderState.Cleaning:
                    GridBtn.Opacity = 1;
                    GridBtnAction.Opacity = 1;
                    BtnAction.IsEnabled = true;
                    TextBtnAction.Text = Properties.Resources.BtnCancel;
                    GridBtnRestart.Visibility = Visibility.Collapsed;
                    return;
                case DuplicateFinderStateManager.DuplicateFinderState.Done:
                    GridBtn.Opacity = 1;
                    GridBtnAction.Opacity = 1;
                    BtnAction.IsEnabled = true;
                    TextBtnAction.Text = Properties.Resources.BtnOpen;
                    GridBtnRestart.Visibility = Visibility.Collapsed;
                    return;
                // An unlisted state leaves the buttons as they are.
                default:
                    return;
            }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            SmartProtect.Protector.eProtectState lockStatus = SmartProtect.Protector.Instance.State;
            switch (DuplicateFinderStateManager.Instance.State)
            {
                case DuplicateFinderStateManager.DuplicateFinderState.Init:
                case DuplicateFinderStateManager.DuplicateFinderState.Done:
                    // The picker opens at My Pictures. Any result other than Closed stores the
                    // selected folder before Next is called, so the scan starts with that folder.
                    if (Helpers.FolderPicker.ShowDialog(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)) != Helpers.FolderPicker.FolderPickerResult.Closed) //NotAllowed: the scan reports ResultForbidden
                    {
                        DuplicateFinderStateManager.Instance.SetFolder(Helpers.FolderPicker.GetSelectedFolder());
                        DuplicateFinderStateManager.Instance.Next();
                    }
                    break;
                case DuplicateFinderStateManager.DuplicateFinderState.Checking:
                    DuplicateFinderStateManager.Instance.Cancel();
                    break;
                case DuplicateFinderStateManager.DuplicateFinderState.ResultView:
                    // The unlock dialog runs first and the state is read again. If it is still
                    // locked, the method returns before Next and before RefreshBtnText, so nothing
                    // changes.
                    if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
                    {
                        UnlockableWindow.ClickUnlock();
                        if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
                        {
                            return;
                        }
                        ImgLock.Visibility = Visibility.Collapsed;
                    }
                    DuplicateFinderStateManager.Instance.Next();
                    break;
                case DuplicateFinderStateManager.DuplicateFinderState.Cleaning:
                    DuplicateFinderStateManager.Instance.Cancel();
                    break;
                default:
                    break;
            }

            // Redraws after the state change the click caused.
            RefreshBtnText();
        }

        /// <summary>
        /// Restarts the state manager and redraws at once, without the dispatcher.
        /// </summary>
        private void BtnRestart_Click(object sender, RoutedEventArgs e)
        {
            DuplicateFinderStateManager.Instance.Restart();
            RefreshBtnText();
        }
    }
}
