/*
 * Shows a list of duplicates and lets the user filter it by file type with toggle buttons for
 * video, audio and pictures. A dictionary of per-type flags holds the filter state. Clicking a
 * button flips its flag, repaints the button through SetButtonState and calls Refresh, which
 * rebinds the list to the matching items. Hover handlers only repaint, so a button's look depends
 * on both its flag and the pointer. The Other type starts hidden and has no button.
 */
using DuplicateFinder.FileSystem;
using DuplicateFinder.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LorvoTia.Core;
using LorvoTia.Core.Controls;

namespace DuplicateFinder.Controls
{
    public partial class ResultView : UserControl
    {
        private ObservableCollection<Duplicate> Duplicates;
        /// <summary>
        /// Maps each file type to whether its duplicates are shown; FilterFiles indexes it
        /// directly, so a Duplicate whose type is not a key here makes filtering throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<FileInfo.FileType, bool> TypeFilter = new Dictionary<FileInfo.FileType, bool>();

        private Color btnColorDefault = LorvoTia.Core.Colors.GreyLight;
        private Color btnColorHover = LorvoTia.Core.Colors.Green;
        private Brush btnLabelForeground = Brushs.GreyDark;
        private Brush btnLabelForegroundHover = Brushs.GreyLight;

        public ResultView(ObservableCollection<Duplicate> duplicates)
        {
            InitializeComponent();

            this.Duplicates = duplicates;
            // The full, unfiltered collection is bound at first, so Other items are listed until
            // the first Refresh even though their flag starts false.
            ItemList.ItemsSource = Duplicates;

            TypeFilter.Add(FileInfo.FileType.Audio, true);
            TypeFilter.Add(FileInfo.FileType.Video, true);
            TypeFilter.Add(FileInfo.FileType.Picture, true);
            TypeFilter.Add(FileInfo.FileType.Other, false);

            // Button colours are first applied when the control has loaded.
            this.Loaded += ResultView_Loaded;
        }

        private void ResultView_Loaded(object sender, RoutedEventArgs e)
        {
            SetButtonState(BtnVideo, LabelVideo, FileInfo.FileType.Video);
            SetButtonState(BtnAudio, LabelAudio, FileInfo.FileType.Audio);
            SetButtonState(BtnPhoto, LabelPhoto, FileInfo.FileType.Picture);
        }

        private void Refresh()
        {
            // The current cursor is saved so it can be restored afterwards; ForceCursor makes the
            // wait cursor override child elements, and disabling the control blocks further clicks
            // until the dispatcher callback re-enables it.
            var currentCursor = Application.Current.MainWindow.Cursor;
            Application.Current.MainWindow.Cursor = Cursors.Wait;
            Application.Current.MainWindow.ForceCursor = true;
            this.IsEnabled = false;

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Where is deferred: the query is only built here and is enumerated when the list
                // reads it on the UI thread.
                var filteredDups = Duplicates.Where(FilterFiles);

                // Control and window properties must be set on the UI thread, so the result is
                // posted back through the Dispatcher.
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.IsEnabled = true;
                    ItemList.ItemsSource = filteredDups;
                    Application.Current.MainWindow.Cursor = currentCursor;
                    Application.Current.MainWindow.ForceCursor = false;
                }));
            });
        }

        private bool FilterFiles(Duplicate dup)
        {
            // For example, a Video duplicate is kept while the Video flag is true, and an Other
            // duplicate is dropped.
            return TypeFilter[dup.Type];
        }

        private void BtnVideo_Click(object sender, RoutedEventArgs e)
        {
            // The flag is flipped first so the repaint and the refresh both see the new value.
            TypeFilter[FileInfo.FileType.Video] = !TypeFilter[FileInfo.FileType.Video];
            SetButtonState(BtnVideo, LabelVideo, FileInfo.FileType.Video);
            Refresh();
        }

        private void BtnAudio_Click(object sender, RoutedEventArgs e)
        {
            TypeFilter[FileInfo.FileType.Audio] = !TypeFilter[FileInfo.FileType.Audio];
            SetButtonState(BtnAudio, LabelAudio, FileInfo.FileType.Audio);
            Refresh();
        }
        private void BtnPhoto_Click(object sender, RoutedEventArgs e)
        {
            TypeFilter[FileInfo.FileType.Picture] = !TypeFilter[FileInfo.FileType.Picture];
            SetButtonState(BtnPhoto, LabelPhoto, FileInfo.FileType.Picture);
            Refresh();
        }

        private void BtnVideo_HoverChange(object sender, RoutedEventArgs e)
        {
            SetButtonState(BtnVideo, LabelVideo, FileInfo.FileType.Video);
        }

        private void BtnAudio_HoverChange(object sender, RoutedEventArgs e)
        {
            SetButtonState(BtnAudio, LabelAudio, FileInfo.FileType.Audio);
        }
        private void BtnPhoto_HoverChange(object sender, RoutedEventArgs e)
        {
            SetButtonState(BtnPhoto, LabelPhoto, FileInfo.FileType.Picture);
        }

        /// <summary>
        /// Opacity is reset to 1 so dimming from an earlier hover does not stay. Active types use
        /// the hover colour in both states with the light label, and hovering dims them to 0.3 with
        /// the dark label. Inactive types use the grey default colour with the dark label, and
        /// hovering sets 0.7 with the light label.
        /// </summary>
        private void SetButtonState(EasyColorBtn button, Label label, FileInfo.FileType mediaFileType)
        {
            button.Opacity = 1;
            if (TypeFilter[mediaFileType])
            {
                button.ColorDefault = btnColorHover;
                button.ColorHover = btnColorHover;
                if (button.IsHover)
                {
                    button.Opacity = 0.3d;
                    label.Foreground = btnLabelForeground;
                } 
                else
                {
                    label.Foreground = btnLabelForegroundHover;
                }   
            }
            else
            {
                button.ColorDefault = btnColorDefault;
                button.ColorHover = btnColorHover;
                if (button.IsHover)
                {
                    button.Opacity = 0.7;
                    label.Foreground = btnLabelForegroundHover;
                }  
                else
                {
                    label.Foreground = btnLabelForeground;
                }
            }
        }
    }
}
