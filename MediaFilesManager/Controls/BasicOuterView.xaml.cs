/*
 * Wraps a media files control in the inner view and, when the protector reports IsOnSale, moves
 * itself down by 10 units of top margin on load. marginChanged keeps that shift from being applied
 * again if Loaded fires more than once, as it does each time the control re-enters the visual
 * tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace MediaFilesManager.Controls
{
    /// <summary>
    /// Interaction logic for BasicOuterView.xaml
    /// </summary>
    public partial class BasicOuterView : UserControl
    {
        private bool marginChanged = false;

        public BasicOuterView(MediaFilesManagerCtrl control)
        {
            InitializeComponent();
            InnerView.AddControl(control);
            this.Loaded += new RoutedEventHandler(this.BasicOuterView_Loaded);
        }

        private void BasicOuterView_Loaded(object sender, RoutedEventArgs e)
        {
            if (marginChanged == false && SmartProtect.Protector.Instance.IsOnSale == true)
            {
                var margin = this.Margin;
                margin.Top += 10;
                this.Margin = margin;
                marginChanged = true;
            }
        }
    }
}
