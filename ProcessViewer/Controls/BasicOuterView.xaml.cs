/*
 * Wraps a BasicInnerView and hands it the process collection before the hosted control, so the
 * button state computed inside AddControl already sees the collection. On load it shifts the whole
 * view 10 units down when Protector.Instance.IsOnSale is true.
 */
using System.Windows;
using System.Windows.Controls;
using SmartProtect;

namespace ProcessViewer.Controls
{
    /// <summary>
    /// Interaction logic for BasicOuterView.xaml
    /// </summary>
    public partial class BasicOuterView : UserControl
    {
        /// <summary>
        /// WPF can raise Loaded more than once, each time the control re-enters the visual tree;
        /// this flag makes the 10-unit shift happen only once.
        /// </summary>
        bool marginChanged = false;

        public BasicOuterView(Control control, ProcessItems processes)
        {
            this.InitializeComponent();

            InnerView.SetProcesses(processes);
            InnerView.AddControl(control);

            Loaded += BasicOuterView_Loaded;
        }

        private void BasicOuterView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!marginChanged && Protector.Instance.IsOnSale)
            {
                // Thickness is a value type, so the margin is copied, changed and assigned back;
                // assigning to Margin.Top directly would not compile.
                Thickness margin = Margin;
                margin.Top += 10;
                Margin = margin;

                marginChanged = true;
            }
        }
    }
}
