/*
 * Shows detail items by binding the given sequence directly as the item list's source.
 */
using System.Collections.Generic;
using System.Windows.Controls;

using InstantBoost.Interfaces;

namespace InstantBoost.Controls
{
    public partial class DetailCtrl : UserControl
    {
        public DetailCtrl(IEnumerable<IDetailCtrlItem> Items)
        {
            InitializeComponent();
            ItemList.ItemsSource = Items;
        }
    }
}
