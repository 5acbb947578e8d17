/*
 * Renders one row of the process list for the ProcessItem bound through the DataSource dependency
 * property. Each DataSource change moves the PropertyChanged subscription from the old item to the
 * new one. It then recomputes the background from Hover and Selected, updates the report and
 * process icons, and points a lazily created ActivityDisplay at the new item. Later CPULoad
 * changes refresh that display and Hover changes recolor the row. Mouse hover, click and
 * double-click write back to the item's Hover and Selected flags, and double-click also opens the
 * detail dialog.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;

namespace ProcessViewer.Controls
{
    /// <summary>
    /// Interaction logic for DetailListItem.xaml
    /// </summary>
    public partial class DetailListItem : UserControl
    {
        /// <summary>
        /// Registered with a null default and OnDataSourceChanged as the change callback, so
        /// assigning an item, in code or through a binding, is what wires the row to it.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(ProcessItem), typeof(DetailListItem), 
                new PropertyMetadata(null, OnDataSourceChanged));

        #region --- Static Resources ---

        /// <summary>
        /// Both report images are shared by all rows and loaded from the resources directory on
        /// first use; freezing makes each one immutable so every row can reuse the same instance.
        /// </summary>
        private static BitmapImage _stopReportImage;
        private static BitmapImage _warningReportImage;
        private static BitmapImage StopReportImage
        {
            get
            {
                if (_stopReportImage == null)
                {
                    string path = System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "stop_report.png");
                    _stopReportImage = new BitmapImage(new Uri(path));
                    _stopReportImage.Freeze();
                }

                return _stopReportImage;
            }
        }
        private static BitmapImage WarningReportImage
        {
            get
            {
                if (_warningReportImage == null)
                {
                    string path = System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "warning_report.png");
                    _warningReportImage = new BitmapImage(new Uri(path));
                    _warningReportImage.Freeze();
                }

                return _warningReportImage;
            }
        }

        #endregion

        #region --- Members ---

        private ActivityDisplay _activityDisplay;

        #endregion

        #region --- Interface duties ---

        public DetailListItem()
        {
            InitializeComponent();
        }

        public ProcessItem DataSource
        {
            get => (ProcessItem)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DetailListItem)d).OnDataSourceUpdated((ProcessItem)e.OldValue, (ProcessItem)e.NewValue);
        }

        private void OnDataSourceUpdated(ProcessItem oldItem, ProcessItem newItem)
        {
            // unbind old item
            if (oldItem != null)
            {
                // Detach from the previous item first; otherwise its property changes would keep
                // recoloring this row after it shows another item.
                oldItem.PropertyChanged -= DataSource_PropertyChanged;
            }

            // return if new item is null
            if (newItem == null)
            {
                // With no item, the activity display is cleared but the row keeps its last
                // background, icons and visibility.
                _activityDisplay?.SetProcessItem(null);
                return;
            }

            // bind new item
            newItem.PropertyChanged += DataSource_PropertyChanged;

            // Hover wins over Selected, so a selected row under the mouse shows the hover color.
            if (newItem.Hover)
            {
                Background = Brushs.YellowHover;
            }
            else if (newItem.Selected)
            {
                Background = Brushs.Yellow;
            }
            else
            {
                Background = null;
            }

            // Rows for the one process name matched here are collapsed rather than removed, so
            // they stay in the list but take no space.
            if (newItem.Name == "TuneItUp")
            {
                Visibility = Visibility.Collapsed;
            }
            else
            {
                Visibility = Visibility.Visible;
            }

            UpdateReportIcon();
            ImgProcessIcon.Source = newItem.Icon;

            // update activity display
            if (_activityDisplay == null)
            {
                // The display is created only once per row, on the first non-null item;
                // InitActivityDisplay reads DataSource, which already returns newItem while this
                // callback runs.
                InitActivityDisplay();
            }
            else
            {
                _activityDisplay.SetProcessItem(newItem);
            }

            return;
        }

        #endregion

        #region --- Private Methods ---

        private void DataSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared as literal strings, so renaming the property on
            // ProcessItem would silently stop these updates.
            if (e.PropertyName == "CPULoad")
            {
                _activityDisplay?.Refresh();
            }
            else if (e.PropertyName == "Hover")
            {
                if (DataSource.Hover)
                {
                    Background = Brushs.YellowHover;
                }
                else if (DataSource.Selected)
                {
                    Background = Brushs.Yellow;
                }
                else
                {
                    Background = Brushs.BackgroundBright;
                }
            }
        }

        /// <summary>
        /// Places the display in column 7 of MainGrid with a 2-unit margin on every side, bound to
        /// whatever DataSource holds at that moment.
        /// </summary>
        private void InitActivityDisplay()
        {
            _activityDisplay = new ActivityDisplay();
            _activityDisplay.Margin = new Thickness(2, 2, 2, 2);
            _activityDisplay.SetProcessItem(DataSource);

            Grid.SetColumn(_activityDisplay, 7);
            MainGrid.Children.Add(_activityDisplay);
        }

        private void UpdateReportIcon()
        {
            try
            {
                var count = DataSource.CommunityReportCount;

                // Only counts above 100 show the stop icon, so 101 shows it and 100 hides it;
                // Hidden rather than Collapsed keeps the icon's space so rows stay aligned.
                if (count > 100)
                {
                    ImgReport.Source = StopReportImage;
                    ImgReport.ToolTip = ProcessViewer.Properties.Resources.TooltipReportMany;
                    ImgReport.Visibility = Visibility.Visible;
                }
                else
                {
                    ImgReport.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                // Any failure reading the count or loading the image just hides the icon instead
                // of breaking the row.
                ImgReport.Visibility = Visibility.Hidden;
            }
        }

        private void EasyColorBtn_HoverChange(object sender, RoutedEventArgs e)
        {
            // The color is set directly as well as stored on the item; moving off the row falls
            // back to the selection color if the item is selected, otherwise to the bright
            // background.
            if (Btn.IsHover)
            {
                DataSource.Hover = true;
                Background = Brushs.YellowHover;
            }
            else
            {
                DataSource.Hover = false;
                if (!DataSource.Selected)
                {
                    Background = Brushs.BackgroundBright;
                }
                else
                {
                    Background = Brushs.Yellow;
                }
            }
        }

        private void EasyColorBtn_Click(object sender, RoutedEventArgs e)
        {
            // A single click only sets Selected to true and never clears it; the background is not
            // changed here.
            DataSource.Selected = true;
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Selects the item first, then opens the same modal detail dialog as the identify
            // button, titled with DisplayName instead of Name.
            if (DataSource != null)
            {
                DataSource.Selected = true;

                var processItemCtrl = new ProcessItemCtrl(DataSource);
                Dialogs.ShowModal(processItemCtrl, DataSource.DisplayName, 0.8, 0.5, true);
            }
        }

        #endregion
    }
}
