/*
 * Hosts the media files control and drives its delete button from the current selection.
 * AddControl places the control in row 0 of the grid and registers this view with it.
 * SetCurrentFiles takes the files being listed and subscribes File_SelectChanged on each one, so
 * every selection change re-evaluates the button. The button is enabled only while at least one
 * file is selected, and a lock image marks it while the protector is not unlocked. Btn_Click
 * unlocks if needed, asks for confirmation and passes the selected files to the control for
 * deletion.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Properties = MediaFilesManager.Properties;

namespace MediaFilesManager.Controls
{
    /// <summary>
    /// Interaction logic for BasicInnerView.xaml
    /// </summary>
    public partial class BasicInnerView : UserControl
    {
        MediaFilesManagerCtrl mfmControl;
        /// <summary>
        /// Files currently listed. This is null until SetCurrentFiles is called, and the button
        /// stays disabled while it is null.
        /// </summary>
        IOrderedEnumerable<MediaFile> CurrentFiles;

        /// <summary>
        /// Starts in the no-selection state: the back button is disabled, it and its caption are at
        /// half opacity, and the lock image is hidden.
        /// </summary>
        public BasicInnerView()
        {
            InitializeComponent();
            ImgLock.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(LorvoTia.Core.Helpers.Globals.AbsoluteResourcesDirectory, "lock.png")));
            BtnBack.IsEnabled = false;
            BtnBack.Opacity = 0.5;
            BtnCaption.Opacity = 0.5;
            ImgLock.Visibility = Visibility.Hidden;
        }

        public void AddControl(MediaFilesManagerCtrl control)
        {
            this.mfmControl = control;
            this.mfmControl.SetBasicInnerViewParentCtrl(this);
            this.MainGrid.Children.Add(this.mfmControl);
            Grid.SetRow(this.mfmControl, 0);
        }

        public void SetCurrentFiles(IOrderedEnumerable<MediaFile> files)
        {
            this.CurrentFiles = files;
            // The button is disabled when there is no list or no listed file is selected.
            // Otherwise it is enabled, and the lock is shown only while the protector is not
            // unlocked.
            if (CurrentFiles == null || CurrentFiles.FirstOrDefault<MediaFile>(m => m.IsSelected == true) == null)
            {
                BtnBack.IsEnabled = false;
                BtnBack.Opacity = 0.5;
                BtnCaption.Opacity = 0.5;
                ImgLock.Visibility = Visibility.Hidden;
            }
            else
            {
                BtnBack.IsEnabled = true;
                BtnBack.Opacity = 1;
                BtnCaption.Opacity = 1;
                if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
                {
                    ImgLock.Visibility = Visibility.Visible;
                }
            }

            if (CurrentFiles != null)
            {
                // SetSelectChangedListener replaces any previous listener, so each file reports
                // only to this view and calling this again with the same files does not stack
                // handlers.
                foreach (var f in CurrentFiles)
                {
                    f.SetSelectChangedListener(this.File_SelectChanged);
                }
            }
        }

        /// <summary>
        /// Runs on every IsSelected assignment of any listed file and repeats the same enable and
        /// lock evaluation as SetCurrentFiles.
        /// </summary>
        private void File_SelectChanged()
        {
            if (CurrentFiles == null || CurrentFiles.FirstOrDefault<MediaFile>(m => m.IsSelected == true) == null)
            {
                this.BtnBack.IsEnabled = false;
                this.BtnBack.Opacity = 0.5;
                this.BtnCaption.Opacity = 0.5;
                ImgLock.Visibility = Visibility.Hidden;
            }
            else
            {
                this.BtnBack.IsEnabled = true;
                this.BtnBack.Opacity = 1;
                this.BtnCaption.Opacity = 1;
                if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
                {
                    ImgLock.Visibility = Visibility.Visible;
                }
            }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentFiles != null)
            {
                // This is a deferred LINQ query, so each Count() and the later DeleteFiles call
                // read IsSelected at that moment rather than using a snapshot.
                var fileToRemove = CurrentFiles.Where(m => m.IsSelected == true);
                if (fileToRemove.Count() > 0)
                {
                    if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
                    {
                        // Lets the user unlock. The state is read again afterwards, and the
                        // deletion is abandoned if it is still locked.
                        LorvoTia.Core.UnlockableWindow.ClickUnlock();
                        if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
                        {
                            return;
                        }
                        ImgLock.Visibility = Visibility.Hidden;
                    }

                    // Uses the singular message for one file. For more, UIConfirmation is
                    // formatted with the count; three selected files fill its placeholder with 3.
                    var ConfirmationMsg = Properties.Resources.UIConfirmationOne;
                    if (fileToRemove.Count() > 1)
                    {
                        ConfirmationMsg = String.Format(Properties.Resources.UIConfirmation, fileToRemove.Count());
                    }

                    // Nothing is deleted unless the confirmation returns OK.
                    if (LorvoTia.Core.MessageBox.WorkingThreadShowConfirmation(ConfirmationMsg, Properties.Resources.SmartToolName) == MessageBoxResult.OK)
                    {
                        this.mfmControl.DeleteFiles(fileToRemove);
                        LorvoTia.Core.Firework.Fire();
                    }
                }
            }
        }
    }
}
