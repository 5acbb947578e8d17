/*
 * Shows one detail item. A dependency property carries the item, which becomes the data context on
 * load, and toggling the switch writes its checked state to the item's IsActive.
 */
using RegistryCleaner.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace RegistryCleaner.Controls
{
    /// <summary>
    /// Interaction logic for DetailListItem.xaml
    /// </summary>
    public partial class DetailListItem : UserControl
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(nameof(DataSource),typeof(IDetailCtrlItem), typeof(DetailListItem));
        public DetailListItem()
        {
            InitializeComponent();

        }

        public IDetailCtrlItem DataSource
        {
            get => (IDetailCtrlItem)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext is copied once here, so a later change to DataSource does not reach
            // DataContext.
            DataContext = DataSource;
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            DataSource.IsActive = (sender as LorvoTia.Core.Controls.SwitchButton).IsChecked;
        }
    }
}
