/*
 * Shows a directory tree as a treemap: each DirectoryView fills a Grid with one nested
 * DirectoryView per child item, sized in proportion to its bytes. One static RootView holds the
 * tree currently shown. ChangeRootPartion scans a drive on a background task and sends throttled
 * progress to RootView, which swaps its grid for a radial progress control. When the scan ends, it
 * hands the finished DiskViewItem back to the UI thread for Build. Children compare their item's
 * Parent with RootView.Item, so only the root's direct children react to hover, double-click and
 * background highlighting.
 */
using SmartDiskView.FileSystem;
using SmartDiskView.Properties;
using SmartProtect;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LorvoTia.Core;
using LorvoTia.Core.Controls;

namespace SmartDiskView.Controls
{
    /// <summary>
    /// Interaction logic for DirectoryView.xaml
    /// </summary>
    public partial class DirectoryView : System.Windows.Controls.UserControl
    {
        public static RoutedEvent RootChangedEvent = EventManager.RegisterRoutedEvent(
            "RootChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DirectoryView)
        );

        /// <summary>
        /// Set by the constructor that is given IsRoot. Every child view reads RootView.Item during
        /// construction and mouse handling, so it must be assigned before any child view is built.
        /// </summary>
        public static DirectoryView RootView = null;

        /// <summary>
        /// Moves the root view up one level by rebuilding it from its current item's parent.
        /// Nothing happens at the scanned drive's root, whose Parent is null.
        /// </summary>
        public static void GoBackRootView()
        {
            if (RootView?.Item?.Parent != null)
            {
                RootView.Build(RootView?.Item?.Parent);
            }
        }

        /// <summary>
        /// Returns false without rescanning when the drive name equals the current one. Otherwise
        /// it stops any running scan and starts a new one, then returns true at once while the scan
        /// continues in the background.
        /// </summary>
        public static bool ChangeRootPartion(string name)
        {
            if (rootPartiton == name)
            {
                return false;
            }

            rootPartiton = name;

            // Setting killLoad makes the next progress callback copy it into DiskViewItem.Kill,
            // which ends the recursive scan early. Waiting keeps two scans from sharing
            // DiskViewItem's static state.
            if (loadTask != null)
            {
                killLoad = true;
                loadTask.Wait();
            }

            killLoad = false;
            loadTask = Task.Factory.StartNew(() =>
            {
                DiskViewItem item;
                double totalSize = 0;
                double analyzedSize = 0;

                // totalSize is the drive's used bytes, so the progress ratio measures scanned
                // bytes against used space. For example, with 100 GB used and 25 GB analyzed, the
                // ratio is 0.25.
                foreach (DriveInfo info in DriveInfo.GetDrives())
                {
                    if (info.Name == name)
                    {
                        totalSize = info.TotalSize - info.TotalFreeSpace;
                        break;
                    }
                }

                // Runs on the background thread: it adds up the bytes reported for each directory
                // and passes the throttled ratio to setProgress. It also forwards any cancellation
                // request to the scanner.
                item = DiskViewItem.GetItem(name, (Size, Path) =>
                {
                    analyzedSize += Size;
                    RootView.setProgress(analyzedSize / totalSize, Path);
                    DiskViewItem.Kill = killLoad;
                });

                // A cancelled scan leaves a partial tree, so only a scan that finished is handed
                // to the UI thread for Build.
                if (!killLoad)
                {
                    RootView?.Dispatcher.BeginInvoke(new Delegate_RootBuild(RootView.Dispatched_RootBuild), item);
                }
            }, TaskCreationOptions.LongRunning);

            return true;
        }

        public event RoutedEventHandler RootChanged
        {
            add { AddHandler(RootChangedEvent, value); }
            remove { RemoveHandler(RootChangedEvent, value); }
        }

        public delegate void Delegate_RootBuild(DiskViewItem item);

        /// <summary>
        /// Runs on the UI thread through Dispatcher.BeginInvoke, because Build changes WPF
        /// elements.
        /// </summary>
        private void Dispatched_RootBuild(DiskViewItem item)
        {
            RootView?.Build(item);
        }

        private LorvoTia.Core.Controls.RadialProgressBig PbProgress;

        private delegate void DelegateSetProgress(double progress, string path);

