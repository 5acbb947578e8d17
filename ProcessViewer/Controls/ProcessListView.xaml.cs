/*
 * Shows a list bound to a ProcessItems collection and keeps it current with a one-second
 * DispatcherTimer that exists only between Loaded and Unloaded. The first load refreshes the
 * collection, starts a background count fetch for the distinct file names, starts the timer and
 * marks the sort column. Each tick collects snapshots on a worker thread and applies them on the
 * UI thread, and a pending flag keeps ticks from overlapping. The sort buttons set the key, resort
 * and redraw the arrows. RefreshList and RebindItemsSource reset the binding so every item
 * container is rebuilt.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;

namespace ProcessViewer.Controls
{
    // view updated by a timer (.Loaded .Unloaded)

    public partial class ProcessListView : UserControl
    {
        ProcessItems ProcessItems;
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Loaded can fire more than once for the same control, so this flag limits setup to once
        /// per load cycle. Unloaded clears it, but only when a timer existed.
        /// </summary>
        private bool alreadyLoaded = false;
        /// <summary>
        /// Set when a tick starts a capture. Cleared in the UI-thread continuation, even after an
        /// exception, so that the next tick can capture again.
        /// </summary>
        private bool _refreshPending = false;

        public ProcessListView(ProcessItems processItems)
        {
            InitializeComponent();

            this.ProcessItems = processItems;
            this.ProcessItems.SetListView(this);

            this.ItemList.ItemsSource = this.ProcessItems;

            this.Loaded += ProcessListView_Loaded;
            this.Unloaded += ProcessListView_Unloaded;
        }

        private void ProcessListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!alreadyLoaded)
            {
                alreadyLoaded = true;
                this.ProcessItems.Refresh();
                if (this.ProcessItems.Count == 0)
                {
                    // the very first refresh only records the time: take a real snapshot before fetching the counts
                    this.ProcessItems.Refresh();
                }

                // Kick off count fetching on a background thread.
                var fileNames = this.ProcessItems.Select(p => p.FileName).Distinct().ToList();
                // The returned task is not awaited, so loading continues while the counts are
                // fetched in the background.
                Task.Run(() => ProcessReporter.FetchCountsAsync(fileNames));

                try
                {
                    // Unloaded nulls the timer, so each load cycle creates at most one. If setup
                    // fails, the error is logged and the control is collapsed, and ticks then
                    // return early because they require Visible.
                    if (dispatcherTimer == null)
                    {
                        dispatcherTimer = new DispatcherTimer();
                        dispatcherTimer.Tick += DispatcherTimer_Tick;
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                        dispatcherTimer.Start();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(
                        "Error initializing ProcessViewer");
                    Logger.Instance.Exception(ex, "Error initializing ProcessViewer Meter");
                    this.Visibility = Visibility.Collapsed;
                }

                ShowSort();
            }
        }

        private void ProcessListView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (dispatcherTimer != null)
            {
                // Detaching the handler and dropping the timer stops ticks from firing into an
                // unloaded view. If no timer was ever created, alreadyLoaded stays true and a
                // later Loaded skips setup.
                dispatcherTimer.Stop();
                dispatcherTimer.Tick -= DispatcherTimer_Tick;
                dispatcherTimer = null;

                // reset so we need to refresh items next time we open the view
                alreadyLoaded = false;
            }
        }

        /// <summary>
        /// Capture process data on a background thread, then marshal back to
        /// the UI thread to update properties.
        /// _refreshPending prevents overlapping captures if one takes >1 s.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Skips the tick while the control is not visible or while an earlier capture has not
            // yet been applied.
            if (this.Visibility != Visibility.Visible || _refreshPending)
                return;

            _refreshPending = true;

            var tickStart = Stopwatch.StartNew();

            // The tick runs on the UI thread, so FromCurrentSynchronizationContext schedules the
            // continuation back on the dispatcher. There ApplySnapshots can safely update the
            // bound items.
            Task.Factory.StartNew(() =>
            {
                var snapshots = this.ProcessItems.CollectSnapshots();
                return new { Snapshots = snapshots, BgDoneMs = tickStart.Elapsed.TotalMilliseconds };
            }).ContinueWith(t =>
            {
                try
                {
                    // Reading t.Result rethrows if CollectSnapshots failed. The catch then logs
                    // it, and the pending flag is still cleared below.
                    if (t.Result?.Snapshots != null)
                    {
                        var bgDone = t.Result.BgDoneMs;
                        var uiStart = tickStart.Elapsed.TotalMilliseconds;
                        this.ProcessItems.ApplySnapshots(t.Result.Snapshots);
                        tickStart.Stop();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Exception(ex, "ProcessViewer Refresh");
                }
                _refreshPending = false;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void ShowSort()
        {
            // Ascending shows ▲ and descending ▼. All six labels are blanked first so that only
            // the active column carries an arrow, and an order outside the switch leaves them all
            // blank.
            string t = "▲";
            if (this.ProcessItems.Descending)
                t = "▼";
            this.LblSortCPU.Text = "";
            this.LblSortMem.Text = "";
            this.LblSortName.Text = "";
            this.LblSortRead.Text = "";
            this.LblSortWrite.Text = "";
            this.LblSortLMA.Text = "";
            switch (this.ProcessItems.SortOrder)
            {
                case ProcessItems.eSortOrder.Name:
                    this.LblSortName.Text = t;
                    break;
                case ProcessItems.eSortOrder.CPU:
                    this.LblSortCPU.Text = t;
                    break;
                case ProcessItems.eSortOrder.Mem:
                    this.LblSortMem.Text = t;
                    break;
                case ProcessItems.eSortOrder.Read:
                    this.LblSortRead.Text = t;
                    break;
                case ProcessItems.eSortOrder.Write:
                    this.LblSortWrite.Text = t;
                    break;
                case ProcessItems.eSortOrder.LMA:
                    this.LblSortLMA.Text = t;
                    break;
            }
        }

        public void RefreshList()
        {
            foreach (var processItem in this.ProcessItems)
            {
                processItem.Hover = false;
            }

            // Assigning the same collection again would not be a change. Going through null makes
            // the list discard and regenerate every container, and the Hover flags are reset
            // beforehand.
            this.ItemList.ItemsSource = null;
            this.ItemList.ItemsSource = this.ProcessItems;
            this.ShowSort();                
        }

        public void RebindItemsSource()
        {
            // Save scroll position before invalidating container visuals
            var scrollViewer = FindScrollViewer(ItemList);
            // Rebinding loses the scroll position, so the offset is read first. It is 0 when no
            // ScrollViewer is found.
            double previousOffset = scrollViewer?.VerticalOffset ?? 0;

            // Force change notification to rebind all item containers
            ItemList.ItemsSource = null;
            ItemList.ItemsSource = this.ProcessItems;

            // Restore scroll position after rebinding
            if (scrollViewer != null)
            {
                // Forces the new containers to be laid out before scrolling, so that the saved
                // offset applies to the rebuilt content.
                ItemList.UpdateLayout();
                scrollViewer.ScrollToVerticalOffset(previousOffset);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer, including the
        /// given object itself. Returns null when none exists, for example before a template is
        /// applied.
        /// </summary>
        private static ScrollViewer FindScrollViewer(DependencyObject obj)
        {
            if (obj is ScrollViewer sv) return sv;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var result = FindScrollViewer(System.Windows.Media.VisualTreeHelper.GetChild(obj, i));
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Each sort button follows the same order: set the key, resort the collection, then update
        /// the arrow labels to match.
        /// </summary>
        private void BtnName_Click(object sender, RoutedEventArgs e)
        {
            this.ProcessItems.SetSortBy(ProcessItems.eSortOrder.Name);
            this.ProcessItems.Resort();
            this.ShowSort();
        }

        private void BtnCPU_Click(object sender, RoutedEventArgs e)
        {
            this.ProcessItems.SetSortBy(ProcessItems.eSortOrder.CPU);
            this.ProcessItems.Resort();
            this.ShowSort();
        }

        private void BtnMem_Click(object sender, RoutedEventArgs e)
        {
            this.ProcessItems.SetSortBy(ProcessItems.eSortOrder.Mem);
            this.ProcessItems.Resort();
            this.ShowSort();
        }

        private void BtnLMA_Click(object sender, RoutedEventArgs e)
        {
            this.ProcessItems.SetSortBy(ProcessItems.eSortOrder.LMA);
            this.ProcessItems.Resort();
            this.ShowSort();
        }

        private void BtnRead_Click(object sender, RoutedEventArgs e)
        {
            this.ProcessItems.SetSortBy(ProcessItems.eSortOrder.Read);
            this.ProcessItems.Resort();
            this.ShowSort();
        }

        /// <summary>
        /// Same three steps as the other sort buttons, using Write as the key.
        /// </summary>
        private void BtnWrite_Click(object sender, RoutedEventArgs e)
        {
            this.ProcessItems.SetSortBy(ProcessItems.eSortOrder.Write);
            this.ProcessItems.Resort();
            this.ShowSort();
        }
    }
}
