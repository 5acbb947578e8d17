/*
 * Displays one row of the detail list. Its DataSource can be set from XAML through a dependency
 * property and becomes the DataContext on first load. The switch writes straight through to the
 * item's IsActive.
 */
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Controls;
using StartUpBooster.Interfaces;

namespace StartUpBooster.Controls
{
    /// <summary>
    /// Interaction logic for DetailListItem.xaml
    /// </summary>
    public partial class DetailListItem : UserControl
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(IDetailCtrlItem), typeof(DetailListItem));

        private bool AlreadyLoaded;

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
            // Loaded fires again whenever the row re-enters the visual tree, so the guard makes
            // this setup, separator included, happen once.
            if (!AlreadyLoaded)
            {
                AlreadyLoaded = true;
                DataContext = DataSource;

                if (DataSource.DisplaySeparator)
                {
                    SeparatorBack.Visibility = Visibility.Visible;
                    SeparatorText.Visibility = Visibility.Visible;
                    SeparatorText.Text = Properties.Resources.ResourceManager.GetString(DataSource.Category + ".Headline");
                }
            }
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            // Reading IsActive back lets the switch show the state the item actually holds, even
            // if its setter does not take the new value.
            DataSource.IsActive = (sender as SwitchButton).IsChecked;
            (sender as SwitchButton).IsChecked = DataSource.IsActive;
        }
    }
}