        /// <summary>
        /// The first progress update after a Build creates the progress control and replaces all
        /// grid content with it. Build sets PbProgress back to null, so the next scan creates a
        /// fresh control.
        /// </summary>
        private void Dispatched_setProgress(double Progress, string path)
        {
            if (this.PbProgress == null)
            {
                PbProgress = new LorvoTia.Core.Controls.RadialProgressBig();
                PbProgress.HideMainText = true;
                PbProgress.Margin = new Thickness(25, 25, 25, 25);
                PbProgress.Width = 220;
                PbProgress.Height = 220;
                PbProgress.ProgressBarWidth = 16;
                PbProgress.CurrentTextBrush = LorvoTia.Core.Brushs.Yellow;
                PbProgress.TextBrush = LorvoTia.Core.Brushs.Bright;
                PbProgress.VerticalAlignment = VerticalAlignment.Center;
                PbProgress.MinHeight = 220;
                PbProgress.MaxHeight = 220;
                PbProgress.MinWidth = 220;
                PbProgress.MaxWidth = 220;

                MainGrid.Children.Clear();
                MainGrid.RowDefinitions.Clear();
                MainGrid.ColumnDefinitions.Clear();

                MainGrid.Children.Add(PbProgress);
            }

            if (this.PbProgress != null)
            {
                // Long paths keep their first 3 and last 22 characters around "...". A
                // 40-character path therefore shows as 28 characters.
                if (path.Length > 30)
                {
                    path = path.Substring(0, 3) + "..." + path.Substring(path.Length - 22, 22);
                }

                PbProgress.Width = 280;
                PbProgress.Height = 280; 
                // The progress value arrives as a 0 to 1 ratio and is scaled to a percentage here.
                PbProgress.SetProgressDispatched(Progress * 100, path, false);
            }
        }

        private DateTime lastProgressTime = new DateTime(0);
        private TimeSpan ProgressDelay = new TimeSpan(0, 0, 0, 0, 100);
        /// <summary>
        /// Sends at most one UI update per 100 ms and drops the calls in between. lastProgressTime
        /// starts at DateTime(0), so the first call always passes.
        /// </summary>
        private void setProgress(double progress, string path)
        {
            if (System.DateTime.Now - ProgressDelay > lastProgressTime)
            {
                lastProgressTime = System.DateTime.Now;
                this.Dispatcher.BeginInvoke(new DelegateSetProgress(Dispatched_setProgress), progress, path);
            }
        }

        private static Task loadTask = null;
        /// <summary>
        /// Written by the UI thread and read by the scan task, hence volatile.
        /// </summary>
        private static volatile bool killLoad = false;
        private static string rootPartiton = "";

        public DiskViewItem Item { get; private set; }

        public DirectoryView() : this(null, true)
        {
        }

        /// <summary>
        /// Child views are created with IsRoot false. Only directories directly under the root item
        /// get the medium background; files and deeper levels stay transparent.
        /// </summary>
        public DirectoryView(DiskViewItem item, bool IsRoot = false)
        {
            if (IsRoot)
            {
                RootView = this;
            }

            Item = item;

            InitializeComponent();
            Loaded += DirectoryView_Loaded;

            if (item?.SubItems == null || Item?.Parent != RootView.Item)
            {
                Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            }
            else
            {
                Background = LorvoTia.Core.Brushs.BackgroundMedium;
            }

            BorderBrush = LorvoTia.Core.Brushs.Dark;
        }

