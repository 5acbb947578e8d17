/*
 * Shows the media files of one partition at a time, with a button per partition, four type toggles
 * and a minimum-size slider that filter the list. Refresh is the hub: if the current partition has
 * been checked, it filters and sorts its files by size on a task and fills the list on the UI
 * thread. Otherwise it shows a progress bar and starts the partition's check with callbacks for
 * progress, cancellation and completion. Completion calls Refresh again through the dispatcher,
 * and switching partitions cancels a running check before resetting the filters. TypeFilter,
 * minSize and currentPartitionIndex are the state every refresh reads.
 */
namespace MediaFilesManager.Controls {
    using MediaFilesManager.Properties;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.IO;
    using LorvoTia.Core;
    using LorvoTia.Core.Helpers;
    using SmartProtect;
    using Colors = LorvoTia.Core.Colors;
    using Fonts = LorvoTia.Core.Fonts;

    /// <summary>
    /// Interaction logic for MediaFilesManagerCtrl.xaml
    /// </summary>
    public partial class MediaFilesManagerCtrl : UserControl {
        public MediaFilesManagerCore MFMC { get; private set; }
        /// <summary>
        /// Holds the buttons in partition order, so each button's Index matches its position in
        /// MFMC.Partitions and in this list.
        /// </summary>
        private List<PartitionBtn> _partitionButtons = new List<PartitionBtn>();

        /// <summary>
        /// Index into MFMC.Partitions of the partition being shown; starting at 0 makes the first
        /// partition's button the pressed one at construction.
        /// </summary>
        private int currentPartitionIndex = 0;
        private BasicInnerView InnerViewParent;
        /// <summary>
        /// Colors and label brushes applied by SetButtonState to the type filter buttons; the hover
        /// color doubles as the default color of an active filter.
        /// </summary>
        private Color btnColorDefault = Colors.GreyLight;
        private Color btnColorHover = Colors.Green;
        private Brush btnLabelForeground = Brushs.GreyDark;
        private Brush btnLabelForegroundHover = Brushs.GreyLight;
        /// <summary>
        /// Whether each media type is shown; the constructor adds all four keys, and everything
        /// else only reassigns them.
        /// </summary>
        private Dictionary<MediaFile.MediaFileType, bool> TypeFilter = new Dictionary<MediaFile.MediaFileType, bool>();
        /// <summary>
        /// Smallest file size in bytes that FilterFiles lets through, kept in step with SizeSlider.
        /// </summary>
        private long minSize = MediaFilesManagerCore.MinSize;

        public MediaFilesManagerCtrl(MediaFilesManagerCore mfmc) {
            MFMC = mfmc;
            InitializeComponent();
            // The slider spans MinSize to a hundred times MinSize, so the smallest selectable
            // filter is the default one.
            SizeSlider.Minimum = minSize;
            SizeSlider.Maximum = minSize * 100;
            this.Loaded += MediaFilesManagerCtrl_Loaded;

            // Adds one auto-width grid column per partition and puts that partition's button in
            // the column just added, so buttons line up left to right in partition order.
            for (int i = 0; i < mfmc.Partitions.Count; i++) {
                ColumnDefinition columnDef = new ColumnDefinition();
                columnDef.Width = GridLength.Auto;
                MenuBtnGrid.ColumnDefinitions.Add(columnDef);

                PartitionBtn btn = new PartitionBtn(mfmc.Partitions[i], i);
                btn.Click += PartitionBtn_Click;
                btn.Margin = new Thickness(5, 0, 5, 0);

                MenuBtnGrid.Children.Add(btn);

                Grid.SetColumn(btn, MenuBtnGrid.ColumnDefinitions.Count - 1);

                _partitionButtons.Add(btn);
            }

            // Every type starts visible; these keys must exist before any click handler or
            // FilterFiles indexes the dictionary.
            TypeFilter.Add(MediaFile.MediaFileType.Audio, true);
            TypeFilter.Add(MediaFile.MediaFileType.Video, true);
            TypeFilter.Add(MediaFile.MediaFileType.Image, true);
            TypeFilter.Add(MediaFile.MediaFileType.Iso, true);

            // Marks only the button at index 0 as pressed; no Refresh runs here, so nothing is
            // listed until SetBasicInnerViewParentCtrl or a partition switch.
            RefreshPartitionsButtons();
        }

