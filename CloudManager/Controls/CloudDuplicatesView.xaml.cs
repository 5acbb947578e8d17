/*
 * Shows groups of duplicate cloud files and lets the user pick copies to delete or open in a
 * browser. Files arrive either through SetFiles, which groups them here with
 * DuplicateGroup.ComputeGroups, or through ShowLoading followed by ShowResults with groups
 * computed elsewhere. Both paths end in DisplayGroups, which rebinds the list and refreshes the
 * summary and selection text from the shared _allFiles and _groups. Deletion is not performed
 * here: the delete button raises DeleteRequested, and RemoveFiles prunes the shown groups by id.
 * Deleting and opening paths both require the Protector to be unlocked, prompting first if it is
 * not.
 */
using CloudManager.Providers;
using CloudManager.Properties;
using SmartProtect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;


namespace CloudManager.Controls
{
    public partial class CloudDuplicatesView : UserControl
    {
        #region EVENTS
        /// <summary>
        /// Raised with the CloudFile objects from _allFiles whose Id matches a selected copy's
        /// FileId; nothing is removed from the view until RemoveFiles is called.
        /// </summary>
        public event Action<List<CloudFile>> DeleteRequested;
        #endregion

        #region FIELDS
        /// <summary>
        /// Non-folder files from the last SetFiles or ShowResults call, used to turn selected
        /// copies back into CloudFile objects; null after Clear.
        /// </summary>
        private List<CloudFile> _allFiles;
        /// <summary>
        /// Null and empty are handled the same way by DisplayGroups and UpdateSelectionInfo: both
        /// show the empty state.
        /// </summary>
        private List<DuplicateGroup> _groups;
        private ICloudStorageProvider _provider;
        #endregion

        public CloudDuplicatesView()
        {
            InitializeComponent();
        }

        #region INIT
        /// <summary>
        /// Only FilePath_Click uses the provider; while it is null, path clicks do nothing.
        /// </summary>
        public void SetProvider(ICloudStorageProvider provider)
        {
            _provider = provider;
        }

        public void SetFiles(List<CloudFile> files)
        {
            // A null list becomes an empty one, so FindDuplicates ends in the "no duplicates"
            // display.
            _allFiles = files?.Where(f => !f.IsFolder).ToList() ?? new List<CloudFile>();
            FindDuplicates();
        }