        private bool AlreadyLoaded = false;
        /// <summary>
        /// Building waits for Loaded because layout needs ActualWidth and ActualHeight, which are 0
        /// before the control is measured. The flag stops later Loaded events from building again.
        /// </summary>
        private void DirectoryView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!AlreadyLoaded)
            {
                if (RootView == this)
                { 
                    this.BorderThickness = new Thickness(0, 0, 0, 0);
                }

                Build(Item);

                AlreadyLoaded = true;
            }
        }

        int elementCount = 0;
        double usedSize = 0;
        /// <summary>
        /// Clears the grid and lays out the item's children along the longer side. Each child gets
        /// a star size equal to its byte size, so space is split in proportion to size.
        /// </summary>
        private void Build(DiskViewItem item)
        {
            if (item != null)
            {
                PbProgress = null;

                Item = item;
                elementCount = 0;
                usedSize = 0;
                MainGrid.Children.Clear();
                MainGrid.RowDefinitions.Clear();
                MainGrid.ColumnDefinitions.Clear();

                // Children are laid out only when the longer side has more than 3 pixels per
                // child. A 600-pixel view with 250 children (750) stays empty.
                if (item.SubItems != null && Math.Max(ActualHeight, ActualWidth) > item.SubItems.Count * 3)
                {
                    if (ActualHeight > ActualWidth)
                    {
                        // Children come sorted largest first: directories, then files. The loop
                        // stops at the first child that is too small, so every later child is left
                        // out of the grid.
                        foreach (DiskViewItem subItem in item.SubItems)
                        {
                            if (!AddItemInRow(subItem))
                            {
                                break;
                            }
                        }

                        // Bytes not given to a child view become one empty star row, so the
                        // laid-out children keep their share of the item's total size.
                        if ((Item.Size - usedSize) > 0)
                        {
                            RowDefinition rowDef = new RowDefinition();
                            rowDef.Height = new GridLength((Item.Size - usedSize), GridUnitType.Star);
                            MainGrid.RowDefinitions.Add(rowDef);
                        }
                    }
                    else
                    {
                        foreach (DiskViewItem subItem in item.SubItems)
                        {
                            if (!AddItemInCol(subItem))
                            {
                                break;
                            }
                        }

                        if ((Item.Size - usedSize) > 0)
                        {
                            ColumnDefinition colDef = new ColumnDefinition();
                            colDef.Width = new GridLength((Item.Size - usedSize), GridUnitType.Star);
                            MainGrid.ColumnDefinitions.Add(colDef);
                        }
                    }
                }

                ToolTip = string.Format(SmartDiskView.Properties.Resources.UIToolTip, item.Path);

                // Only the root view raises RootChanged, after each rebuild, and the event bubbles
                // to containing elements.
                if (RootView == this)
                {
                    RoutedEventArgs args = new RoutedEventArgs(RootChangedEvent, this);
                    RaiseEvent(args);
                }
            }
        }

        /// <summary>
        /// Adds the item as a new row when its share of the height is over 5 pixels. For example, 2
        /// GB of a 10 GB item in a 400-pixel view gives 80 pixels. elementCount is the next row
        /// index and usedSize sums the bytes placed so far.
        /// </summary>
        private bool AddItemInRow(DiskViewItem item)
        {
            if ((((item.Size / Item.Size) * ActualHeight) > 5))
            {
                RowDefinition rowDef = new RowDefinition();
                rowDef.Height = new GridLength(item.Size, GridUnitType.Star);
                MainGrid.RowDefinitions.Add(rowDef);

                DirectoryView view = new DirectoryView(item);
                Grid.SetRow(view, elementCount);
                MainGrid.Children.Add(view);

                elementCount++;
                usedSize += item.Size;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same as AddItemInRow but across columns, measured against ActualWidth.
        /// </summary>
        private bool AddItemInCol(DiskViewItem item)
        {
            if ((((item.Size / Item.Size) * ActualWidth) > 5))
            {
                ColumnDefinition colDef = new ColumnDefinition();
                colDef.Width = new GridLength(item.Size, GridUnitType.Star);
                MainGrid.ColumnDefinitions.Add(colDef);

                DirectoryView view = new DirectoryView(item);
                Grid.SetColumn(view, elementCount);
                MainGrid.Children.Add(view);

                elementCount++;
                usedSize += item.Size;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Double-clicking a directory directly under the root makes it the new root content.
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Item?.SubItems != null && Item.Parent == RootView.Item)
            {
                RootView.Build(Item);
            }
        }

        public delegate void Delegate_HoverDir(DiskViewItem item);
        /// <summary>
        /// Static hook shared by all views: it receives the hovered root-level directory, and null
        /// when the mouse leaves.
        /// </summary>
        public static Delegate_HoverDir HoverDir;

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Item?.SubItems != null && Item.Parent == RootView.Item)
            {
                Background = LorvoTia.Core.Brushs.Foreground;
                HoverDir?.Invoke(Item);
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Item?.SubItems != null && Item.Parent == RootView.Item)
            {
                Background = LorvoTia.Core.Brushs.BackgroundMedium;
                HoverDir?.Invoke(null);
            }
        }

        /// <summary>
        /// While the protector is not unlocked, the click is marked handled and only asks for an
        /// unlock. After unlock, a file opens its containing folder and a directory opens itself.
        /// </summary>
        private void UserControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Protector.Instance.State != Protector.eProtectState.Unlocked)
            {
                e.Handled = true;
                UnlockableWindow.ClickUnlock();
                return;
            }

            if (Item != null && Item.Parent == RootView.Item)
            {
                if (Item.SubItems == null)
                {
                    LorvoTia.Core.Helpers.Globals.OpenUrl(Path.GetDirectoryName(Item.Path));
                }
                else
                {
                    LorvoTia.Core.Helpers.Globals.OpenUrl(Item.Path);
                }
            }
        }
    }
}
