/*
 * Keeps an observable list of process group rows, one per executable path or, when no path can be
 * read, per process name, and refreshes it by polling. Refresh calls CollectSnapshots to read CPU
 * time, I/O, working set and image path for each process through Win32 handles, then hands the
 * list to ApplySnapshots. ApplySnapshots matches snapshots to per-PID items by id and files new
 * items under a group row. It then drops items whose refresh cycle is old, recalculates usage,
 * aggregates groups and sorts, while collection notifications are suppressed. Afterwards it either
 * rebinds the late-bound view or lets each item raise its own property changes. The first
 * ApplySnapshots call only records the time, so usage values start from the second call.
 */
using ProcessViewer.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Input;
using static ProcessViewer.ProcessItems;

namespace ProcessViewer
{
    /// <summary>
    /// The collection holds only group rows; individual process items live in _processLookup and
    /// are reached through their group's _groupMembers.
    /// </summary>
    public class ProcessItems : ObservableCollection<ProcessItem>
    {
        /// <summary>
        /// Raised by SortItems when the recomputed SelectedItem differs, and on every OnSelected
        /// call.
        /// </summary>
        public delegate void SelectChangedEventHandler();

        /// <summary>
        /// Sort keys mapped to item properties in GetComparison; LMA compares
        /// LastMinutePercentActivity.
        /// </summary>
        public enum eSortOrder
        {
            Name,
            CPU,
            Mem,
            LMA,
            Read,
            Write
        }

        /// <summary>
        /// Incremented once per ApplySnapshots; items are stamped with it on create or refresh, and
        /// IsFresh against the current value decides which ones are stale.
        /// </summary>
        private ulong _currentRefreshCycle = 0;

        /// <summary>
        /// Flipped on every SetSortBy call, so the first call yields ascending.
        /// </summary>
        public bool Descending { get; private set; } = true;
        public eSortOrder SortOrder { get; private set; } = eSortOrder.LMA;

        public event SelectChangedEventHandler? SelectChanged;

        /// <summary>
        /// RebindItemsSource and RefreshList are resolved at run time, and the null-conditional
        /// calls skip them until SetListView has been called.
        /// </summary>
        dynamic ProcessListView; // the view, late bound: this model loads no WPF type, so it also runs without WPF (tests)

        TimeSpan lastTotalCpuTime = TimeSpan.Zero;
        /// <summary>
        /// MinValue means no cycle has run yet; ApplySnapshots only records the time in that case.
        /// </summary>
        private DateTime _lastTime = DateTime.MinValue;

        /// <summary>
        /// Keyed by PID, so a reused PID is treated as the existing process and refreshed, not
        /// created anew.
        /// </summary>
        private readonly Dictionary<int, ProcessItem> _processLookup = new();
        /// <summary>
        /// Keys come from GetGroupKey, which already lowercases, so the ignore-case comparer is a
        /// second guard for the same rule.
        /// </summary>
        private readonly Dictionary<string, ProcessItem> _groupLookup = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Read by OnCollectionChanged; set during ApplySnapshots and Resort so bulk edits raise no
        /// per-item events.
        /// </summary>
        private bool _suppressNotifications = false;
        /// <summary>
        /// Set when a group row is added or removed in the current cycle; forces a view rebind and
        /// resets hover.
        /// </summary>
        private bool _structuralChange = false;
        /// <summary>
        /// Set by SortItems when any position differs after sorting.
        /// </summary>
        private bool _orderChanged = false;
        /// <summary>
        /// Last item passed to TrackHover, so the previous one can be cleared without scanning the
        /// list.
        /// </summary>
        private ProcessItem? _currentHoveredItem;
        // P/Invoke declarations for process handles and times
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        private static extern bool GetProcessTimes(IntPtr hProcess, out long lpCreationTime, out long lpExitTime, out long lpKernelTime, out long lpUserTime);

        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool GetProcessMemoryInfo(IntPtr hProcess, out PROCESS_MEMORY_COUNTERS ppsmemCounters, int cb);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool QueryFullProcessImageName(IntPtr hProcess, uint dwFlags, StringBuilder lpExeName, ref int lpdwSize);

