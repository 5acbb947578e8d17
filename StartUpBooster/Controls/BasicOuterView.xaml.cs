/*
 * Hosts a given control inside the frame defined in XAML, placing it in row 1 of MainGrid.
 */
using System.Windows.Controls;

namespace StartUpBooster.Controls
{
    /// <summary>
    /// Interaction logic for BasicOuterView.xaml
    /// </summary>
    public partial class BasicOuterView : UserControl
    {
        public BasicOuterView(Control control)
        {
            InitializeComponent();
            MainGrid.Children.Add(control);
            Grid.SetRow(control, 1);
        }
    }
}
