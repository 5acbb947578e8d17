/*
 * Shows one detail item, which arrives through the DataSource dependency property and becomes the
 * control's DataContext on first load. Its switch button writes its checked state back to the
 * item's IsActive.
 */
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Controls;

namespace GameBoost.Controls
{
    /// <summary>
    /// Interaktionslogik für DetailListItem.xaml
    /// </summary>
    public partial class DetailListItem : UserControl
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(Interfaces.IDetailCtrlItem), typeof(DetailListItem));

        private bool AlreadyLoaded = false;

        public DetailListItem()
        {
            InitializeComponent();
        }

        public Interfaces.IDetailCtrlItem DataSource
        {
            get => (Interfaces.IDetailCtrlItem)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, and the flag keeps
            // DataContext from being reassigned after the first load.
            if (!AlreadyLoaded)
            {
                AlreadyLoaded = true;
                DataContext = DataSource;
            }
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            // The sender is taken to be the switch button; a GameBoostCategory stores this value
            // in app settings.
            this.DataSource.IsActive = (sender as SwitchButton).IsChecked;
        }
    }
}
