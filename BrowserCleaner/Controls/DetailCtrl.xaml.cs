/*
 * Shows the installed browsers as a list and writes each toggled switch back to the item it is
 * bound to, so toggles persist as settings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BrowserCleaner.Interfaces;
using LorvoTia.Core.Controls;

namespace BrowserCleaner.Controls
{
    /// <summary>
    /// one row per browser (its DetailListItem), each with a switch per category
    /// </summary>
    public partial class DetailCtrl : UserControl
    {
        public DetailCtrl(IEnumerable<IDetailCtrlItem> Items)
        {
            InitializeComponent();
            // Each item becomes one DetailListItem row; its categories are exposed through
            // SubItems.
            ItemList.ItemsSource = Items;
        }
    }

    public partial class DetailListItem : UserControl
    {
        public DetailListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The switch's DataContext is the bound browser or category, whose IsActive setter stores
        /// the new value in AppSettings.
        /// </summary>
        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            ((IDetailCtrlItem)((SwitchButton)sender).DataContext).IsActive = ((SwitchButton)sender).IsChecked;
        }
    }
}
