/*
 * Lists detail items by binding the caller's sequence straight to ItemList.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace GameBoost.Controls
{
    /// <summary>
    /// Interaction logic for DetailCtrl.xaml
    /// </summary>
    public partial class DetailCtrl : UserControl
    {
        private ScrollViewer scrollViewer;

        public DetailCtrl(IEnumerable<Interfaces.IDetailCtrlItem> Items)
        {
            InitializeComponent();
            // The sequence is bound by reference, so the list reflects the caller's collection
            // rather than a snapshot.
            ItemList.ItemsSource = Items;
        }
    }
}
