/*
 * Lists services grouped by recommended start mode, flags the first entry of each group so it
 * draws a separator, and keeps a headline above the list that names the group of the topmost
 * visible entry. The constructor marks group boundaries and binds the list. The Loaded handler
 * refreshes the items, hooks the list's inner ScrollViewer and sets the headline from the stored
 * offset. Scroll events then update the headline, and lastScrollOffset is shared between the two
 * handlers.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WindowsServicesOptimizer.Controls
{
    /// <summary>
    /// Interaction logic for DetailCtrl.xaml
    /// </summary>
    public partial class DetailCtrl : UserControl
    {
        private ScrollViewer scrollViewer;
        /// <summary>
        /// The index of the topmost visible item, taken from the vertical scroll offset.
        /// </summary>
        private int lastScrollOffset = 0;

        public DetailCtrl(List<WindowsService> baseSource)
        {
            InitializeComponent();

            // Starts at 1 because each item is compared with the one before it. For modes
            // Automatic, Automatic, Manual and then no value, items 2 and 3 get a separator.
            for (int i = 1; i < baseSource.Count; i++)
            {
                //Indicates a separation between two groups of recommended start modes
                if (baseSource[i].OptStartMode != baseSource[i - 1].OptStartMode)
                {
                    baseSource[i].DisplaySeparator = true;
                }
            }

            ItemList.ItemsSource = baseSource;
            this.Loaded += DetailCtrl_Loaded;
        }

        private void DetailCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // the list is filled again by every check
            ItemList.Items.Refresh();

            // Scroll tracking only happens when the list's first visual child is a ScrollViewer.
            if (VisualTreeHelper.GetChild(ItemList, 0) is ScrollViewer)
            {
                scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(ItemList, 0);
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }

            // An empty list fails this check, so the headline stays unset.
            if (lastScrollOffset >= 0 && lastScrollOffset < ItemList.Items.Count)
            {
                if ((ItemList.Items[lastScrollOffset] as WindowsService).OptStartMode.HasValue)
                {
                    // The resource key is the enum name plus ".Headline", so Manual looks up
                    // "Manual.Headline".
                    SeparatorText.Text = WindowsServicesOptimizer.Properties.Resources.ResourceManager.GetString((ItemList.Items[lastScrollOffset] as WindowsService).OptStartMode.ToString() + ".Headline");
                }
                else
                {
                    SeparatorText.Text = WindowsServicesOptimizer.Properties.Resources.ResourceManager.GetString("Optional.Headline");
                }
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The cast truncates, so an offset of 3.7 selects item 3, and that offset is used
            // directly as an item index.
            int scrollOffset = (int)this.scrollViewer.VerticalOffset;

            // Only a changed, in-range index updates the headline, which avoids a lookup for every
            // small scroll step.
            if (scrollOffset != this.lastScrollOffset && scrollOffset >= 0 && scrollOffset < ItemList.Items.Count)
            {
                this.lastScrollOffset = scrollOffset;

                if ((ItemList.Items[scrollOffset] as WindowsService).OptStartMode.HasValue)
                {
                    SeparatorText.Text = WindowsServicesOptimizer.Properties.Resources.ResourceManager.GetString((ItemList.Items[scrollOffset] as WindowsService).OptStartMode.ToString() + ".Headline");
                }
                else
                {
                    SeparatorText.Text = WindowsServicesOptimizer.Properties.Resources.ResourceManager.GetString("Optional.Headline");
                }
            }
        }
    }
}
