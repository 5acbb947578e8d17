/*
 * Wraps a given control by handing it to the inner view, so both layers hold it.
 */
using System.Windows.Controls;

namespace GameBoost.Controls
{
    /// <summary>
    /// Interaction logic for BasicOuterView.xaml
    /// </summary>
    public partial class BasicOuterView : UserControl
    {
        public BasicOuterView(Control control)
        {
            InitializeComponent();
            // InitializeComponent must run first, because InnerView does not exist until the XAML
            // has loaded.
            InnerView.AddControl(control);
        }
    }
}
