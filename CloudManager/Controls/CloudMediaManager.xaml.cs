/*
 * Shows the non-folder cloud files whose size is at or above a minimum, filtered by five category
 * toggles and sorted largest first, and lets the user tick items and raise a delete request for
 * them. The host passes a provider to SetProvider and a file list to SetFiles; SetFiles sets the
 * size slider range and calls Refresh, which rebuilds the bound list from the full file list. The
 * category buttons and the slider change the shared filter state, then call Refresh, and every
 * rebuild or selection change ends in UpdateSelectionInfo, which enables or fades the delete
 * panel. Deleting and opening a file's web page both go through the Protector unlock check first.
 * DuplicateGroup.ComputeGroups separately groups files that share a hash, or a name and size when
 * they have no hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CloudManager.Providers;
using SmartProtect;
using LorvoTia.Core;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;
using Colors = LorvoTia.Core.Colors;

namespace CloudManager.Controls
{
    /// <summary>
    /// Binding wrapper for one listed file; File must be set before any other property is read,
    /// because each one reads through it. IsSelected is a plain property with no change
    /// notification, so code that sets it must refresh the list itself.
    /// </summary>
    public class LargeFileItem
    {
        public CloudFile File { get; set; }
        public string FileName => File.Name;
        public string FolderPath => File.Path;
        /// <summary>
        /// Example: Path "/Docs/" with Name "a.pdf" trims to "Docs/" and yields "Docs/a.pdf"; Path
        /// "/Docs/a.pdf" already ends with the name and is returned as "Docs/a.pdf"; an empty Path
        /// or "/" yields just "a.pdf".
        /// </summary>
        public string FullPath
        {
            get
            {
                if (string.IsNullOrEmpty(File.Path) || File.Path == "/")
                    return File.Name;
                string trimmed = File.Path.TrimStart('/');
                // Some paths already end with the file name; this case-insensitive check keeps the
                // name from being appended twice.
                if (trimmed.EndsWith("/" + File.Name, StringComparison.OrdinalIgnoreCase))
                    return trimmed;
                return trimmed.TrimEnd('/') + "/" + File.Name;
            }
        }
        public string DisplaySize => Globals.SizeInBytesToString((ulong)File.Size, true);
        public string WebUrl => File.WebUrl;
        public bool IsSelected { get; set; }
    }

    public partial class CloudMediaManager : UserControl
    {
        /// <summary>
        /// The unfiltered list from SetFiles, folders included; null means nothing is loaded, and
        /// Refresh then shows the empty-list text.
        /// </summary>
        private List<CloudFile> _allFiles;
        /// <summary>
        /// The filtered, sorted items currently bound to ItemList; RemoveFiles edits this list in
        /// place and Refresh replaces it.
        /// </summary>
        private List<LargeFileItem> _currentItems;
        /// <summary>
        /// All five categories start enabled, and each category button flips one entry. Refresh
        /// also checks ContainsKey, so a category with no entry here is never shown.
        /// </summary>
        private Dictionary<FileCategory, bool> _categoryFilter = new Dictionary<FileCategory, bool>
        {
            { FileCategory.Photos, true },
            { FileCategory.Videos, true },
            { FileCategory.Documents, true },
            { FileCategory.Music, true },
            { FileCategory.Other, true }
        };

        private ICloudStorageProvider _provider;

        /// <summary>
        /// Raised with the selected files; raising it does not take them out of the list, which
        /// RemoveFiles does when called with their ids.
        /// </summary>
        public event Action<List<CloudFile>> DeleteRequested;

        public CloudMediaManager()
        {
            InitializeComponent();
            this.Loaded += CloudMediaManager_Loaded;
        }

        /// <summary>
        /// Paints each category button to match the initial filter state once the control has
        /// loaded.
        /// </summary>
        private void CloudMediaManager_Loaded(object sender, RoutedEventArgs e)
        {
            SetButtonState(BtnPhotos, LblPhotos, ShadowPhotos, FileCategory.Photos);
            SetButtonState(BtnVideos, LblVideos, ShadowVideos, FileCategory.Videos);
            SetButtonState(BtnDocuments, LblDocuments, ShadowDocuments, FileCategory.Documents);
            SetButtonState(BtnMusic, LblMusic, ShadowMusic, FileCategory.Music);
            SetButtonState(BtnOther, LblOther, ShadowOther, FileCategory.Other);
        }

        public void SetProvider(ICloudStorageProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Replaces the file list and sets the slider range from non-folder sizes, with the lower
        /// end raised to at least 1 MiB. Example: sizes of 200 KB, 3 MB and 50 MB give a range of 1
        /// MiB to 50 MB with the value at 1 MiB. With no non-folder files, the slider and _minSize
        /// keep their earlier values. Setting the slider can raise ValueChanged, which also calls
        /// Refresh.
        /// </summary>
        public void SetFiles(List<CloudFile> files)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            _allFiles = files;

            if (_allFiles != null && _allFiles.Count > 0)
            {
                var validFiles = _allFiles.Where(f => !f.IsFolder).ToList();
                if (validFiles.Count > 0)
                {
                    long minVal = validFiles.Min(f => f.Size);
                    long maxVal = validFiles.Max(f => f.Size);
                    long minLimit = Math.Max(minVal, 1L * 1024 * 1024);

                    SizeSlider.Minimum = minLimit;
                    SizeSlider.Maximum = maxVal;
                    SizeSlider.Value = minLimit;
                    _minSize = minLimit;
                    MinSizeText.Text = Globals.SizeInBytesToString((ulong)_minSize, true);
                }
            }

            Refresh();
            sw.Stop();
        }

        /// <summary>
        /// Empties the lists and fades the delete panel, but hides the empty-list text, unlike
        /// Refresh with no files; category toggles and the slider stay as they were.
        /// </summary>
        public void Clear()
        {
            _allFiles = null;
            _currentItems = null;
            ItemList.ItemsSource = null;
            TxtNoFiles.Visibility = Visibility.Collapsed;
            TxtSelectionInfo.Text = "";
            DeletePanel.Opacity = 0.5;
            DeletePanel.IsHitTestVisible = false;
            ChkSelectAll.IsChecked = false;
        }

        /// <summary>
        /// Removes the deleted ids only from the displayed items; _allFiles is left as it is.
        /// Returns early when nothing is loaded or no ids are given.
        /// </summary>
        public void RemoveFiles(HashSet<string> deletedIds)
        {
            if (_allFiles == null || deletedIds == null || deletedIds.Count == 0) return;

            if (_currentItems != null)
            {
                _currentItems.RemoveAll(i => deletedIds.Contains(i.File.Id));

                // A List<T> raises no change notifications, so ItemsSource is cleared and set
                // again to make the list re-read the same instance.
                ItemList.ItemsSource = null;
                ItemList.ItemsSource = _currentItems;

                TxtNoFiles.Visibility = _currentItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                // The remaining items may not all be selected, so select-all is reset before the
                // summary is recomputed.
                ChkSelectAll.IsChecked = false;
                UpdateSelectionInfo();
            }
        }

        /// <summary>
        /// Inclusive lower size bound in bytes used by Refresh; starts at 1 MiB (1,048,576) until
        /// SetFiles or the slider changes it.
        /// </summary>
        private long _minSize = 1L * 1024 * 1024;

        /// <summary>
        /// Rebuilds the view: drops folders, keeps enabled categories, keeps files with Size &gt;=
        /// _minSize, and sorts by size, largest first. Example: with Videos off and a 1 MiB
        /// minimum, a 5 MB photo, a 2 MB video and a 500 KB photo leave only the 5 MB photo. New
        /// LargeFileItem objects are created each time, so earlier ticks are cleared.
        /// </summary>
        private void Refresh()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();

            if (_allFiles == null)
            {
                ItemList.ItemsSource = null;
                _currentItems = null;
                TxtNoFiles.Visibility = Visibility.Visible;
                UpdateSelectionInfo();
                return;
            }

            // Enabled category names, used only in the debug trace below.
            var activeCategories = _categoryFilter.Where(kv => kv.Value).Select(kv => kv.Key.ToString()).ToList();

            _currentItems = _allFiles
                .Where(f => !f.IsFolder)
                .Where(f => _categoryFilter.ContainsKey(f.Category) && _categoryFilter[f.Category])
                .Where(f => f.Size >= _minSize)
                .OrderByDescending(f => f.Size)
                .Select(f => new LargeFileItem { File = f })
                .ToList();

            sw.Stop();
            System.Diagnostics.Debug.WriteLine($"[LargeFiles.Refresh] Files: {_allFiles?.Count ?? 0}, " +
                $"Showing: {_currentItems.Count}, MinSize: {_minSize}, " +
                $"Categories: [{string.Join(",", activeCategories)}], Time: {sw.ElapsedMilliseconds}ms");
            if (_currentItems.Count > 0)
            {
                long totalSize = _currentItems.Sum(i => i.File.Size);
                System.Diagnostics.Debug.WriteLine($"  Total size: {Globals.SizeInBytesToString((ulong)totalSize)}");
            }

            ItemList.ItemsSource = _currentItems;
            TxtNoFiles.Visibility = _currentItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            UpdateSelectionInfo();
        }

        /// <summary>
        /// The delete panel is faded and ignores clicks unless at least one item is ticked. The
        /// lock icon is shown for a selection while the Protector is not unlocked; it is hidden
        /// when nothing is ticked, but the early return for an empty list leaves it as it was.
        /// </summary>
        private void UpdateSelectionInfo()
        {
            if (_currentItems == null || _currentItems.Count == 0)
            {
                TxtSelectionInfo.Text = "";
                DeletePanel.Opacity = 0.5;
                DeletePanel.IsHitTestVisible = false;
                return;
            }

            var selected = _currentItems.Where(i => i.IsSelected).ToList();
            if (selected.Count > 0)
            {
                long totalSelectedSize = selected.Sum(i => i.File.Size);
                // The resource format string gets the ticked count and the summed size of the
                // ticked files.
                TxtSelectionInfo.Text = string.Format(Properties.Resources.SelectionInfo, selected.Count, Globals.SizeInBytesToString((ulong)totalSelectedSize, true));
                DeletePanel.Opacity = 1.0;
                DeletePanel.IsHitTestVisible = true;
                if (Protector.Instance.State != Protector.eProtectState.Unlocked)
                    ImgLock.Visibility = Visibility.Visible;
            }
            else
            {
                TxtSelectionInfo.Text = "";
                DeletePanel.Opacity = 0.5;
                DeletePanel.IsHitTestVisible = false;
                ImgLock.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets every displayed item to the checkbox state; Items.Refresh is needed because
        /// IsSelected raises no change notification, so the row checkboxes would not update on
        /// their own.
        /// </summary>
        private void ChkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            bool isChecked = ChkSelectAll.IsChecked == true;
            if (_currentItems != null)
            {
                foreach (var item in _currentItems)
                    item.IsSelected = isChecked;
                ItemList.Items.Refresh();
            }
            UpdateSelectionInfo();
        }

        private void ChkItem_Click(object sender, RoutedEventArgs e)
        {
            UpdateSelectionInfo();
        }

        /// <summary>
        /// If the Protector is not unlocked, the unlock prompt is shown and the state is checked
        /// again; the click stops unless it is now unlocked. Only a non-empty selection raises
        /// DeleteRequested.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (Protector.Instance.State != Protector.eProtectState.Unlocked)
            {
                UnlockableWindow.ClickUnlock();
                if (Protector.Instance.State != Protector.eProtectState.Unlocked)
                    return;
                ImgLock.Visibility = Visibility.Collapsed;
            }

            if (_currentItems == null) return;

            var filesToDelete = _currentItems.Where(i => i.IsSelected).Select(i => i.File).ToList();
            if (filesToDelete.Count > 0)
            {
                DeleteRequested?.Invoke(filesToDelete);
            }
        }

        /// <summary>
        /// Uses the same unlock check as delete, then finds the clicked item through the
        /// TextBlock's DataContext. A stored WebUrl is used first; otherwise the provider is asked
        /// for one, and opening needs a provider in either case.
        /// </summary>
        private async void FilePath_Click(object sender, MouseButtonEventArgs e)
        {
            if (Protector.Instance.State != Protector.eProtectState.Unlocked)
            {
                UnlockableWindow.ClickUnlock();
                if (Protector.Instance.State != Protector.eProtectState.Unlocked)
                    return;
            }
            var textBlock = sender as TextBlock;
            if (textBlock == null) return;
            var item = textBlock.DataContext as LargeFileItem;
            if (item == null) return;

            string webUrl = item.WebUrl;
            // The provider lookup runs only when there is no stored URL and both a provider and a
            // file Id are present.
            if (string.IsNullOrEmpty(webUrl) && _provider != null && !string.IsNullOrEmpty(item.File.Id))
            {
                webUrl = await _provider.GetItemWebUrlAsync(item.File.Id, item.File.Path);
            }

            if (!string.IsNullOrEmpty(webUrl) && _provider != null)
            {
                await _provider.OpenInBrowserAsync(webUrl);
            }
        }

        /// <summary>
        /// Each category handler flips its filter entry, repaints its button and rebuilds the list.
        /// </summary>
        private void BtnPhotos_Click(object sender, RoutedEventArgs e)
        {
            _categoryFilter[FileCategory.Photos] = !_categoryFilter[FileCategory.Photos];
            SetButtonState(BtnPhotos, LblPhotos, ShadowPhotos, FileCategory.Photos);
            Refresh();
        }

        private void BtnVideos_Click(object sender, RoutedEventArgs e)
        {
            _categoryFilter[FileCategory.Videos] = !_categoryFilter[FileCategory.Videos];
            SetButtonState(BtnVideos, LblVideos, ShadowVideos, FileCategory.Videos);
            Refresh();
        }

        private void BtnDocuments_Click(object sender, RoutedEventArgs e)
        {
            _categoryFilter[FileCategory.Documents] = !_categoryFilter[FileCategory.Documents];
            SetButtonState(BtnDocuments, LblDocuments, ShadowDocuments, FileCategory.Documents);
            Refresh();
        }

        private void BtnMusic_Click(object sender, RoutedEventArgs e)
        {
            _categoryFilter[FileCategory.Music] = !_categoryFilter[FileCategory.Music];
            SetButtonState(BtnMusic, LblMusic, ShadowMusic, FileCategory.Music);
            Refresh();
        }

        private void BtnOther_Click(object sender, RoutedEventArgs e)
        {
            _categoryFilter[FileCategory.Other] = !_categoryFilter[FileCategory.Other];
            SetButtonState(BtnOther, LblOther, ShadowOther, FileCategory.Other);
            Refresh();
        }

        /// <summary>
        /// An enabled button takes its category color, with hover lightened by 30 and pressed
        /// darkened by 40 per channel, clamped to 0–255. Example: base (240,100,20) gives hover
        /// (255,130,50) and pressed (200,60,0). It loses the drop shadow effect, shows its shadow
        /// border and gets a bright label; a disabled one turns grey, gets a drop shadow, hides the
        /// border and gets a dark label.
        /// </summary>
        private void SetButtonState(EasyColorBtn btn, Label lbl, Border shadow, FileCategory cat)
        {
            Color baseColor;
            switch(cat)
            {
                case FileCategory.Photos: baseColor = Colors.CategoryPhotos; break;
                case FileCategory.Videos: baseColor = Colors.CategoryVideos; break;
                case FileCategory.Documents: baseColor = Colors.CategoryDocuments; break;
                case FileCategory.Music: baseColor = Colors.CategoryMusic; break;
                // Other and any value without its own case use the Other color.
                default: baseColor = Colors.CategoryOther; break;
            }

            if (_categoryFilter.ContainsKey(cat) && _categoryFilter[cat])
            {
                btn.ColorDefault = baseColor;
                btn.ColorHover = Color.FromRgb((byte)Math.Min(255, baseColor.R + 30), (byte)Math.Min(255, baseColor.G + 30), (byte)Math.Min(255, baseColor.B + 30));
                btn.ColorDown = Color.FromRgb((byte)Math.Max(0, baseColor.R - 40), (byte)Math.Max(0, baseColor.G - 40), (byte)Math.Max(0, baseColor.B - 40));
                btn.Effect = null;
                shadow.Visibility = Visibility.Visible;
                lbl.Foreground = Brushs.Bright;
            }
            else
            {
                btn.ColorDefault = Colors.GreyLight;
                btn.ColorHover = Colors.GreyMedium;
                btn.ColorDown = Color.FromRgb(208, 208, 208);
                btn.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    ShadowDepth = 1.5,
                    BlurRadius = 4,
                    Opacity = 0.25,
                    Direction = 315,
                    Color = System.Windows.Media.Colors.Black
                };
                shadow.Visibility = Visibility.Collapsed;
                lbl.Foreground = Brushs.Dark;
            }
        }

        /// <summary>
        /// Reapplies the category colors once the pointer has left the button; does nothing while
        /// it is still over it.
        /// </summary>
        private void BtnPhotos_HoverChange(object sender, RoutedEventArgs e)
        {
            if (!BtnPhotos.IsHover) SetButtonState(BtnPhotos, LblPhotos, ShadowPhotos, FileCategory.Photos);
        }
        
        private void BtnVideos_HoverChange(object sender, RoutedEventArgs e)
        {
            if (!BtnVideos.IsHover) SetButtonState(BtnVideos, LblVideos, ShadowVideos, FileCategory.Videos);
        }

        private void BtnDocuments_HoverChange(object sender, RoutedEventArgs e)
        {
            if (!BtnDocuments.IsHover) SetButtonState(BtnDocuments, LblDocuments, ShadowDocuments, FileCategory.Documents);
        }

        private void BtnMusic_HoverChange(object sender, RoutedEventArgs e)
        {
            if (!BtnMusic.IsHover) SetButtonState(BtnMusic, LblMusic, ShadowMusic, FileCategory.Music);
        }

        private void BtnOther_HoverChange(object sender, RoutedEventArgs e)
        {
            if (!BtnOther.IsHover) SetButtonState(BtnOther, LblOther, ShadowOther, FileCategory.Other);
        }

        /// <summary>
        /// The slider value is cut to whole bytes. MinSizeText can still be null if ValueChanged
        /// fires while the XAML is loading, so it is checked before use.
        /// </summary>
        private void SizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _minSize = (long)SizeSlider.Value;
            if (MinSizeText != null)
                MinSizeText.Text = Globals.SizeInBytesToString((ulong)_minSize, true);
            Refresh();
        }
    }

    /// <summary>
    /// One set of files that share a grouping key; FileName and Size come from the first member of
    /// the group.
    /// </summary>
    public class DuplicateGroup
    {
        public string FileName { get; set; }
        public string DisplaySize { get; set; }
        public long Size { get; set; }
        public List<DuplicateCopy> Copies { get; set; }

        /// <summary>
        /// Groups files by content hash, or by name+size when the file has no hash.
        /// Returns only groups with 2+ members, ordered by file size (largest first).
        /// </summary>
        public static List<DuplicateGroup> ComputeGroups(List<CloudFile> validFiles)
        {
            // Key example: a file with hash "abc" groups under "abc"; one without a hash groups
            // under "photo.jpg|2048". Name matching is case-sensitive, and folders are not
            // excluded here.
            return validFiles
                .GroupBy(f => string.IsNullOrEmpty(f.Hash) ? f.Name + "|" + f.Size : f.Hash)
                .Where(g => g.Count() >= 2)
                .Select(g =>
                {
                    var first = g.First();
                    return new DuplicateGroup
                    {
                        FileName = first.Name,
                        Size = first.Size,
                        DisplaySize = Globals.SizeInBytesToString((ulong)first.Size, true),
                        Copies = g.Select(f => new DuplicateCopy
                        {
                            Path = f.Path.TrimStart('/'),
                            FileName = f.Name,
                            FileId = f.Id
                        }).ToList()
                    };
                })
                .OrderByDescending(g => g.Size)
                .ToList();
        }
    }

    /// <summary>
    /// One member of a duplicate group. ComputeGroups trims leading slashes from Path, so "/Docs"
    /// with "a.pdf" gives DisplayPath "Docs/a.pdf", and an empty Path gives "/a.pdf".
    /// </summary>
    public class DuplicateCopy
    {
        public string Path { get; set; }
        public string DisplayPath => Path + "/" + FileName;
        public string FileName { get; set; }
        public string FileId { get; set; }
        public bool IsSelected { get; set; }
    }
}