        /// <summary>
        /// Sets Pressed on each button to whether it is the current one, which also restyles it
        /// through the PartitionBtn setter.
        /// </summary>
        private void RefreshPartitionsButtons() {
            foreach (var button in _partitionButtons) {
                button.Pressed = currentPartitionIndex == button.Index;
            }
        }

        /// <summary>
        /// PartitionBtn raises Click only while unpressed; the index check here also keeps a
        /// repeated click from restarting the view.
        /// </summary>
        private void PartitionBtn_Click(object sender, RoutedEventArgs e) {
            PartitionBtn button = sender as PartitionBtn;
            if (button != null) {
                int index = button.Index;
                if (currentPartitionIndex != index) {
                    SetCurrentPartitionIndex(button.Index);
                    RefreshPartitionsButtons();
                }
            }
        }

        /// <summary>
        /// Stores the view that receives the filtered file list, then runs the first refresh with
        /// default filters, so results reach the parent from this point on.
        /// </summary>
        public void SetBasicInnerViewParentCtrl(BasicInnerView parent) {

            InnerViewParent = parent;
            ResetFilters();
            Refresh();
        }

        /// <summary>
        /// Reapplies the filter button styles once the control is loaded, matching TypeFilter and
        /// the current hover state.
        /// </summary>
        private void MediaFilesManagerCtrl_Loaded(object sender, RoutedEventArgs e) {
            SetButtonState(BtnVideo, LabelVideo, MediaFile.MediaFileType.Video);
            SetButtonState(BtnAudio, LabelAudio, MediaFile.MediaFileType.Audio);
            SetButtonState(BtnPhoto, LabelPhoto, MediaFile.MediaFileType.Image);
            SetButtonState(BtnIso, LabelIso, MediaFile.MediaFileType.Iso);
        }

        /// <summary>
        /// Before switching, sets _cancel and polls every 25 ms until the old partition reports
        /// IsChecking false; the calling thread is blocked until the check notices IsCanceled.
        /// </summary>
        public void SetCurrentPartitionIndex(int Index) {
            if (currentPartitionIndex >= 0) {
                while (MFMC.Partitions[currentPartitionIndex].IsChecking) {
                    _cancel = true;
                    System.Threading.Thread.Sleep(25);
                }
            }
            // Clears the progress bar so text from the old partition's check is not left showing.
            UpdateProgress(0, "");
            currentPartitionIndex = Index;
            // Each partition starts with all types shown and the minimum size, then Refresh either
            // lists its files or starts its check.
            ResetFilters();

            Refresh();
        }

        public void ResetFilters() {

            // Restores every type to visible and the size filter to MinSize, updating the slider
            // and its text to match.
            TypeFilter[MediaFile.MediaFileType.Audio] = true;
            TypeFilter[MediaFile.MediaFileType.Video] = true;
            TypeFilter[MediaFile.MediaFileType.Image] = true;
            TypeFilter[MediaFile.MediaFileType.Iso] = true;

            minSize = MediaFilesManagerCore.MinSize;
            SizeSlider.Value = minSize;
            MinSizeText.Text = Globals.SizeInBytesToString((ulong)minSize, true);

            // Restyles the four filter buttons so they show the reset state.
            SetButtonState(BtnVideo, LabelVideo, MediaFile.MediaFileType.Video);
            SetButtonState(BtnAudio, LabelAudio, MediaFile.MediaFileType.Audio);
            SetButtonState(BtnPhoto, LabelPhoto, MediaFile.MediaFileType.Image);
            SetButtonState(BtnIso, LabelIso, MediaFile.MediaFileType.Iso);              
        }

        #region Progress

        private delegate void SetProgressDelegate(double progress, string progressText);

        /// <summary>
        /// Shortens paths longer than 30 characters to the first 3, an ellipsis and the last 22, so
        /// a 40-character path becomes 28 characters.
        /// </summary>
        private void UpdateProgress(double progress, String path) {
            if (path.Length > 30) {
                path = path.Substring(0, 3) + "..." + path.Substring(path.Length - 22, 22);
            }

            PbProgress.SetProgressDispatched(progress, path, false);
        }

        /// <summary>
        /// Progress callback given to StartCheck; posts UpdateProgress to this control's dispatcher
        /// without waiting, so it can be called from a thread other than the UI thread.
        /// </summary>
        private void SetProgress(double progress, String currentPath) {
            this.Dispatcher.BeginInvoke(new SetProgressDelegate(UpdateProgress), new object[] { progress, currentPath });
        }

