using System.Windows;
using System.Windows.Controls;

namespace RegistryCleaner.Controls
{
    /// <summary>
    /// Inner view of the details layout; hosts a content control in the second row.
    /// </summary>
    public partial class BasicInnerView : UserControl
    {
        public BasicInnerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Repeated calls stack every added control in the same grid row.
        /// </summary>
        public void AddControl(Control control)
        {
            this.MainGrid.Children.Add(control);
            // Rows are zero-based, so 1 is the second row.
            Grid.SetRow(control, 1);
        }


        private void Btn_Click(object sender, RoutedEventArgs e)
        {
        }

    }
}