        /// <summary>
        /// Full access is needed for the I/O counters (the code reads them only with it); limited
        /// access still serves times, memory and image name.
        /// </summary>
        private const uint PROCESS_QUERY_INFORMATION = 0x0400;
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        // Cache to avoid calling FileVersionInfo repeatedly
        private static readonly ConcurrentDictionary<string, string?> _fileDescriptionCache = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Sequential layout mirrors the native counters record, and cb must hold its size before
        /// the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PROCESS_MEMORY_COUNTERS
        {
            public uint cb;
            public uint PageFaultCount;
            public IntPtr PeakWorkingSetSize;
            public IntPtr WorkingSetSize;
            public IntPtr QuotaPeakPagedPoolUsage;
            public IntPtr QuotaPagedPoolUsage;
            public IntPtr QuotaPeakNonPagedPoolUsage;
            public IntPtr QuotaNonPagedPoolUsage;
            public IntPtr PagefileUsage;
            public IntPtr PeakPagefileUsage;
        }

        /// <summary>
        /// Clears Hover only on the previously tracked item, leaving the new item's flag to the
        /// caller.
        /// </summary>
        internal void TrackHover(ProcessItem item)
        {
            if (_currentHoveredItem != null && _currentHoveredItem != item)
            {
                _currentHoveredItem.Hover = false;
            }
            _currentHoveredItem = item;
        }

        /// <summary>
        /// Null results are cached too, so a file with no description or one that throws is read
        /// only once per path for the process lifetime.
        /// </summary>
        private static string? GetCachedFileDescription(string? path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (_fileDescriptionCache.TryGetValue(path, out var cached))
            {
                return cached;
            }

            try
            {
                string description = FileVersionInfo.GetVersionInfo(path).FileDescription;
                if (string.IsNullOrWhiteSpace(description))
                {
                    description = null;
                }

                _fileDescriptionCache[path] = description;
                return description;
            }
            catch
            {
                _fileDescriptionCache[path] = null;
                return null;
            }
        }

        /// <summary>
        /// Example: "C:\App\Tool.exe" gives "c:\app\tool.exe"; no path with name "Tool" gives
        /// "name:tool"; a null name gives "name:".
        /// </summary>
        private static string GetGroupKey(string? path, string? processName)
        {
            if (!string.IsNullOrEmpty(path))
            {
                return path.ToLowerInvariant();
            }

            return "name:" + (processName ?? "").ToLowerInvariant();
        }

        /// <summary>
        /// Each Has flag tells whether the matching values were read; when false the values stay at
        /// their defaults of zero or null.
        /// </summary>
        internal readonly struct ProcessSnapshot
        {
            public int Id { get; init; }
            public Process? Proc { get; init; }
            public TimeSpan TotalProcessorTime { get; init; }
            public bool HasCpu { get; init; }
            public ulong ReadBytes { get; init; }
            public ulong WriteBytes { get; init; }
            public bool HasIo { get; init; }
            public long WorkingSet { get; init; }
            public bool HasMem { get; init; }
            public string? Path { get; init; }
            public string? FileDescription { get; init; }
        }

