/*
 * Shows one WindowsService row through the DataSource dependency property, with a start-mode combo
 * box. On the first load it binds the service as DataContext; for the first service of a group it
 * doubles the row height and shows a headline. The combo is set up once from the current and
 * recommended modes. Each item's Selected handler applies that mode to the service and recolors
 * the row: tinted while IsOptimizable is true, otherwise restored to the background saved on first
 * load. Flags keep the setup from repeating when Loaded fires again.
 */
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WindowsServicesOptimizer.Controls
{
    /// <summary>
    /// Interaction logic for DetailListItem.xaml
    /// </summary>
    public partial class DetailListItem : UserControl
    {
        /// <summary>
        /// A dependency property, so the row's service can be set by binding in XAML.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(WindowsService), typeof(DetailListItem));

        /// <summary>
        /// Guards one-time setup. Without it, a repeated Loaded event would double the Height
        /// again.
        /// </summary>
        private bool AlreadyLoaded;
        /// <summary>
        /// The untinted background, restored whenever the service is not optimizable.
        /// </summary>
        private Brush defBackground;

        public DetailListItem()
        {
            InitializeComponent();
        }

        public WindowsService DataSource
        {
            set
            {
                SetValue(DataSourceProperty, value);
            }
            get
            {
                return (WindowsService)GetValue(DataSourceProperty);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!AlreadyLoaded)
            {
                // Saved before any tint is applied, because the combo and selection handlers fall
                // back to this value.
                defBackground = Background;
                AlreadyLoaded = true;
                DataContext = DataSource;

                if (DataSource.DisplaySeparator)
                {
                    // Makes room for the separator band above the row's normal content.
                    Height *= 2;
                    SeparatorBack.Visibility = Visibility.Visible;
                    SeparatorText.Visibility = Visibility.Visible;

                    if (DataSource.OptStartMode.HasValue)
                    {
                        SeparatorText.Text = WindowsServicesOptimizer.Properties.Resources.ResourceManager.GetString(DataSource.OptStartMode.ToString() + ".Headline");
                    }
                    else
                    {
                        SeparatorText.Text = WindowsServicesOptimizer.Properties.Resources.ResourceManager.GetString("Optional.Headline");
                    }
                }
            }
        }

        private bool ComboStartModeAlreadyLoaded;
        private void ComboStartMode_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ComboStartModeAlreadyLoaded)
            {
                ComboStartModeAlreadyLoaded = true;

                // Maps the start mode to a combo index relative to Automatic (value 2), so
                // Automatic is 0, Manual 1 and Disabled 2. The combo items must stay in that
                // order.
                ComboStartMode.SelectedIndex = (int)DataSource.StartMode - (int)ServiceStartMode.Automatic;

                if (DataSource.OptStartMode.HasValue)
                {
                    // Uses the same mapping to find the recommended entry; a recommended Manual
                    // mode picks item 1.
                    ComboBoxItem cBI = (ComboBoxItem)ComboStartMode.Items[(int)DataSource.OptStartMode.Value - (int)ServiceStartMode.Automatic];
                    // This append would repeat on every load, which the flag above prevents.
                    cBI.Content = cBI.Content?.ToString() + " " + WindowsServicesOptimizer.Properties.Resources.Recommended;
                }

                if (DataSource.IsOptimizable)
                {
                    Background = LorvoTia.Core.Brushs.RedAlpha05;
                }
                else
                {
                    Background = defBackground;
                }
            }
        }

        private void ComboBoxItem_Selected_Automatic(object sender, RoutedEventArgs e)
        {
            // Changing the mode can change IsOptimizable, so the background is re-evaluated right
            // after.
            DataSource.ChangeStartMode(ServiceStartMode.Automatic);
            if (DataSource.IsOptimizable)
            {
                Background = LorvoTia.Core.Brushs.RedAlpha05;
            }
            else
            {
                Background = defBackground;
            }
        }

        private void ComboBoxItem_Selected_Manual(object sender, RoutedEventArgs e)
        {
            // Same pattern as the Automatic handler, for Manual.
            DataSource.ChangeStartMode(ServiceStartMode.Manual);

            if (DataSource.IsOptimizable)
            {
                Background = LorvoTia.Core.Brushs.RedAlpha05;
            }
            else
            {
                Background = defBackground;
            }
        }

        private void ComboBoxItem_Selected_Disabled(object sender, RoutedEventArgs e)
        {
            // Same pattern as the Automatic handler, for Disabled.
            DataSource.ChangeStartMode(ServiceStartMode.Disabled);

            if (DataSource.IsOptimizable)
            {
                Background = LorvoTia.Core.Brushs.RedAlpha05;
            }
            else
            {
                Background = defBackground;
            }
        }
    }
}
