/*
 * Builds a drive picker and status bar around a DirectoryView. The constructor adds one button and
 * label per valid drive to MenuBtnGrid and opens the drive that holds the Windows folder. A drive
 * click asks DirectoryView to load that drive, shows a loading headline and records currentDrive.
 * When the view reports a new root, DirectoryView_RootChanged fills in the headline, the size text
 * and the back-button subline. Hover notifications show the hovered item's path and its share of
 * the drive, and RefreshPartitionsButtons recolors every button from currentDrive after each
 * selection or hover change.
 */
using SmartDiskView.FileSystem;
using LorvoTia.Core;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SmartDiskView.Controls
  {
    public partial class SmartToolBasicInnerView : UserControl
      {
        public SmartToolBasicInnerView()
          {
            this.InitializeComponent();

            // i counts every drive returned, valid or not, so the green default goes to the first
            // listed drive only if that drive is valid; RefreshPartitionsButtons at the end of the
            // constructor resets all button colors from currentDrive.
            int i = 0;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
              {
                if (Globals.IsDriveInfoValid(drive))
                  {
                    // Each valid drive gets its own 50-unit column, and the button and its label
                    // both go into the newly added column, found as Count - 1.
                    ColumnDefinition columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = new GridLength(50);
                    this.MenuBtnGrid.ColumnDefinitions.Add(columnDefinition);
                    EasyColorBtn partitionBtn = new EasyColorBtn();
                    partitionBtn.Tag = drive.Name;
                    partitionBtn.Click += this.PartitionBtn_Click;
                    partitionBtn.HoverChange += this.PartitionBtn_HoverChange;
                    partitionBtn.ToolTip = Globals.SizeInBytesToString((ulong)drive.TotalSize, true);
                    if (i == 0)
                        partitionBtn.ColorDefault = Colors.Green;
                    else
                        partitionBtn.ColorDefault = Colors.GreyLight;
                    partitionBtn.ColorHover = Colors.Green;
                    partitionBtn.Margin = new Thickness(5, 0, 5, 0);
                    partitionBtn.MarginHover = partitionBtn.Margin;
                    Label partitionLabel = new Label();
                    partitionLabel.Foreground = Brushs.GreyDark;
                    partitionLabel.Content = drive.Name;
                    partitionLabel.FontFamily = Fonts.Bold;
                    // The label is not hit-testable, so clicks and hover over it reach the button
                    // underneath.
                    partitionLabel.IsHitTestVisible = false;
                    partitionLabel.VerticalAlignment = VerticalAlignment.Center;
                    partitionLabel.HorizontalAlignment = HorizontalAlignment.Center;
                    this.MenuBtnGrid.Children.Add(partitionBtn);
                    this.MenuBtnGrid.Children.Add(partitionLabel);
                    Grid.SetColumn(partitionBtn, this.MenuBtnGrid.ColumnDefinitions.Count - 1);
                    Grid.SetColumn(partitionLabel, this.MenuBtnGrid.ColumnDefinitions.Count - 1);
                    // The map lets RefreshPartitionsButtons recolor each button's label along with
                    // the button.
                    this._partitionButtons.Add(partitionBtn, partitionLabel);
                    // The comparison ignores case and selects the drive whose root, e.g. C:\,
                    // appears in the Windows folder path, by simulating a click with null event
                    // args.
                    if (System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows).ToLower().Contains(drive.RootDirectory.FullName.ToLower()))
                      {
                        PartitionBtn_Click(partitionBtn, null);
                      }
                  }
                i++;
              }
            this.RefreshPartitionsButtons();

            this.Loaded += SmartToolBasicInnerView_Loaded;

          }

        void SmartToolBasicInnerView_Loaded(object sender, RoutedEventArgs e)
          {
            // From here on HoverDir receives DirectoryView's hover notifications.
            DirectoryView.HoverDir += this.HoverDir;
          }

        /// <summary>
        /// Receives the hovered item, or null when hover ends. The percentage divides item.Size by
        /// driveSize as doubles and rounds to one decimal, so a 5 GB item on a 20 GB drive gives
        /// 25.0.
        /// </summary>
        public void HoverDir(DiskViewItem item)
          {
            if (item != null)
              {
                Current.Text = item.OwnPath;
                Size.Foreground = Brushs.Foreground;
                Size.Text = String.Format(Properties.Resources.UISize, Globals.SizeInBytesToString((ulong)item.Size, true), Math.Round(((item.Size / driveSize) * 100), 1), currentDrive);
              }
            else
              {
                Current.Text = "";
                Size.Foreground = Brushs.Dark;
                // Restores the text cached by the last root change.
                Size.Text = currentSize;
              }
          }

        Dictionary<EasyColorBtn, Label> _partitionButtons = new Dictionary<EasyColorBtn, Label>();
        /// <summary>
        /// The current drive's button turns green and disabled with a light label. Other buttons
        /// are enabled and grey with a dark label, except a hovered one, whose label turns light so
        /// it stays readable on the green hover color.
        /// </summary>
        void RefreshPartitionsButtons()
          {
            foreach (EasyColorBtn partitionBtn in _partitionButtons.Keys)
              {
                String drive = (String)partitionBtn.Tag;
                if (currentDrive == drive)
                  {
                    partitionBtn.ColorHover = Colors.Green;
                    partitionBtn.ColorDefault = Colors.Green;
                    _partitionButtons[partitionBtn].Foreground = Brushs.GreyLight;
                    partitionBtn.IsEnabled = false;
                  }
                else
                  {
                    partitionBtn.IsEnabled = true;
                    partitionBtn.ColorHover = Colors.Green;
                    partitionBtn.ColorDefault = Colors.GreyLight;
                    _partitionButtons[partitionBtn].Foreground = Brushs.GreyDark;

                    if (partitionBtn.IsHover)
                      _partitionButtons[partitionBtn].Foreground = Brushs.GreyLight;
                  }
              }
          }
        /// <summary>
        /// This reruns on every hover change so the hovered button's label color follows it.
        /// </summary>
        private void PartitionBtn_HoverChange(object sender, RoutedEventArgs e)
          {
            EasyColorBtn partitionBtn = (EasyColorBtn)sender;
            if (partitionBtn != null)
              {
                RefreshPartitionsButtons();
              }
          }

        /// <summary>
        /// Nothing changes unless DirectoryView accepts the new root. The navigation grid then
        /// stays hidden and Back stays disabled until DirectoryView_RootChanged reports the loaded
        /// root.
        /// </summary>
        void PartitionBtn_Click(object sender, RoutedEventArgs e)
          {
            EasyColorBtn partitionBtn = (EasyColorBtn)sender;
            if (partitionBtn != null && DirectoryView.ChangeRootPartion((String)partitionBtn.Tag))
              {
                GridBtn.Visibility = Visibility.Hidden;
                GridBtn.Opacity = 0.5;
                BtnBack.IsEnabled = false;
                Headline.Text = String.Format(Properties.Resources.Loading, (String)partitionBtn.Tag);
                currentDrive = (String)partitionBtn.Tag;
                RefreshPartitionsButtons();
              }
          }


        private void DirectoryView_RootChanged(object sender, RoutedEventArgs e)
          {
            DiskViewItem item = ((DirectoryView)e.OriginalSource).Item;
            // Appending a separator and collapsing doubled ones makes both C: and C:\ end in
            // exactly one separator.
            this.Headline.Text = (item.Path + "\\").Replace("\\\\","\\");
            this.Current.Text = "";
            // A root item with no parent is the drive itself. Its size becomes driveSize before
            // the text below is built, so the drive shows 100 percent.
            if (item.Parent == null)
                driveSize = item.Size;
            currentSize = String.Format(Properties.Resources.UISize, Globals.SizeInBytesToString((ulong)item.Size, true), Math.Round(((item.Size / driveSize) * 100), 1), currentDrive);
            this.Size.Text = currentSize;
            GridBtn.Visibility = Visibility.Visible;
            if (item.Parent == null)
            {
                GridBtn.Opacity = 0.5;
                BtnBack.IsEnabled = false;
                BtnSubline.Visibility = Visibility.Hidden;
            }
            else
            {
                GridBtn.Opacity = 1;
                BtnBack.IsEnabled = true;

                BtnSubline.Text = item.Parent.Path;
                if (BtnSubline.Text.Length > 40)
                  { // Path shortening

                    String drivePath;
                    String filename = Path.GetFileName(BtnSubline.Text);
                    String directoryPath;
                    String resultPath = "";
                    String fittingPath = "";
                    String directoryName;

                    drivePath = Path.GetPathRoot(BtnSubline.Text);
                    directoryPath = Path.GetDirectoryName(BtnSubline.Text).TrimEnd(Path.DirectorySeparatorChar);

                    // First add the disk with shortening characters
                    BtnSubline.Text = Path.Combine(drivePath, "...");

                    // For example, the parent path C:\Data\Archive\Projects\ClientFolder\Reports
                    // has 45 characters. The filename is Reports and the text starts as C:\... (6
                    // characters). ClientFolder and then Projects fit (6+7+21=34), but Archive
                    // would bring the total to 42, so the result is
                    // C:\...\Projects\ClientFolder\Reports.
                    while (BtnSubline.Text.Length + filename.Length + resultPath.Length < 40)
                      { // Add level by level until it start to be too long

                        // fittingPath keeps the last resultPath that passed the check, which drops
                        // the directory that pushes the length to 40 or more. Separators are not
                        // counted.
                        fittingPath = resultPath;
                        directoryName = Path.GetFileName(directoryPath);

                        resultPath = Path.Combine(directoryName, resultPath);
                        directoryPath = Path.GetDirectoryName(directoryPath).TrimEnd(Path.DirectorySeparatorChar);
                      }
                    BtnSubline.Text = Path.Combine(BtnSubline.Text, fittingPath, filename);
                  }

                // The parent is the drive root, so a separator is appended to its path.
                if (item.Parent.Parent == null)
                    BtnSubline.Text += Path.DirectorySeparatorChar;

                BtnSubline.Visibility = Visibility.Visible;
            }
          }

        /// <summary>
        /// This only asks DirectoryView to go up a level; the UI updates when the view reports the
        /// new root.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
          {
            DirectoryView.GoBackRootView();
          }

        /// <summary>
        /// Holds the size of the current drive's root item, which is the denominator of every
        /// percentage. It is 0 until a root has loaded.
        /// </summary>
        double driveSize = 0;

        /// <summary>
        /// Holds the Tag of the selected drive button, which RefreshPartitionsButtons compares
        /// against.
        /// </summary>
        String currentDrive = "";
        /// <summary>
        /// Holds the size text of the current root, shown again when hover ends.
        /// </summary>
        String currentSize = "";
    }
}