        /// <summary>
        /// Each snapshot carries its Process object, and ApplySnapshots takes ownership of it: it
        /// is disposed there or handed to the new ProcessItem.
        /// </summary>
        internal List<ProcessSnapshot> CollectSnapshots()
        {
            var swCollect = Stopwatch.StartNew();
            var snapshots = new List<ProcessSnapshot>(300);
            foreach (var proc in Process.GetProcesses())
            {
                // PID 0 is skipped and its Process disposed at once.
                if (proc.Id == 0)
                {
                    proc.Dispose();
                    continue;
                }

                try
                {
                    var snap = new ProcessSnapshot { Id = proc.Id, Proc = proc };

                    // Enhanced snapshot collection: try full access first, then limited
                    var processHandle = OpenProcess(PROCESS_QUERY_INFORMATION, false, proc.Id);
                    // Remembered because only a full-access handle is used for the I/O counters
                    // below.
                    var hasFull = processHandle != IntPtr.Zero;
                    if (!hasFull)
                    {
                        processHandle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, proc.Id);
                    }
                    if (processHandle != IntPtr.Zero)
                    {
                        // Total processor time via GetProcessTimes
                        if (GetProcessTimes(processHandle, out _, out _, out var kernelTime, out var userTime))
                        {
                            // Kernel and user times are in 100-ns units, the same as TimeSpan
                            // ticks; 10,000,000 + 5,000,000 gives 1.5 s.
                            snap = snap with { TotalProcessorTime = new TimeSpan(kernelTime + userTime), HasCpu = true };
                        }

                        // Process I/O counters
                        if (hasFull && ProcessItem.GetProcessIoCounters(processHandle, out var ioCounters))
                        {
                            // Transfer counts are cumulative totals since process start; rates
                            // come later from differences between cycles.
                            snap = snap with { ReadBytes = ioCounters.ReadTransferCount, WriteBytes = ioCounters.WriteTransferCount, HasIo = true };
                        }

                        // Memory information via GetProcessMemoryInfo
                        var memCounters = new PROCESS_MEMORY_COUNTERS();
                        // cb is both stored in the struct and passed as the size argument.
                        memCounters.cb = (uint)Marshal.SizeOf(typeof(PROCESS_MEMORY_COUNTERS));
                        if (GetProcessMemoryInfo(processHandle, out memCounters, (int)memCounters.cb))
                        {
                            // WorkingSetSize is pointer-sized, so it is widened to long.
                            snap = snap with { WorkingSet = memCounters.WorkingSetSize.ToInt64(), HasMem = true };
                        }

                        // Path + FileDescription
                        var sb = new StringBuilder(1024);
                        // size goes in as the buffer capacity in characters and, on success, comes
                        // back as the length written.
                        int size = sb.Capacity;
                        if (QueryFullProcessImageName(processHandle, 0, sb, ref size))
                        {
                            snap = snap with
                            {
                                Path = sb.ToString(),
                                FileDescription = GetCachedFileDescription(sb.ToString())
                            };
                        }

                        // Closed on this path after all queries; the snapshot keeps the Process
                        // object, not the handle.
                        CloseHandle(processHandle);
                    }

                    // Added even when no handle could be opened, with all Has flags false.
                    snapshots.Add(snap);
                }
                catch
                {
                    // A process that throws is disposed and left out of the list.
                    proc.Dispose();
                }
            }
            swCollect.Stop();
            return snapshots;
        }

        public ProcessItems() : base()
        {
        }

        // The currently selected item
        public ProcessItem? SelectedItem { get; private set; }