        private delegate void RefreshDelegate();
        /// <summary>
        /// Completion callback given to StartCheck; queues Refresh on the UI thread, where
        /// IsChecked is read again to pick the listing branch.
        /// </summary>
        private void CheckDone() {
            this.Dispatcher.BeginInvoke(new RefreshDelegate(Refresh), new object[] { });
        }
        #endregion Progress

        /// <summary>
        /// Removes each file from the current partition's list first and then deletes it from disk;
        /// a failed delete is only logged, so the file stays out of the list. Files not in the
        /// current partition are skipped, and one Refresh runs at the end.
        /// </summary>
        public void DeleteFiles(IEnumerable<MediaFile> files) {
            foreach ( var file in files) {
                if (MFMC.Partitions[currentPartitionIndex].Files.Contains(file)) {
                    MFMC.Partitions[currentPartitionIndex].Files.Remove(file);
                    try {
                        File.Delete(file.FullPath);
                    } catch (Exception ex) {
                        Logger.Instance.Exception(ex, "MediaFilesManager DeleteFiles");
                    }
                }
            }
            Refresh();
        }    

        #region Filter

        /// <summary>
        /// Active filter: green in both states, and hovering dims it to 0.3 with the dark label.
        /// Inactive: grey with green on hover, dimmed to 0.7 with the light label when hovered. No
        /// caller passes Partition, so with its default of -1 only TypeFilter decides the branch.
        /// </summary>
        private void SetButtonState(LorvoTia.Core.Controls.EasyColorBtn button, Label label, MediaFile.MediaFileType mediaFileType, int Partition = -1) {
            button.Opacity = 1;

            if (TypeFilter[mediaFileType] || currentPartitionIndex == Partition) {
                button.ColorDefault = btnColorHover;
                button.ColorHover = btnColorHover;

                if (button.IsHover) {
                    button.Opacity = 0.3;
                    label.Foreground = btnLabelForeground;
                } else {
                    label.Foreground = btnLabelForegroundHover;
                }
            } else {
                button.ColorDefault = btnColorDefault;
                button.ColorHover = btnColorHover;

                if (button.IsHover) {
                    button.Opacity = 0.7;
                    label.Foreground = btnLabelForegroundHover;
                } else {
                    label.Foreground = btnLabelForeground;
                }
            }

        }

        /// <summary>
        /// Keeps a file when its type is enabled and its size is at least minSize; m.Type must be
        /// one of the four dictionary keys, since the indexer throws for a missing key.
        /// </summary>
        private bool FilterFiles(MediaFile m) {
            return TypeFilter[m.Type] && m.Size >= minSize;
        }

        /// <summary>
        /// Each type button flips its flag, restyles itself and refreshes the list.
        /// </summary>
        private void BtnVideo_Click(object sender, RoutedEventArgs e) {
            TypeFilter[MediaFile.MediaFileType.Video] = !TypeFilter[MediaFile.MediaFileType.Video];
            SetButtonState(BtnVideo, LabelVideo, MediaFile.MediaFileType.Video);
            Refresh();
        }

        private void BtnAudio_Click(object sender, RoutedEventArgs e) {
            TypeFilter[MediaFile.MediaFileType.Audio] = !TypeFilter[MediaFile.MediaFileType.Audio];
            SetButtonState(BtnAudio, LabelAudio, MediaFile.MediaFileType.Audio);
            Refresh();
        }

        private void BtnPhoto_Click(object sender, RoutedEventArgs e) {
            TypeFilter[MediaFile.MediaFileType.Image] = !TypeFilter[MediaFile.MediaFileType.Image];
            SetButtonState(BtnPhoto, LabelPhoto, MediaFile.MediaFileType.Image);
            Refresh();
        }

        private void BtnIso_Click(object sender, RoutedEventArgs e) {
            TypeFilter[MediaFile.MediaFileType.Iso] = !TypeFilter[MediaFile.MediaFileType.Iso];
            SetButtonState(BtnIso, LabelIso, MediaFile.MediaFileType.Iso);
            Refresh();
        }

        /// <summary>
        /// Sets the size filter from the slider; the tooltip shows the value in whole mebibytes by
        /// integer division, so 5,242,880 bytes reads as 5.
        /// </summary>
        private void SizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            minSize = (long)e.NewValue;
            MinSizeText.Text = Globals.SizeInBytesToString((ulong)e.NewValue, true);
            SizeSlider.ToolTip = string.Format(Properties.Resources.UISizeSlider, (long)e.NewValue / 1048576);
            Refresh();
        }

