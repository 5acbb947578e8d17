/*
 * WPF user control that displays one IDetailCtrlItem. The item arrives through the DataSource
 * dependency property and becomes the DataContext on the first Loaded event, which may also reveal
 * a separator headline. The switch button writes its checked state into the item's IsGood.
 */
namespace PrivacyShield.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Interfaces;

    /// <summary>
    /// Interaction logic for DetailListItem.xaml
    /// </summary>
    public partial class DetailListItem : UserControl
    {
        #region Dependency properties

        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(IDetailCtrlItem), typeof(DetailListItem));

        #endregion

        #region Constructor

        public DetailListItem()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        public IDetailCtrlItem DataSource
        {
            get { return (IDetailCtrlItem)this.GetValue(DataSourceProperty); }
            set { this.SetValue(DataSourceProperty, value); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Already loaded
        /// </summary>
        private bool AlreadyLoaded = false;

        /// <summary>
        /// Loaded can fire again after the control is re-added to the visual tree. The
        /// AlreadyLoaded flag keeps the setup to one run. DataSource must be set before this runs,
        /// because it is dereferenced without a check.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.AlreadyLoaded)
            {
                this.AlreadyLoaded = true;
                this.DataContext = this.DataSource;

                if (this.DataSource.ShowSeparator)
                {
                    // Without the flag, each reload would double the height again: 40 becomes 80,
                    // then 160.
                    this.Height = this.Height * 2;
                    
                    this.SeparatorBack.Visibility = Visibility.Visible;

                    this.SeparatorText.Visibility = Visibility.Visible;
                    this.SeparatorText.Text = Properties.Resources.Optional_Headline;
                }
            }
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            // After storing the switch state, the value is read back from the item. The switch
            // then shows whatever IsGood actually kept, even if the setter altered or refused the
            // value.
            this.DataSource.IsGood = (sender as LorvoTia.Core.Controls.SwitchButton).IsChecked;
            (sender as LorvoTia.Core.Controls.SwitchButton).IsChecked = this.DataSource.IsGood;
        }
        #endregion
    }
}