        /// <summary>
        /// Skipping the base call also skips the Count and indexer property notifications it
        /// raises.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotifications)
            {
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        /// Collection and application are separate so ApplySnapshots can also be fed snapshots
        /// built elsewhere.
        /// </summary>
        public void Refresh()
        {
            var snapshots = CollectSnapshots();
            ApplySnapshots(snapshots);
        }

        internal void ApplySnapshots(List<ProcessSnapshot> snapshots)
        {
            var swApply = Stopwatch.StartNew();
            var swPhase = Stopwatch.StartNew();

            // Bumped before any item is touched, so items refreshed below count as fresh and all
            // others as stale.
            _currentRefreshCycle++;

            _structuralChange = false;
            var timeNow = DateTime.Now;
            if (_lastTime != DateTime.MinValue)
            {
                // Elapsed wall time scaled by core count gives total available CPU milliseconds;
                // 1000 ms on 8 cores gives 8000.
                var deltaTime = (timeNow - _lastTime).TotalMilliseconds * Environment.ProcessorCount;

                // Suppress collection change notifications while the snapshots are applied,
                // stale items are removed, groups are aggregated and the list is sorted.
                _suppressNotifications = true;

                // A failing snapshot is logged and skipped, so one bad process does not stop the
                // cycle.
                foreach (var snap in snapshots)
                {
                    try
                    {
                        ApplyIndividualSnapshot(snap);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex.ToString());
                    }
                }
                {

                    swPhase.Stop();

                    swPhase.Restart();

                    // Remove stale processes
                    int removedCount = 0;
                    // IDs are gathered first because removing from a dictionary while enumerating
                    // it throws.
                    var staleIds = new List<int>();
                    foreach (var kvp in _processLookup)
                    {
                        if (!kvp.Value.IsFresh(_currentRefreshCycle))
                        {
                            staleIds.Add(kvp.Key);
                        }
                    }

                    foreach (var id in staleIds)
                    {
                        var item = _processLookup[id];
                        _processLookup.Remove(id);
                        removedCount++;

                        // A group row is removed from the list only when its last member is gone;
                        // partial removals keep the row.
                        var group = item._groupRepresentative;
                        if (group != null)
                        {
                            group._groupMembers.Remove(item);
                            if (group._groupMembers.Count == 0)
                            {
                                string key = GetGroupKey(item.Path, item.Name);
                                _groupLookup.Remove(key);
                                this.Items.Remove(group);
                                _structuralChange = true;
                            }
                        }
                    }

                    // Recalculate usage for individual items (CPU, IO, Mem)
                    foreach (var item in _processLookup.Values)
                    {
                        // Runs before group aggregation, which works from the members' fresh
                        // values.
                        item.RecalculateUsage(deltaTime);
                    }

                    swPhase.Stop();


                    swPhase.Restart();

                    // Aggregate groups (CPU, IO, Mem, LMA, BytesPerSec, etc.)
                    foreach (var group in _groupLookup.Values)
                    {
                        // Groups with members removed this cycle are still aggregated if they kept
                        // at least one member.
                        group.AggregateGroup();
                    }

                    // Save hover state before SortItems.
                    int hoverIndexBeforeSort = -1;
                    // Records the screen index of the first hovered row, since sorting may move a
                    // different item under the pointer.
                    for (int i = 0; i < this.Items.Count; i++)
                    {
                        if (this.Items[i].Hover)
                        {
                            hoverIndexBeforeSort = i;
                            break;
                        }
                    }

                    // Sort the display list based on current sort order
                    SortItems();

                    // Re-apply hover state after sort if structural change occurred.
                    if (_structuralChange || _orderChanged)
                    {
                        // After a reorder the hovered row index points to another item, so every
                        // flag is cleared; hover is restored to the same index only when rows were
                        // neither added nor removed.
                        for (int i = 0; i < this.Items.Count; i++)
                        {
                            this.Items[i].Hover = false;
                        }
                        if (!_structuralChange && hoverIndexBeforeSort >= 0 && hoverIndexBeforeSort < this.Items.Count)
                        {
                            this.Items[hoverIndexBeforeSort].Hover = true;
                        }
                    }

                    // Re-enabled before the rebind so the view sees the collection in its final
                    // state.
                    _suppressNotifications = false;

                    swPhase.Stop();


                    swPhase.Restart();


                    // Only rebind list view when items are added/removed or order changes.
                    if (_structuralChange || _orderChanged)
                    {
                        // Old subscribers are cleared because rebinding makes the view subscribe
                        // again.
                        foreach (var item in this)
                        {
                            item.ClearPropertyChangedSubscribers();
                        }
                        ProcessListView?.RebindItemsSource();
                    }

                    swPhase.Stop();


                    swPhase.Restart();

                    // When no rebind happened, the view is kept current only through each item's
                    // own property notifications.
                    int totalNotifications = 0;
                    int totalSubscribers = 0;
                    foreach (var item in this)
                    {
                        totalNotifications += item.NotifyBindingProperties();
                        totalSubscribers += item.SubscriberCount;
                    }

                    swPhase.Stop();
                    swApply.Stop();
                }
            }
            else
            {
                // The first cycle creates no items, so every snapshot's Process is disposed here.
                foreach (var snap in snapshots) snap.Proc?.Dispose(); // the first cycle only takes the time
            }
            // Set on both branches, so the next cycle's delta covers the time since this one.
            _lastTime = timeNow;
        }

        /// <summary>
        /// The comparison is rebuilt only when SortOrder or Descending differ from the cached pair.
        /// </summary>
        private Comparison<ProcessItem>? _cachedComparison;
        private eSortOrder _cachedSortOrder = eSortOrder.LMA;
        private bool _cachedDescending = true;
        /// <summary>
        /// Grows but never shrinks, so repeated sorts reuse one array.
        /// </summary>
        private ProcessItem?[] _sortBuffer = Array.Empty<ProcessItem>();

