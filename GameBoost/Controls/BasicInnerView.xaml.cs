/*
 * Puts a caller-supplied control into grid row 1 of the view's MainGrid.
 */
using System.Windows;
using System.Windows.Controls;

namespace GameBoost.Controls
{
    /// <summary>
    /// Interaction logic for BasicInnerView.xaml
    /// </summary>
    public partial class BasicInnerView : UserControl
    {
        public BasicInnerView()
        {
            InitializeComponent();
        }

        public void AddControl(Control control)
        {
            MainGrid.Children.Add(control);
            // Without this call the added control would sit in row 0, the grid's default row.
            Grid.SetRow(control, 1);
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