        /// <summary>
        /// Hover handlers only restyle, since SetButtonState reads the button's IsHover.
        /// </summary>
        private void BtnVideo_HoverChange(object sender, RoutedEventArgs e) {
            SetButtonState(BtnVideo, LabelVideo, MediaFile.MediaFileType.Video);
        }

        private void BtnAudio_HoverChange(object sender, RoutedEventArgs e) {
            SetButtonState(BtnAudio, LabelAudio, MediaFile.MediaFileType.Audio);
        }

        private void BtnPhoto_HoverChange(object sender, RoutedEventArgs e) {
            SetButtonState(BtnPhoto, LabelPhoto, MediaFile.MediaFileType.Image);
        }

        private void BtnIso_HoverChange(object sender, RoutedEventArgs e) {
            SetButtonState(BtnIso, LabelIso, MediaFile.MediaFileType.Iso);
        }
        #endregion Filter

        #region Refresh

        /// <summary>
        /// Set to stop a running check and read through IsCanceled; volatile so a write on one
        /// thread is seen by a read on another.
        /// </summary>
        private volatile bool _cancel = false;
        /// <summary>
        /// Two branches keyed on IsChecked: a checked partition is filtered and shown, and an
        /// unchecked one starts its check, whose completion calls Refresh again.
        /// </summary>
        private void Refresh() {
            var smartProtect = SmartProtect.Protector.Instance.State;
            if (MFMC.Partitions[currentPartitionIndex].IsChecked ) {
                PbProgress.Visibility = Visibility.Hidden;
                ItemList.Visibility = Visibility.Visible;

                // Saves the window cursor so it can be restored after the list is filled, and
                // disables this control while the filter runs.
                var cursor = Application.Current.MainWindow.Cursor;
                Application.Current.MainWindow.Cursor = Cursors.Wait;
                Application.Current.MainWindow.ForceCursor = true;
                this.IsEnabled = false;
                Task.Factory.StartNew(
                    () => {
                        // currentFiles is a deferred query, so filtering and sorting against
                        // TypeFilter and minSize happen when it is enumerated, through Count() and
                        // the list binding in the dispatcher callback.
                        var currentFiles = MFMC.Partitions[currentPartitionIndex].Files
                            .Where(m => FilterFiles(m))
                            .OrderByDescending(m => m.Size);

                        this.Dispatcher.BeginInvoke((Action)(() => {
                            this.IsEnabled = true;
                            InnerViewParent?.SetCurrentFiles(currentFiles);

                            // An empty result hides the list and shows a message naming the
                            // partition; otherwise the headline and the list with its new items
                            // source are shown.
                            if (currentFiles.Count() == 0) {
                                ItemList.Visibility = Visibility.Hidden;
                            
                                TxtNoFiles.Text = string.Format(Properties.Resources.NoFiles, MFMC.Partitions[currentPartitionIndex].Name);
                                TxtNoFiles.Visibility = Visibility.Visible;
                            } else {
                                ItemHeadline.Visibility = Visibility.Visible;
                                TxtNoFiles.Visibility = Visibility.Hidden;
                                ItemList.Visibility = Visibility.Visible;
                                ItemList.ItemsSource = currentFiles;
                                ItemList.Items.Refresh();
                            }
                            Application.Current.MainWindow.Cursor = cursor;
                            Application.Current.MainWindow.ForceCursor = false;

                        }));

                    });
            } else {
                // Clears any earlier cancel request so the new check is not stopped at once, and
                // clears the parent's files while the progress bar is shown.
                _cancel = false;
                InnerViewParent?.SetCurrentFiles(null);
                ItemHeadline.Visibility = Visibility.Hidden;
                ItemList.Visibility = Visibility.Hidden;
                TxtNoFiles.Visibility = Visibility.Hidden;
                PbProgress.Visibility = Visibility.Visible;

                // Hands the check its completion, cancellation and progress callbacks.
                MFMC.Partitions[currentPartitionIndex].StartCheck(CheckDone, IsCanceled, SetProgress);
            }
        }

        /// <summary>
        /// Polled by the running check through the callback passed to StartCheck.
        /// </summary>
        private bool IsCanceled() {
            return _cancel;
        }
        #endregion Refresh

    }
}
