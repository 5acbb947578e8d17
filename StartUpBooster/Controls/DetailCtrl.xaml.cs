/*
 * Shows a list of start-up entries with a headline above it naming the category of the entry at
 * the top, updated on load and on every scroll.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StartUpBooster.Interfaces;

namespace StartUpBooster.Controls
{
    /// <summary>
    /// Interaction logic for DetailCtrl.xaml
    /// </summary>
    public partial class DetailCtrl : UserControl
    {
        private ScrollViewer scrollViewer;

        public DetailCtrl(List<StartUpEntry> baseSource)
        {
            InitializeComponent();
            ItemList.ItemsSource = baseSource;
            this.Loaded += DetailCtrl_Loaded;
        }

        private void DetailCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // the list is filled again by every check
            ItemList.Items.Refresh();

            // Attaches only when the list's first visual child is a ScrollViewer, and only once,
            // since Loaded can fire each time the control is shown again; without it the headline
            // is set for the first entry on each load.
            if (scrollViewer == null && VisualTreeHelper.GetChild(ItemList, 0) is ScrollViewer)
            {
                scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(ItemList, 0);
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }

            ShowHeadline(scrollViewer == null ? 0 : (int)scrollViewer.VerticalOffset);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ShowHeadline((int)scrollViewer.VerticalOffset);
        }

        private void ShowHeadline(int index)
        {
            // The offset truncated to an integer serves as the index of the top entry, e.g. 3.7
            // picks entry 3; an index outside the list leaves the headline unchanged.
            if (index >= 0 && index < ItemList.Items.Count)
            {
                SeparatorText.Text = Properties.Resources.ResourceManager.GetString((ItemList.Items[index] as IDetailCtrlItem).Category + ".Headline");
            }
        }
    }
}
