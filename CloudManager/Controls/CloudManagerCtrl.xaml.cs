using CloudManager.Providers;
using static CloudManager.Providers.CloudFile;
using SmartProtect;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using LorvoTia.Core.Helpers;
using MsgBox = LorvoTia.Core.MessageBox;

namespace CloudManager.Controls
{
    /// <summary>
    /// Interaction logic for CloudManagerCtrl.xaml
    /// Main control with top tabs (Media Manager, Duplicates, Smart View).
    /// Content is swapped based on selected tab and provider state.
    /// </summary>
    public partial class CloudManagerCtrl : UserControl
    {
        // Active tab index
        private int _activeTab = 0; // 0=MediaManager, 1=Duplicates, 2=SmartView

        // Active cloud provider
        private eCloudProvider _currentProviderType;
        private ICloudStorageProvider? _provider = null;
        private StorageQuota? _quota;

        // All loaded files from cloud
        private List<CloudFile>? _allFiles;

        // Category sizes
        private List<CloudCategory> _categorySizes;

        // Loading state
        private bool _isLoading;

        // Cancellation for async connect operations
        private CancellationTokenSource _loginCts;

        // Background precomputation tasks (started during data load, awaited on tab open)
        private Task<List<DuplicateGroup>> _duplicateTask;
        private Task<CloudFolderItem> _folderTreeTask;

        // Rating prompt is offered at most once
        private bool ratingChecked;

        // Track which tabs have been populated with current data
        // Re-populated when _allFiles changes (delete/reconnect)
        private bool[] _tabPopulated = new bool[3]; // index 0=MediaManager, 1=Duplicates, 2=SmartView

        public CloudManagerCtrl()
        {
            // Set before InitializeComponent so bindings in the XAML resolve against this control.
            this.DataContext = this;
            InitializeComponent();

            this.Loaded += CloudManagerCtrl_Loaded;

            // Wire up delete events from sub-views
            ViewMediaManager.DeleteRequested += OnDeleteRequested;
            // Media Manager and Duplicates share this handler; Smart View raises no delete here.
            ViewDuplicates.DeleteRequested += OnDeleteRequested;
        }

        private void CloudManagerCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only auto-reconnect on first load (not on navigation return)
            if (_currentProviderType != eCloudProvider.None || _isLoading) return;

            int savedProvider = -1;
            // A missing or unparsable setting counts as -1, meaning no saved provider.
            if (int.TryParse(AppSettings.GetSetting("CloudManager_LastProvider", "-1"), out int parsed))
                savedProvider = parsed;

            if (savedProvider >= 0)
            {
                // Auto-reconnect in background thread
                TryAutoReconnect(savedProvider);
            }
            else
            {
                ShowNotLoggedIn();
            }
        }

        /// <summary>
        /// Attempts silent auto-login for a previously connected cloud provider.
        /// Runs async to avoid blocking the UI thread.
        /// </summary>
        private async void TryAutoReconnect(int providerIndex)
        {
            _loginCts?.Cancel();
            _loginCts = new CancellationTokenSource();
            // Keep this attempt's own source. After each await the checks must refer to this
            // attempt, not to whatever a later attempt or logout has stored in _loginCts.
            var cts = _loginCts;

            _isLoading = true;
            try
            {
                ShowConnecting();

                ICloudStorageProvider? provider = providerIndex switch
                {
                    (int)eCloudProvider.OneDrive => new OneDriveProvider(),
                    (int)eCloudProvider.Dropbox => new DropboxProvider(),
                    (int)eCloudProvider.GoogleDrive => new GoogleDriveProvider(),
                    _ => null
                };

                // An index that matches no provider falls back to sign-in.
                if (provider == null) { ShowNotLoggedIn(); return; }

                bool loggedIn = await provider.TryAutoLoginAsync(cts.Token);
                // Cancellation here means the user pressed Cancel, logged out or started another
                // login. The UI already belongs to that action, so return without touching it.
                if (cts.IsCancellationRequested) return;

                if (!loggedIn)
                {
                    // A failed silent login forgets the saved provider, so the next load shows
                    // sign-in instead of retrying.
                    AppSettings.SetSetting("CloudManager_LastProvider", "-1");
                    AppSettings.SetSetting("CloudManager_LastProviderName", "");
                    CloudManagerBase.Instance?.UpdateConnectionState("");
                    ShowNotLoggedIn();
                    return;
                }

                // Set before ShowLoggedIn, which hands _provider to the child views and reads its
                // name.
                _provider = provider;
                ShowLoggedIn(provider.ProviderType);
                await LoadCloudDataAsync(cts.Token);
            }
            catch (OperationCanceledException)
            {
                // User cancelled login - already back at sign-in screen
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[CloudManager] Auto-reconnect ERROR: {ex.Message}");
                if (!cts.IsCancellationRequested)
                {
                    AppSettings.SetSetting("CloudManager_LastProvider", "-1");
                    AppSettings.SetSetting("CloudManager_LastProviderName", "");
                    CloudManagerBase.Instance?.UpdateConnectionState("");
                    ShowNotLoggedIn();
                }
            }
            finally
            {
                // Only the attempt that still owns _loginCts may clear _isLoading. A newer attempt
                // has already replaced it and keeps the flag set, while logout sets it to null, so
                // the flag is cleared even then.
                if (_loginCts == cts || _loginCts == null)
                    _isLoading = false;
            }
        }