        private Comparison<ProcessItem> GetComparison()
        {
            if (_cachedComparison != null && _cachedSortOrder == SortOrder && _cachedDescending == Descending)
                return _cachedComparison;

            _cachedSortOrder = SortOrder;
            _cachedDescending = Descending;
            // Multiplying by -1 inverts each comparison; with Descending the larger value sorts
            // first.
            int dir = Descending ? -1 : 1;

            switch (SortOrder)
            {
                case eSortOrder.Name:
                    // Name order uses BaseName case-insensitively.
                    _cachedComparison = (ProcessItem? a, ProcessItem? b) => dir * string.Compare(a!.BaseName, b!.BaseName, StringComparison.OrdinalIgnoreCase);
                    break;
                case eSortOrder.CPU:
                    _cachedComparison = (ProcessItem? a, ProcessItem? b) => dir * a!.CPULoadValue.CompareTo(b!.CPULoadValue);
                    break;
                case eSortOrder.Mem:
                    _cachedComparison = (ProcessItem? a, ProcessItem? b) => dir * a!.MemLoadValue.CompareTo(b!.MemLoadValue);
                    break;
                case eSortOrder.LMA:
                    _cachedComparison = (ProcessItem? a, ProcessItem? b) => dir * a!.LastMinutePercentActivity.CompareTo(b!.LastMinutePercentActivity);
                    break;
                case eSortOrder.Read:
                    _cachedComparison = (ProcessItem? a, ProcessItem? b) => dir * a!.ReadBytesPerSec.CompareTo(b!.ReadBytesPerSec);
                    break;
                case eSortOrder.Write:
                    _cachedComparison = (ProcessItem? a, ProcessItem? b) => dir * a!.WriteBytesPerSec.CompareTo(b!.WriteBytesPerSec);
                    break;
                default:
                    // Any other enum value compares equal, leaving order to the SortPos tie-break.
                    _cachedComparison = (ProcessItem? a, ProcessItem? b) => 0;
                    break;
            }
            return _cachedComparison;
        }

        // Sort the display list using array-buffer sort (avoids per-Move event storms).
        // Copies items to array, sorts in-place, applies SortPos + sorted order.
        private void SortItems()
        {
            // Reset each call, so it reflects only this sort.
            _orderChanged = false;
            int n = this.Items.Count;
            if (n == 0)
            {
                return;
            }

            // Copy to array buffer (reusing allocation)
            if (_sortBuffer.Length < n)
            {
                // Sized at twice the need, so 300 rows allocate 600 slots and growth up to 600
                // reallocates nothing.
                _sortBuffer = new ProcessItem[n * 2];
            }
            this.Items.CopyTo(_sortBuffer, 0);

            // Sort array in-place.
            var primaryComp = GetComparison();
            // Array.Sort is not stable, so ties fall back to last cycle's SortPos; equal rows keep
            // their order instead of swapping each refresh.
            Array.Sort(_sortBuffer, 0, n, Comparer<ProcessItem?>.Create((a, b) =>
            {
                int cmp = primaryComp(a!, b!);
                if (cmp != 0)
                {
                    return cmp;
                }
                return a!.SortPos.CompareTo(b!.SortPos);
            }));

            // Apply sort positions and write sorted order back (collect old SelectedItem first)
            ProcessItem? oldSelected = SelectedItem;
            // Selection is recomputed from the items' Selected flags rather than kept from the old
            // reference.
            SelectedItem = null;
            for (int i = 0; i < n; i++)
            {
                // Order counts as changed as soon as any slot holds a different item than before.
                if (!_orderChanged && this.Items[i] != _sortBuffer[i])
                {
                    _orderChanged = true;
                }
                if (_sortBuffer[i] != null)
                {
                    // SortPos is refreshed for every item, giving the next sort's tie-break its
                    // current positions.
                    _sortBuffer[i]!.SortPos = i;
                    if (_sortBuffer[i]!.Selected)
                    {
                        SelectedItem = _sortBuffer[i];
                    }
                }
            }

            // Write back only when order changed
            if (_orderChanged)
            {
                // Writing through Items, the inner list, raises no collection events; the view
                // catches up via the rebind in ApplySnapshots or Resort.
                for (int i = 0; i < n; i++)
                {
                    this.Items[i] = _sortBuffer[i]!;
                }
            }

            // SelectChanged fires only when sorting changes which item is selected, for example
            // when the selected group row was removed.
            if (SelectedItem != oldSelected)
            {
                SelectChanged?.Invoke();
            }
        }

