/*
 * Renders one UninstallProduct supplied through the DataSource dependency property. On first load
 * it hooks SizeCheckDone, binds DataContext, and shows a progress indicator instead of the size
 * text while the size is being calculated. When the size check finishes, the update is queued onto
 * the UI thread and the bindings are re-read. A double-click climbs the visual tree to the nearest
 * UninstallView and hands it the product.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UninstallWizard.Controls
{
    public partial class DetailListItem : UserControl
    {
        #region Attributes

        /// <summary>
        /// Loaded can fire more than once, so this keeps the handler from subscribing to
        /// SizeCheckDone repeatedly.
        /// </summary>
        private bool AlreadyLoaded = false;

        #endregion

        #region Properties

        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(UninstallProduct), typeof(DetailListItem));
        
        public UninstallProduct DataSource
        {
            get { return (UninstallProduct)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        #endregion

        #region Lifecycle

        public DetailListItem()
        {
            InitializeComponent();
            this.MouseDoubleClick += DetailListItem_MouseDoubleClick;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!AlreadyLoaded)
            {
                if(DataSource != null)
                {
                    DataSource.SizeCheckDone += this.DataSource_SizeCheckDone;
                    this.UpdateSizeIndicator();
                }

                AlreadyLoaded = true;
                // DataContext takes the DataSource present at first load; a later change to
                // DataSource does not rebind it.
                this.DataContext = this.DataSource;
            }
        }

        private void UpdateSize()
        {
            var current = this.DataContext;
            // Clearing and restoring the same object forces the bindings to read the product's
            // updated values.
            this.DataContext = null;
            this.DataContext = current;
            this.UpdateSizeIndicator();
        }

        private void UpdateSizeIndicator()
        {
            if(DataSource != null && DataSource.IsSizeCalculating)
            {
                this.SizeText.Visibility = Visibility.Hidden;
                this.SizeProgress.Visibility = Visibility.Visible;
            }
            else
            {
                this.SizeText.Visibility = Visibility.Visible;
                this.SizeProgress.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region Events

        private void DataSource_SizeCheckDone()
        {
            // BeginInvoke queues UpdateSize on the UI thread without waiting, so the event can be
            // raised from any thread.
            this.Dispatcher.BeginInvoke(new UninstallProduct.SizeCheckDoneHandler(this.UpdateSize));
        }

        private void DetailListItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(DataSource == null)
            {
                return;
            }

            DependencyObject parentObject = this;

            while(parentObject != null)
            {
                // GetParent returns null at the root, which ends the loop; the nearest
                // UninstallView ancestor wins.
                parentObject = VisualTreeHelper.GetParent(parentObject);

                var uninstallView = parentObject as UninstallView;

                if(uninstallView != null)
                {
                    uninstallView.OnProductDoubleClick(DataSource);
                    // Marks the double-click as handled so it goes no further.
                    e.Handled = true;
                    return;
                }
            }
        }

        #endregion
    }
}
