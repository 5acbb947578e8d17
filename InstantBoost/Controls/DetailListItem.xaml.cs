/*
 * Shows one detail item with an on/off switch. The item arrives through the DataSource dependency
 * property and becomes the data context on first load. Clicking the switch writes its checked
 * state back to the item's IsActive.
 */
using System.Windows;
using System.Windows.Controls;

using InstantBoost.Interfaces;

using LorvoTia.Core.Controls;

namespace InstantBoost.Controls
{
    public partial class DetailListItem : UserControl
    {
        private bool AlreadyLoaded = false;
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(IDetailCtrlItem), typeof(DetailListItem));
        public DetailListItem()
        {
            InitializeComponent();
        }
        public IDetailCtrlItem DataSource
        {
            get { return (IDetailCtrlItem)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, so the flag
            // ensures the data context is set only the first time.
            if (!AlreadyLoaded)
            {
                AlreadyLoaded = true;
                this.DataContext = DataSource;
            }
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            DataSource.IsActive = (sender as SwitchButton).IsChecked;
        }
    }
}
