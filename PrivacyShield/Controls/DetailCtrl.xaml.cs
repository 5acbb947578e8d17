/*
 * Lists the check's items and keeps a separator headline in step with scrolling, so the headline
 * reads optional or recommended depending on the item at the top of the visible list. The scroll
 * hook is attached on Loaded, once the template's visual tree exists. The list is re-enumerated
 * whenever the control becomes visible again.
 */
using PrivacyShield.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LorvoTia.Core.Helpers;

namespace PrivacyShield.Controls
{
    /// <summary>
    /// Interaction logic for DetailCtrl.xaml
    /// </summary>
    public partial class DetailCtrl : UserControl
    {
        public DetailCtrl(IEnumerable<IDetailCtrlItem> dataList)
        {
            InitializeComponent();

            // ItemsSource keeps the enumerable itself, so Items.Refresh runs it again; with
            // PrivacyShieldSetting.Settings() that yields new items that re-read their state.
            ItemList.ItemsSource = dataList;
            Loaded += DetailCtrl_Loaded;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                ItemList.Items.Refresh();
            }
        }


        ScrollViewer scrollViewer;
        int lastScrollOffset = 0;

        private void DetailCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            scrollViewer = VisualTreeHelper.GetChild(ItemList, 0) as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }
            if (lastScrollOffset >= 0 && lastScrollOffset < ItemList.Items.Count)
            {
                if((ItemList.Items[lastScrollOffset] as IDetailCtrlItem).IsOptional) SeparatorText.Text = Properties.Resources.Optional_Headline;
                else SeparatorText.Text = Properties.Resources.Recommended_Headline;
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            double curOffset = scrollViewer.VerticalOffset;
            // The integer part of the vertical offset is used as the index of the top item, so
            // offset 3.7 picks item 3; an index that is unchanged or out of range leaves the
            // headline alone.
            int curIntOffset = (int)curOffset;
            if (curIntOffset != lastScrollOffset && curIntOffset >= 0 && curIntOffset < ItemList.Items.Count)
            {
                lastScrollOffset = curIntOffset;
                if((ItemList.Items[curIntOffset] as IDetailCtrlItem).IsOptional) SeparatorText.Text = Properties.Resources.Optional_Headline;
                else SeparatorText.Text = Properties.Resources.Recommended_Headline;
            }
        }
    }
}
