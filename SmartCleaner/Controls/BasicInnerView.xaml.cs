/*
 * Shows the smart check name as the headline and hosts one supplied control below it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartCleaner.Controls
{
  /// <summary>
  /// Interaktionslogik für BasicInnerView.xaml
  /// </summary>
  public partial class BasicInnerView : UserControl
  {
    public BasicInnerView()
    {
      InitializeComponent();
      Headline.Text = Properties.Resources.SmartCheckName;
    }

    public void AddControl(Control control)
    {
      MainGrid.Children.Add(control);
      // Row indexes start at 0, so the control goes into the grid's second row.
      Grid.SetRow(control, 1);
    }

    private void Btn_Click(object sender, RoutedEventArgs e)
    {

    }
  }
}