        /// <summary>
        /// Only sets the key and direction, so the list is reordered once Resort or the next
        /// refresh runs. Switching to another column also flips direction.
        /// </summary>
        public void SetSortBy(eSortOrder sortOrder)
        {
            SortOrder = sortOrder;
            Descending = !Descending;
        }

        /// <summary>
        /// Hover is cleared on every row, since rows move under the pointer, and the view is always
        /// rebound here even when the order did not change.
        /// </summary>
        public void Resort()
        {
            _suppressNotifications = true;
            SortItems();
            _suppressNotifications = false;
            foreach (var item in this.Items)
            {
                item.Hover = false;
            }
            foreach (var item in this)
            {
                item.ClearPropertyChangedSubscribers();
            }
            ProcessListView?.RebindItemsSource();
        }

        /// <summary>
        /// Existing items are refreshed in place; group lookup runs only for new items, since an
        /// item's group does not change.
        /// </summary>
        private void ApplyIndividualSnapshot(ProcessSnapshot snap)
        {
            // Find or create individual process item
            ProcessItem item;
            bool isNewItem = false;

            if (_processLookup.TryGetValue(snap.Id, out item))
            {
                item.RefreshFromSnapshot(_currentRefreshCycle, snap.TotalProcessorTime, snap.HasCpu, snap.ReadBytes, snap.WriteBytes, snap.HasIo, snap.WorkingSet, snap.HasMem);
                // The existing item already has its own Process, so the snapshot's new one is
                // disposed.
                snap.Proc?.Dispose();
            }
            else
            {
                isNewItem = true;
                // A new item receives the whole snapshot, including ownership of its Process
                // object.
                item = new ProcessItem(this, _currentRefreshCycle, snap);
                _processLookup[snap.Id] = item;
            }

            if (isNewItem)
            {
                // Find or create group aggregate
                string key = GetGroupKey(snap.Path, item.Name);
                ProcessItem? group;
                // Grouping uses the snapshot's path, so all processes from the same executable
                // share one row.
                if (!_groupLookup.TryGetValue(key, out group))
                {
                    group = ProcessItem.CreateGroup(this, snap.Path, snap.FileDescription, item.Name);
                    _groupLookup[key] = group;
                    // Added while notifications are suppressed; the view learns of it through the
                    // rebind triggered by _structuralChange.
                    this.Add(group);
                    _structuralChange = true;
                }

                // Both links are set so stale removal can find the group from the item and empty
                // groups can be detected.
                group._groupMembers.Add(item);
                item._groupRepresentative = group;
            }
        }

        /// <summary>
        /// Clears Selected on every other row, asks the view to redraw only if a flag changed, and
        /// raises SelectChanged even when the selection stays the same.
        /// </summary>
        public void OnSelected(ProcessItem? selectedItem)
        {
            var changed = false;
            foreach (var processItem in this)
            {
                if (processItem.Selected && processItem != selectedItem)
                {
                    processItem.Selected = false;
                    changed = true;
                }
            }

            if (changed)
            {
                ProcessListView?.RefreshList();
            }
            SelectedItem = selectedItem;
            SelectChanged?.Invoke();
        }

        /// <summary>
        /// Only clears other rows' Hover; setting the flag on hoveredItem is left to the caller.
        /// </summary>
        public void OnHover(ProcessItem? hoveredItem)
        {
            var changed = false;
            foreach (var processItem in this)
            {
                if (processItem.Hover && processItem != hoveredItem)
                {
                    processItem.Hover = false;
                    changed = true;
                }
            }
            if (changed)
            {
                ProcessListView?.RefreshList();
            }
        }

        /// <summary>
        /// Stored in the dynamic field, so calls on the view resolve at run time.
        /// </summary>
        public void SetListView(ProcessListView View)
        {
            ProcessListView = View;
        }
    }
}