        /// <summary>
        /// Shows the "Not logged in" state with provider selection.
        /// </summary>
        private void ShowNotLoggedIn()
        {
            _currentProviderType = eCloudProvider.None;
            _provider = null;
            _allFiles = null;
            _categorySizes = null;
            ViewMediaManager.Clear();
            ViewDuplicates.Clear();
            ViewSmartView.Clear();
            InvalidateTabCache();

            PanelNotLoggedIn.Visibility = Visibility.Visible;
            PanelConnecting.Visibility = Visibility.Collapsed;
            PanelLoggedIn.Visibility = Visibility.Collapsed;
            // Keep welcome tiles visible
            PanelWelcome.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows "Connecting..." state with a Cancel button (in white panel).
        /// </summary>
        private void ShowConnecting()
        {
            PanelNotLoggedIn.Visibility = Visibility.Collapsed;
            PanelLoggedIn.Visibility = Visibility.Collapsed;
            PanelConnecting.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Cancel button clicked during connection — aborts and returns to sign-in.
        /// </summary>
        private void BtnCancelLogin_Click(object sender, RoutedEventArgs e)
        {
            // After cancelling, the pending attempt sees its token cancelled and returns without
            // touching the UI, which is reset here.
            _loginCts?.Cancel();
            ShowNotLoggedIn();
        }

        /// <summary>
        /// Opens the wizard help HTML file in the default browser (language-aware).
        /// </summary>
        private void BtnLoginHelp_Click(object sender, RoutedEventArgs e)
        {
            string helpDir = System.IO.Path.Combine(Globals.WorkingDirectory, "Help");
            if (!System.IO.Directory.Exists(helpDir)) return;

            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            string lang = culture.Name; // e.g. "ka-GE" or "en-US"
            string htmlFile = System.IO.Path.Combine(helpDir, $"CloudManager_{lang}.html");

            // Fallback: try short culture (e.g. "ka"), then fallback to "en"
            if (!System.IO.File.Exists(htmlFile))
            {
                // If no file exists for the full culture name, try the two-letter language, then
                // English. If even that file is missing, nothing opens.
                lang = culture.TwoLetterISOLanguageName; // e.g. "ka"
                htmlFile = System.IO.Path.Combine(helpDir, $"CloudManager_{lang}.html");

                if (!System.IO.File.Exists(htmlFile))
                    htmlFile = System.IO.Path.Combine(helpDir, "CloudManager_en.html");
            }

            if (System.IO.File.Exists(htmlFile))
                Globals.OpenUrl("file://" + htmlFile);
        }

        /// <summary>
        /// Shows the connected state with storage menu.
        /// </summary>
        private void ShowLoggedIn(eCloudProvider providerType)
        {
            // Set first; FillCategories and BuildCategoryList read it to choose the System label
            // and whether the System row appears.
            _currentProviderType = providerType;
            PanelNotLoggedIn.Visibility = Visibility.Collapsed;
            PanelLoggedIn.Visibility = Visibility.Visible;
            PanelConnecting.Visibility = Visibility.Collapsed;

            // Any other provider type leaves the title unchanged.
            switch (providerType)
            {
                case eCloudProvider.OneDrive:
                    TxtProviderTitle.Text = "OneDrive-Manager";
                    break;
                case eCloudProvider.Dropbox:
                    TxtProviderTitle.Text = "Dropbox-Manager";
                    break;
                case eCloudProvider.GoogleDrive:
                    TxtProviderTitle.Text = "Google Drive-Manager";
                    break;
            }

            ViewMediaManager.Clear();
            ViewDuplicates.Clear();
            ViewSmartView.Clear();
            InvalidateTabCache();

            // Pass provider to child views
            if (_provider != null)
            {
                ViewSmartView.SetProvider(_provider);
                ViewMediaManager.SetProvider(_provider);
                ViewDuplicates.SetProvider(_provider);
            }

            // FillCategories must run before BuildCategoryList, which iterates _categorySizes.
            FillCategories();
            BuildCategoryList();

            // Show first tab by default
            SetActiveTab(0);

            // A total of 1 passes UpdateStorageBar's guard, so the text shows zero usage until the
            // quota arrives.
            UpdateStorageBar(0, 1);

            // Update status bar
            CloudManagerBase.Instance?.UpdateConnectionState(_provider.ProviderName);
        }

        /// <summary>
        /// OneDrive button clicked — creates a new provider instance (visible browser login).
        /// </summary>
        private async void BtnOneDrive_Click(object sender, RoutedEventArgs e)
            => await ConnectProvider(new OneDriveProvider());

        /// <summary>
        /// Dropbox button clicked — creates a new provider instance (visible browser login).
        /// </summary>
        private async void BtnDropbox_Click(object sender, RoutedEventArgs e)
            => await ConnectProvider(new DropboxProvider());

        /// <summary>
        /// Google Drive button clicked — creates a new provider instance (visible browser login).
        /// </summary>
        private async void BtnGoogleDrive_Click(object sender, RoutedEventArgs e)
            => await ConnectProvider(new GoogleDriveProvider());

        /// <summary>
        /// Connects to the given provider instance.
        /// </summary>
        private async Task ConnectProvider(ICloudStorageProvider provider)
        {
            _loginCts?.Cancel();
            _loginCts = new CancellationTokenSource();
            var cts = _loginCts;

            _isLoading = true;

            try
            {
                ShowConnecting();

                bool loginOk = await provider.LoginAsync(cts.Token);
                if (cts.IsCancellationRequested) return;

                if (!loginOk)
                {
                    Logger.Instance.Error($"[CloudManager] Login failed for {provider.ProviderName}");
                    ShowNotLoggedIn();
                    return;
                }

                // The provider is saved for auto-reconnect only after a successful login.
                _provider = provider;

                // Save connection for auto-reconnect
                AppSettings.SetSetting("CloudManager_LastProvider", ((int)provider.ProviderType).ToString());
                AppSettings.SetSetting("CloudManager_LastProviderName", provider.ProviderName);

                ShowLoggedIn(provider.ProviderType);
                await LoadCloudDataAsync(cts.Token);
            }
            catch (OperationCanceledException)
            {
                // User cancelled login - already back at sign-in screen
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[CloudManager] ConnectProvider ERROR: {ex.GetType().Name} - {ex.Message}");
                Logger.Instance.Error($"[CloudManager] StackTrace: {ex.StackTrace}");
                // Unlike auto-reconnect, the saved provider is kept here. When the data load fails
                // after a successful login, the next load of the control still tries to reconnect.
                if (!cts.IsCancellationRequested)
                {
                    ShowNotLoggedIn();
                }
            }
            finally
            {
                // Same ownership rule as in TryAutoReconnect: a newer attempt that replaced
                // _loginCts keeps _isLoading set, while a null left by logout lets it clear.
                if (_loginCts == cts || _loginCts == null)
                    _isLoading = false;
            }
        }

        /// <summary>
        /// Loads all cloud data in background with progress. Show loading screen over tabs.
        /// </summary>
        private async Task LoadCloudDataAsync(CancellationToken cancellationToken)
        {
            var totalSw = Stopwatch.StartNew();
            // No data is loaded without an authenticated provider; the tabs are left as they are.
            if (_provider == null || !_provider.IsAuthenticated) return;

            SetTabsEnabled(false);
            try
            {
                // Show loading screen over tabs
                PbLoading.SetStateEmpty();
                PbLoading.Visibility = Visibility.Visible;
                PbLoading.CurrentText = Properties.Resources.LoadingText;
                PbLoading.Value = 0;

                // 1. Get quota
                var sw = Stopwatch.StartNew();
                _quota = await _provider.GetQuotaAsync();
                sw.Stop();
                UpdateStorageBar(_quota.UsedBytes, _quota.TotalBytes);
                cancellationToken.ThrowIfCancellationRequested();
                PbLoading.Value = 5;

                // 2. Get ALL files recursively with live progress
                sw.Restart();
                long usedBytes = _quota?.UsedBytes ?? 0;
                int lastLoggedPct = 0;
                // Progress<T> created here on the UI thread posts each report back to it, so the
                // handler may set PbLoading directly.
                var progress = new Progress<long>(loadedBytes =>
                {
                    // Loading maps into the 5–95 band, with 5 reserved for the quota step and
                    // 95–100 for analysis. For example, 4 GB loaded of 10 GB used gives 5 + 90 ×
                    // 0.4 = 41. With no used bytes it stays at 5.
                    var pct = usedBytes > 0
                        ? (int)(5 + 90.0 * loadedBytes / usedBytes)
                        : 5;
                    // Clamp, because the loaded byte count can exceed the quota's used bytes and
                    // would otherwise push past 95.
                    pct = Math.Min(95, Math.Max(5, pct));
                    PbLoading.Value = pct;
                    string loaded = Globals.SizeInBytesToString((ulong)loadedBytes, true);
                    string total = Globals.SizeInBytesToString((ulong)usedBytes, true);
                    PbLoading.CurrentText = $"{loaded} / {total}";
                    if (pct / 10 > lastLoggedPct / 10)
                        lastLoggedPct = pct;
                });
                _allFiles = await _provider.GetFilesAsync("/", progress, cancellationToken);
                sw.Stop();
                cancellationToken.ThrowIfCancellationRequested();
                PbLoading.Value = 95;
                PbLoading.CurrentText = Properties.Resources.LoadingText;

                // 3. Analyze categories
                sw.Restart();
                AnalyzeCategories();
                sw.Stop();
                UpdateCategoryDisplay();

                // Hide loading screen – show tabs
                PbLoading.Visibility = Visibility.Collapsed;
                SetTabsEnabled(true);

                // Start precomputation in background (non-blocking)
                // Data is ready — each tab populates itself on first open
                var files = _allFiles.ToList(); // a copy: a delete on the UI thread changes _allFiles meanwhile
                _duplicateTask = Task.Run(() =>
                {
                    var s = Stopwatch.StartNew();
                    // Folders and empty files are left out of duplicate grouping.
                    var result = DuplicateGroup.ComputeGroups(files.Where(f => !f.IsFolder && f.Size > 0).ToList());
                    s.Stop();
                    return result;
                });
                _folderTreeTask = Task.Run(() =>
                {
                    var s = Stopwatch.StartNew();
                    var result = CloudFolderItem.BuildTree(files);
                    s.Stop();
                    return result;
                });

                sw.Restart();
                // ShowLoggedIn ran SetActiveTab while _allFiles was still null, so nothing was
                // populated then. Re-applying the tab now fills the visible tab.
                SetActiveTab(_activeTab);
                sw.Stop();

                totalSw.Stop();
            }
            catch (OperationCanceledException)
            {
                totalSw.Stop();
                PbLoading.Visibility = Visibility.Collapsed;
                SetTabsEnabled(true);
            }
            catch (Exception ex)
            {
                totalSw.Stop();
                Logger.Instance.Error($"[CloudManager] LoadCloudDataAsync ERROR after {totalSw.ElapsedMilliseconds}ms: {ex.GetType().Name} - {ex.Message}");
                Logger.Instance.Error($"[CloudManager] StackTrace: {ex.StackTrace}");
                PbLoading.Visibility = Visibility.Collapsed;
                SetTabsEnabled(true);
                // Rethrow so the caller's catch resets to the sign-in screen.
                throw; // the caller goes back to the sign-in screen
            }
        }

        /// <summary>
        /// Fills the category list.
        /// </summary>
        private void FillCategories()
        {
            // Google Drive gets its own label for the System category.
            string systemName = _currentProviderType == eCloudProvider.GoogleDrive
                ? Properties.Resources.CategoryGoogleSystem
                : Properties.Resources.CategorySystem;

            _categorySizes = new List<CloudCategory>
            {
                new CloudCategory { Id = eCloudCategory.Photos, DisplayName = Properties.Resources.CategoryPhotos, Size = 0, Color = LorvoTia.Core.Colors.CategoryPhotos },
                new CloudCategory { Id = eCloudCategory.Videos, DisplayName = Properties.Resources.CategoryVideos, Size = 0, Color = LorvoTia.Core.Colors.CategoryVideos },
                new CloudCategory { Id = eCloudCategory.Documents, DisplayName = Properties.Resources.CategoryDocuments, Size = 0, Color = LorvoTia.Core.Colors.CategoryDocuments },
                new CloudCategory { Id = eCloudCategory.Music, DisplayName = Properties.Resources.CategoryMusic, Size = 0, Color = LorvoTia.Core.Colors.CategoryMusic },
                new CloudCategory { Id = eCloudCategory.Other, DisplayName = Properties.Resources.CategoryOther, Size = 0, Color = LorvoTia.Core.Colors.CategoryOther },
                new CloudCategory { Id = eCloudCategory.System, DisplayName = systemName, Size = 0, Color = LorvoTia.Core.Colors.CategorySystem }
            };
        }

        /// <summary>
        /// Analyzes loaded files and assigns sizes to categories.
        /// </summary>
        private void AnalyzeCategories()
        {
            if (_allFiles == null) return;

            // Reset
            for (int i = 0; i < _categorySizes.Count; i++)
            {
                var cat = _categorySizes[i];
                cat.Size = 0;
                _categorySizes[i] = cat;
            }

            int skippedFiles = 0;

            foreach (var file in _allFiles.Where(f => !f.IsFolder))
            {
                eCloudCategory catId;
                string ext;
                try
                {
                    ext = CloudFileNameHelper.GetExtensionSafe(file.Name);
                }
                catch (Exception ex)
                {
                    // Unexpected — CloudFileNameHelper should not throw, but never let a single malformed
                    // file abort the entire analysis.
                    skippedFiles++;
                    Logger.Instance.Info($"[CloudManager] AnalyzeCategories: skipping file id='{file.Id ?? "<null>"}' name='{file.Name ?? "<null>"}': {ex.GetType().Name} - {ex.Message}");
                    continue;
                }

                // The first matching set wins, so an extension listed in several sets goes to the
                // earliest category checked.
                if (PhotoExtensions.Contains(ext))
                    catId = eCloudCategory.Photos;
                else if (VideoExtensions.Contains(ext))
                    catId = eCloudCategory.Videos;
                else if (DocumentExtensions.Contains(ext))
                    catId = eCloudCategory.Documents;
                else if (MusicExtensions.Contains(ext))
                    catId = eCloudCategory.Music;
                else
                    // Files with empty / non-standard / missing extensions also fall to Other —
                    // CloudFileNameHelper.GetExtensionSafe handles that without throwing.
                    catId = eCloudCategory.Other;

                // A category missing from the list yields -1, and that file's size is not counted
                // anywhere.
                var idx = _categorySizes.FindIndex(c => c.Id == catId);
                if (idx >= 0)
                {
                    var cat = _categorySizes[idx];
                    cat.Size += file.Size;
                    _categorySizes[idx] = cat;
                }
            }

            if (skippedFiles > 0)
                Logger.Instance.Info($"[CloudManager] AnalyzeCategories: skipped {skippedFiles} files due to errors");

            // System = system bytes reported by the quota
            int systemIdx = _categorySizes.FindIndex(c => c.Id == eCloudCategory.System);
            // The System size comes from the quota's system bytes, not from file sums, and is 0
            // when no quota is loaded.
            if (systemIdx >= 0)
            {
                var cat = _categorySizes[systemIdx];
                cat.Size = _quota?.SystemBytes ?? 0;
                _categorySizes[systemIdx] = cat;
            }
        }

        /// <summary>
        /// Updates the category display (sizes and color bar).
        /// </summary>
        private void UpdateCategoryDisplay()
        {
            if (_categorySizes == null) return;

            // Queued on the dispatcher, so the display reflects _categorySizes as it is when the
            // callback runs, not when it was queued.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Update category sizes
                foreach (var cat in _categorySizes)
                {
                    // Rows are matched by the Tag that AddCategoryRow sets. Without Google Drive
                    // there is no System row, so its size is not shown here even though the bar
                    // still draws it.
                    var panel = CategoryPanel.Children
                        .OfType<Grid>()
                        .FirstOrDefault(g => g.Tag is eCloudCategory id && id == cat.Id);

                    if (panel != null)
                    {
                        // Index 2 is the size text because AddCategoryRow adds dot, label and size
                        // in that order.
                        var tbSize = panel.Children[2] as TextBlock;
                        if (tbSize != null)
                            tbSize.Text = cat.Size > 0 ? Globals.SizeInBytesToString((ulong)cat.Size, true) : "—";
                    }
                }

                UpdateStorageBarSegments();
            }));
        }

        /// <summary>
        /// Updates the storage bar value displays.
        /// </summary>
        public void UpdateStorageBar(long usedBytes, long totalBytes)
        {
            // A zero or negative total leaves the previous text and bar unchanged.
            if (totalBytes <= 0) return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Free space is clamped at 0 when used exceeds total.
                long freeBytes = Math.Max(0, totalBytes - usedBytes);
                string used = Globals.SizeInBytesToString((ulong)usedBytes, true);
                string total = Globals.SizeInBytesToString((ulong)totalBytes, true);
                string free = Globals.SizeInBytesToString((ulong)freeBytes, true);
                TxtStorageInfo.Text = $"{string.Format(Properties.Resources.StorageUsed, used, total)}  |  {string.Format(Properties.Resources.StorageFree, free)}";

                UpdateStorageBarSegments();
            }));
        }

        /// <summary>
        /// Recalculates segments when storage bar is resized.
        /// </summary>
        private void StorageBarGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateStorageBarSegments();
        }

        /// <summary>
        /// Renders storage bar segments — category sizes when available, usage fallback.
        /// Each category gets a width proportional to its size / total disk size (quota).
        /// </summary>
        private void UpdateStorageBarSegments()
        {
            // Cleared first, so the early return below leaves an empty bar when the width or quota
            // is not known yet.
            StorageBarSegments.Children.Clear();

            double barWidth = StorageBarGrid.ActualWidth;
            if (barWidth <= 0 || _quota == null || _quota.TotalBytes <= 0) return;

            // Use category-based segments when category sizes are known
            if (_categorySizes != null && _categorySizes.Count > 0)
            {
                long totalCategorySize = _categorySizes.Sum(c => c.Size);
                // If the categories add up to more than the quota total, scale to their sum so
                // every segment fits. For example, a 300 px bar with a 100 GB total gives 20 GB of
                // photos 60 px.
                long referenceTotal = Math.Max(_quota.TotalBytes, totalCategorySize);
                double pxPerByte = barWidth / referenceTotal;
                double width = 0;
                var segments = new List<(double px, Color color)>();
                foreach (var cat in _categorySizes)
                {
                    if (cat.Size <= 0) continue;
                    double px = pxPerByte * cat.Size;
                    // Clip the segment that would overrun the bar, and stop once no width is left.
                    if (width + px > barWidth) px = barWidth - width;
                    if (px <= 0) break;
                    segments.Add((px, cat.Color));
                    width += px;
                }
                // The half-pixel tolerance absorbs floating-point rounding. Right corners are
                // rounded only when the last segment reaches the bar's end.
                bool fillsToEnd = width >= barWidth - 0.5;
                for (int i = 0; i < segments.Count; i++)
                {
                    bool isFirst = i == 0;
                    bool isLast = i == segments.Count - 1;
                    double rTL = isFirst ? 6 : 0;
                    double rTR = isLast && fillsToEnd ? 6 : 0;
                    double rBR = isLast && fillsToEnd ? 6 : 0;
                    double rBL = isFirst ? 6 : 0;
                    var seg = new Border
                    {
                        Width = segments[i].px,
                        Height = 12,
                        Background = new SolidColorBrush(segments[i].color),
                        CornerRadius = new CornerRadius(rTL, rTR, rBR, rBL)
                    };
                    StorageBarSegments.Children.Add(seg);
                }
            }
            else
            {
                // Fallback: used / total ratio
                double usedPercent = Math.Min(1.0, (double)_quota.UsedBytes / _quota.TotalBytes);
                // Fallback when no category sizes exist: one grey segment for used / total, capped
                // at a full bar. From 99.9% it counts as full and gets rounded right corners.
                double fillWidth = Math.Max(0, barWidth * usedPercent);
                bool isFull = usedPercent >= 0.999;
                var seg = new Border
                {
                    Width = fillWidth,
                    Height = 12,
                    Background = LorvoTia.Core.Brushs.GreyLight,
                    CornerRadius = new CornerRadius(6, isFull ? 6 : 0, isFull ? 6 : 0, 6)
                };
                StorageBarSegments.Children.Add(seg);
            }
        }

        /// <summary>
        /// Builds the initial category list.
        /// </summary>
        private void BuildCategoryList()
        {
            CategoryPanel.Children.Clear();
            foreach (var cat in _categorySizes)
            {
                // The System row appears only for Google Drive.
                if (_currentProviderType != eCloudProvider.GoogleDrive && cat.Id == eCloudCategory.System)
                    continue;

                AddCategoryRow(cat.Id, cat.DisplayName, cat.Color, "—");
            }
        }

        /// <summary>
        /// Adds a category row.
        /// </summary>
        private void AddCategoryRow(eCloudCategory id, string label, System.Windows.Media.Color color, string sizeText)
        {
            var row = new Grid
            {
                Margin = new Thickness(0, 4, 0, 4),
                Tag = id
            };

            // Columns: a 16 px dot, a label taking the remaining width, and the size text sized to
            // its content.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var colorDot = new Ellipse
            {
                Width = 12,
                Height = 12,
                Fill = new SolidColorBrush(color),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(colorDot, 0);

            var tbLabel = new TextBlock
            {
                Text = label,
                FontFamily = LorvoTia.Core.Fonts.Light,
                FontSize = 15,
                Foreground = LorvoTia.Core.Brushs.Bright,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 0, 0)
            };
            Grid.SetColumn(tbLabel, 1);

            var tbSize = new TextBlock
            {
                Text = sizeText,
                FontFamily = LorvoTia.Core.Fonts.Light,
                FontSize = 15,
                Foreground = LorvoTia.Core.Brushs.Bright,
                Opacity = 0.7,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(tbSize, 2);

            // Keep this order: UpdateCategoryDisplay and UpdateCategory read Children[2] as the
            // size text.
            row.Children.Add(colorDot);
            row.Children.Add(tbLabel);
            row.Children.Add(tbSize);
            CategoryPanel.Children.Add(row);
        }

        /// <summary>
        /// Updates a category row size text.
        /// </summary>
        public void UpdateCategory(int index, string sizeText)
        {
            // The index counts panel rows, which skip the System row without Google Drive, so it
            // need not match a _categorySizes index.
            if (index < 0 || index >= CategoryPanel.Children.Count) return;

            var row = CategoryPanel.Children[index] as Grid;
            if (row != null && row.Children.Count >= 3)
            {
                var tbSize = row.Children[2] as TextBlock;
                if (tbSize != null)
                    tbSize.Text = sizeText;
            }
        }

        /// <summary>
        /// Sets the active tab and shows/hides detail tables.
        /// Delegates to each tab's own SetActiveTab so they control
        /// their own detail visibility (DetailArea wraps tables only,
        /// buttons stay always visible at outer level).
        /// </summary>
        private void SetActiveTab(int tabIndex)
        {
            _activeTab = tabIndex;

            // Update tab indicator visibility on buttons
            TabIndicatorMediaManager.Visibility = (tabIndex == 0) ? Visibility.Visible : Visibility.Collapsed;
            TabIndicatorDuplicates.Visibility = (tabIndex == 1) ? Visibility.Visible : Visibility.Collapsed;
            TabIndicatorSmartView.Visibility = (tabIndex == 2) ? Visibility.Visible : Visibility.Collapsed;

            // Update tab label font weights
            LblTabMediaManager.FontFamily = (tabIndex == 0) ? LorvoTia.Core.Fonts.Bold : LorvoTia.Core.Fonts.Light;
            LblTabDuplicates.FontFamily = (tabIndex == 1) ? LorvoTia.Core.Fonts.Bold : LorvoTia.Core.Fonts.Light;
            LblTabSmartView.FontFamily = (tabIndex == 2) ? LorvoTia.Core.Fonts.Bold : LorvoTia.Core.Fonts.Light;

            // Update tab button background — active tab = light grey
            BtnTabMediaManager.ColorDefault = (tabIndex == 0) ? LorvoTia.Core.Colors.GreyLight : LorvoTia.Core.Colors.GreyMedium;
            BtnTabDuplicates.ColorDefault = (tabIndex == 1) ? LorvoTia.Core.Colors.GreyLight : LorvoTia.Core.Colors.GreyMedium;
            BtnTabSmartView.ColorDefault = (tabIndex == 2) ? LorvoTia.Core.Colors.GreyLight : LorvoTia.Core.Colors.GreyMedium;

            // Show/hide tab content areas
            ViewMediaManager.Visibility = (tabIndex == 0) ? Visibility.Visible : Visibility.Collapsed;
            ViewDuplicates.Visibility = (tabIndex == 1) ? Visibility.Visible : Visibility.Collapsed;
            ViewSmartView.Visibility = (tabIndex == 2) ? Visibility.Visible : Visibility.Collapsed;

            // Populate the active tab if data is ready and not yet populated
            PopulateActiveTab();
        }

        /// <summary>
        /// Populates the currently visible tab with file data on demand.
        /// Each tab renders when first opened; already-populated tabs are skipped.
        /// Re-populated when _allFiles changes (via InvalidateTabCache).
        /// </summary>
        private async void PopulateActiveTab()
        {
            if (_allFiles == null)
                return;

            // Skip if already populated with current data
            if (_tabPopulated[_activeTab])
                return;

            // Capture the tab before awaiting. If the user switches tabs while a task finishes,
            // the result is dropped and the flag stays false, so the tab is populated again on its
            // next visit.
            int tabIndex = _activeTab;

            try
            {
                switch (_activeTab)
                {
                    case 0:
                        ViewMediaManager.SetFiles(_allFiles);
                        break;
                    case 1:
                        if (_duplicateTask != null)
                        {
                            // Show the loading view only while the task is still running, so a
                            // finished task does not flash it.
                            if (!_duplicateTask.IsCompleted)
                            {
                                ViewDuplicates.ShowLoading();
                            }
                            var groups = await _duplicateTask;
                            if (_activeTab != tabIndex) return;
                            ViewDuplicates.ShowResults(groups, _allFiles);
                        }
                        else
                        {
                            // With no precomputed task, the raw file list goes to the view.
                            ViewDuplicates.SetFiles(_allFiles);
                        }
                        break;
                    case 2:
                        if (_folderTreeTask != null)
                        {
                            if (!_folderTreeTask.IsCompleted)
                            {
                                ViewSmartView.ShowLoading();
                            }
                            var folderTree = await _folderTreeTask;
                            if (_activeTab != tabIndex) return;
                            ViewSmartView.SetFolder(folderTree);
                        }
                        else
                        {
                            // With no task, the tree is built synchronously on the UI thread.
                            var folderTree = CloudFolderItem.BuildTree(_allFiles);
                            ViewSmartView.SetFolder(folderTree);
                        }
                        break;
                }

                // Mark the tab as populated only if it is still the visible one; an abandoned
                // await leaves it unpopulated.
                if (_activeTab == tabIndex)
                    _tabPopulated[tabIndex] = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[CloudManager] PopulateActiveTab ERROR: {ex.GetType().Name} - {ex.Message}");
                Logger.Instance.Error($"[CloudManager] StackTrace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Invalidates cached precomputation and populated state.
        /// Called after delete/reconnect so data is recomputed on next tab visit.
        /// </summary>
        private void InvalidateTabCache()
        {
            // Dropping the task references does not stop a running task; its result is simply
            // never read.
            _tabPopulated[0] = false;
            _tabPopulated[1] = false;
            _tabPopulated[2] = false;
            _duplicateTask = null;
            _folderTreeTask = null;
        }

        /// <summary>
        /// Enables or disables tab buttons and tab content during loading/operations.
        /// </summary>
        private void SetTabsEnabled(bool enabled)
        {
            BtnTabMediaManager.IsHitTestVisible = enabled;
            BtnTabDuplicates.IsHitTestVisible = enabled;
            BtnTabSmartView.IsHitTestVisible = enabled;

            // TabContent is collapsed so the loading bar shows alone.
            TabContent.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Tab button handlers.
        /// </summary>
        private void BtnTabMediaManager_Click(object sender, RoutedEventArgs e)
        {
            SetActiveTab(0);
        }

        private void BtnTabDuplicates_Click(object sender, RoutedEventArgs e)
        {
            SetActiveTab(1);
        }

        private void BtnTabSmartView_Click(object sender, RoutedEventArgs e)
        {
            SetActiveTab(2);
        }

        /// <summary>
        /// Opens the cloud provider web app in the browser.
        /// </summary>
        private void BtnOpenOnline_Click(object sender, RoutedEventArgs e)
        {
            if (_provider != null)
                Globals.OpenUrl(_provider.WebUrl);
        }

        /// <summary>
        /// Logout — disconnects and returns to login screen.
        /// </summary>
        private async void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            _loginCts?.Cancel();
            // Setting this to null lets an in-flight attempt's finally clear _isLoading.
            _loginCts = null;

            if (_provider != null)
            {
                // A logout error is only logged; local state and the saved provider are cleared
                // regardless.
                try { await _provider.LogoutAsync(); }
                catch (Exception ex) { Logger.Instance.Error($"Logout error: {ex.Message}"); }
            }

            AppSettings.SetSetting("CloudManager_LastProvider", "-1");
            AppSettings.SetSetting("CloudManager_LastProviderName", "");
            CloudManagerBase.Instance?.UpdateConnectionState("");
            ShowNotLoggedIn();
        }

        /// <summary>
        /// Handles DeleteRequested from child views (MediaManager, Duplicates).
        /// Shows confirmation, calls provider.DeleteFileAsync for each file,
        /// updates the total size bar, then refreshes current tab.
        /// </summary>
        private async void OnDeleteRequested(List<CloudFile> files)
        {
            // A missing provider or an empty selection is ignored without a prompt.
            if (_provider == null || files == null || files.Count == 0)
                return;

            // Prompt confirmation
            var result = MsgBox.WorkingThreadShowConfirmation(
                string.Format(Properties.Resources.ConfirmDelete, files.Count),
                Properties.Resources.SmartToolName,
                false);

            // Any answer other than OK leaves the files untouched.
            if (result != System.Windows.MessageBoxResult.OK) return;

            // Show inline progress during delete
            var totalSw = Stopwatch.StartNew();
            PbLoading.Visibility = Visibility.Visible;
            PbLoading.CurrentText = Properties.Resources.DeletingText;
            PbLoading.Value = 0;

            // Disable tab switching during delete
            BtnTabMediaManager.IsHitTestVisible = false;
            BtnTabDuplicates.IsHitTestVisible = false;
            BtnTabSmartView.IsHitTestVisible = false;
            // Delete blocks input through hit-testing and opacity. Unlike SetTabsEnabled, it keeps
            // TabContent visible, so the list stays on screen while dimmed.
            TabContent.IsHitTestVisible = false;
            BtnTabMediaManager.Opacity = 0.5;
            BtnTabDuplicates.Opacity = 0.5;
            BtnTabSmartView.Opacity = 0.5;
            TabContent.Opacity = 0.5;

            int deleted = 0;
            int failed = 0;
            long freedBytes = 0;

            // Collect successfully deleted files for targeted state updates
            var deletedFiles = new List<CloudFile>();

            // Files are deleted one at a time. A failure or exception on one file is counted and
            // the loop continues with the rest.
            for (int i = 0; i < files.Count; i++)
            {
                var fileSw = Stopwatch.StartNew();
                try
                {
                    var success = await _provider.DeleteFileAsync(files[i].Id);
                    fileSw.Stop();
                    if (success)
                    {
                        deleted++;
                        freedBytes += files[i].Size;
                        deletedFiles.Add(files[i]);
                        // Remove from in-memory list so duplicates/categories recalc without it
                        _allFiles?.Remove(files[i]);

                        // Prompt for store rating once after first successful delete
                        if (!ratingChecked)
                        {
                            // Set before the product checks, so the prompt is considered at most
                            // once per control instance, even when those checks do not allow it.
                            ratingChecked = true;
                            if (Protector.Instance.IsProtectProduct(Protector.ProtectProduct.CloudManager))
                            {
                                if (Protector.Instance.State == Protector.eProtectState.Unlocked)
                                {
                                    Protector.Instance.PromptUserToRateApp();
                                }
                            }
                        }
                    }
                    else
                    {
                        failed++;
                        Logger.Instance.Error($"[CloudManager] Delete FAILED {i+1}/{files.Count}: {files[i].Name} (returned false) in {fileSw.ElapsedMilliseconds}ms");
                    }
                }
                catch (Exception ex)
                {
                    fileSw.Stop();
                    failed++;
                    Logger.Instance.Error($"[CloudManager] Delete ERROR {i+1}/{files.Count}: {files[i].Name} - {ex.Message} in {fileSw.ElapsedMilliseconds}ms");
                }

                // Update progress after each file deletion
                var pct = (int)((i + 1) * 100.0 / files.Count);
                PbLoading.Value = pct;
                PbLoading.CurrentText = $"{Properties.Resources.DeletingText} ({i + 1}/{files.Count})";
            }

            totalSw.Stop();

            // Hide inline progress and re-enable tabs
            PbLoading.Visibility = Visibility.Collapsed;
            BtnTabMediaManager.IsHitTestVisible = true;
            BtnTabDuplicates.IsHitTestVisible = true;
            BtnTabSmartView.IsHitTestVisible = true;
            TabContent.IsHitTestVisible = true;
            BtnTabMediaManager.Opacity = 1;
            BtnTabDuplicates.Opacity = 1;
            BtnTabSmartView.Opacity = 1;
            TabContent.Opacity = 1;

            // Recalculate categories from updated file list
            var categorySw = Stopwatch.StartNew();
            // _allFiles has already lost the deleted files in the loop above, so categories are
            // recalculated without them.
            AnalyzeCategories();
            UpdateCategoryDisplay();

            // Subtract freed bytes from quota for correct storage bar
            if (_quota != null)
            {
                // Only bytes of successful deletes are subtracted. The quota is not fetched again.
                _quota.UsedBytes -= freedBytes;
                UpdateStorageBar(_quota.UsedBytes, _quota.TotalBytes);
            }

            // Targeted state update — only remove deleted files from each tab's data
            // No full re-run of the tab's setup logic
            if (deletedFiles.Count > 0)
            {
                // The ids drive targeted removal from each view, so no tab is rebuilt from
                // scratch.
                var deletedIds = new HashSet<string>(deletedFiles.Select(f => f.Id));

                if (_tabPopulated[0])
                    ViewMediaManager.RemoveFiles(deletedIds);

                if (_tabPopulated[1])
                {
                    ViewDuplicates.RemoveFiles(deletedIds);
                }
                else if (_duplicateTask != null && _duplicateTask.IsCompleted)
                {
                    // Tab not rendered yet but computed data is available —
                    // prune completed task result so next render shows clean data.
                    var groups = _duplicateTask.Result;
                    // Drop the deleted copies from each group, then drop groups with fewer than
                    // two copies. For example, a group of 3 with 2 deleted keeps 1 copy and is
                    // removed, since that is no longer a duplicate.
                    foreach (var group in groups)
                        group.Copies.RemoveAll(c => deletedIds.Contains(c.FileId));
                    groups.RemoveAll(g => g.Copies.Count < 2);
                    // Wrap the pruned list back into a completed task so PopulateActiveTab awaits
                    // it as usual.
                    _duplicateTask = Task.FromResult(groups);
                }
                else
                {
                    _duplicateTask = null; // still computing with the deleted files: the tab computes anew
                }

                if (_tabPopulated[2])
                {
                    ViewSmartView.RemoveFiles(deletedFiles);
                }
                else if (_folderTreeTask != null && _folderTreeTask.IsCompleted)
                {
                    // Tab not rendered yet but computed data is available —
                    // update folder sizes in the completed task result.
                    CloudFolderItem.RemoveFiles(_folderTreeTask.Result, deletedFiles);
                }
                else
                {
                    _folderTreeTask = null; // still building with the deleted files: the tab builds anew
                }
            }
            categorySw.Stop();
        }
    }
}