        public void ShowLoading()
        {
            PanelContent.Visibility = Visibility.Collapsed;
            PanelLoading.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The groups are shown as given and not recomputed; folders are stripped from allFiles as
        /// in SetFiles.
        /// </summary>
        public void ShowResults(List<DuplicateGroup> groups, List<CloudFile> allFiles)
        {
            _allFiles = allFiles?.Where(f => !f.IsFolder).ToList() ?? new List<CloudFile>();
            _groups = groups ?? new List<DuplicateGroup>();
            PanelLoading.Visibility = Visibility.Collapsed;
            PanelContent.Visibility = Visibility.Visible;
            DisplayGroups();
        }

        public void RemoveFiles(HashSet<string> deletedIds)
        {
            if (_groups == null || deletedIds == null || deletedIds.Count == 0) return;

            _allFiles?.RemoveAll(f => deletedIds.Contains(f.Id));

            foreach (var group in _groups)
                group.Copies.RemoveAll(c => deletedIds.Contains(c.FileId));

            // A group left with a single copy is no longer a duplicate; for example, a group of 3
            // copies with 2 deleted keeps 1 and is dropped.
            _groups.RemoveAll(g => g.Copies.Count < 2);

            DisplayGroups();
        }

        public void Clear()
        {
            _allFiles = null;
            _groups = null;
            DuplicateList.ItemsSource = null;
            TxtInfo.Text = "";
            TxtCount.Text = "";
            TxtNoDuplicates.Visibility = Visibility.Collapsed;
            DuplicateList.Visibility = Visibility.Collapsed;

            PanelLoading.Visibility = Visibility.Collapsed;
            PanelContent.Visibility = Visibility.Visible;
            TxtSelectionInfo.Text = "";
            // Same disabled look as UpdateSelectionInfo uses with no selection: half opacity and
            // no clicks.
            DeletePanel.Opacity = 0.5;
            DeletePanel.IsHitTestVisible = false;
        }
        #endregion

        #region FIND
        private void FindDuplicates()
        {
            if (_allFiles == null || _allFiles.Count == 0)
            {
                _groups = null;
                DisplayGroups();
                return;
            }

            // Zero-byte files are left out, so empty files are never grouped as duplicates.
            var validFiles = _allFiles.Where(f => !f.IsFolder && f.Size > 0).ToList();

            _groups = DuplicateGroup.ComputeGroups(validFiles);

            DisplayGroups();
        }
        #endregion

        #region DISPLAY
        private void DisplayGroups()
        {
            PanelLoading.Visibility = Visibility.Collapsed;
            PanelContent.Visibility = Visibility.Visible;

            // Assigning the same list instance again would not register as a change, so clearing
            // first makes the list rebind after RemoveFiles edits _groups in place.
            DuplicateList.ItemsSource = null;
            DuplicateList.ItemsSource = _groups;

            if (_groups == null || _groups.Count == 0)
            {
                TxtInfo.Text = string.Format(CloudManager.Properties.Resources.DuplicateInfo, 0, 0);
                TxtCount.Text = "";
                TxtNoDuplicates.Visibility = Visibility.Visible;
                DuplicateList.Visibility = Visibility.Collapsed;
            }
            else
            {
                var copies = _groups.Sum(g => g.Copies.Count);
                // One copy per group is treated as the original; a 10 MB group with 3 copies
                // counts 20 MB as wasted.
                var totalWasted = _groups.Sum(g => g.Size * (g.Copies.Count - 1));

                TxtInfo.Text = string.Format(CloudManager.Properties.Resources.DuplicateInfo, _groups.Count, copies);
                TxtCount.Text = Globals.SizeInBytesToString((ulong)totalWasted, true);

                TxtNoDuplicates.Visibility = Visibility.Collapsed;
                DuplicateList.Visibility = Visibility.Visible;
            }

            UpdateSelectionInfo();
        }

        private void ChkDuplicate_Click(object sender, RoutedEventArgs e)
        {
            UpdateSelectionInfo();
        }

        private void UpdateSelectionInfo()
        {
            if (_groups == null || _groups.Count == 0)
            {
                TxtSelectionInfo.Text = "";
                DeletePanel.Opacity = 0.5;
                DeletePanel.IsHitTestVisible = false;
                return;
            }

            var selected = _groups.SelectMany(g => g.Copies).Where(c => c.IsSelected).ToList();

            if (selected.Count > 0)
            {
                // Each group's size times its selected copies; selecting 2 copies of a 5 MB file
                // adds 10 MB, and selecting every copy counts them all.
                var totalSize = _groups.Sum(g => g.Size * g.Copies.Count(c => c.IsSelected));
                TxtSelectionInfo.Text = string.Format(CloudManager.Properties.Resources.SelectionInfo, selected.Count, Globals.SizeInBytesToString((ulong)totalSize, true));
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
        #endregion

        #region ACTIONS
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Prompts for unlock first; if the state is still not Unlocked afterwards, the click
            // is ignored.
            if (Protector.Instance.State != Protector.eProtectState.Unlocked)
            {
                UnlockableWindow.ClickUnlock();
                if (Protector.Instance.State != Protector.eProtectState.Unlocked)
                    return;
                ImgLock.Visibility = Visibility.Collapsed;
            }

            if (_groups == null || _allFiles == null) return;

            var selected = _groups.SelectMany(g => g.Copies).Where(c => c.IsSelected).ToList();
            if (selected.Count == 0) return;

            var selectedIds = new HashSet<string>(selected.Select(c => c.FileId));
            // Only copies whose FileId still exists in _allFiles produce files; others are skipped
            // without notice.
            var deleteList = _allFiles.Where(f => selectedIds.Contains(f.Id)).ToList();

            if (deleteList.Count > 0)
                DeleteRequested?.Invoke(deleteList);
        }

        private async void FilePath_Click(object sender, MouseButtonEventArgs e)
        {
            if (Protector.Instance.State != Protector.eProtectState.Unlocked)
            {
                UnlockableWindow.ClickUnlock();
                if (Protector.Instance.State != Protector.eProtectState.Unlocked)
                    return;
            }

            // The clicked TextBlock's DataContext is the DuplicateCopy bound to that row.
            if ((sender as TextBlock)?.DataContext is DuplicateCopy copy && _provider != null
                && !string.IsNullOrEmpty(copy.FileId))
            {
                // The copy's path gets a leading slash before being passed on; an empty URL means
                // no browser is opened.
                string url = await _provider.GetItemWebUrlAsync(copy.FileId, "/" + copy.Path);
                if (!string.IsNullOrEmpty(url))
                    await _provider.OpenInBrowserAsync(url);
            }
        }
        #endregion
    }
}
