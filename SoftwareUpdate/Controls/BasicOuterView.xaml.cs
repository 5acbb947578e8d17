/*
 * Wraps an inner view around a given list control and its products, passing the product list
 * before the control because the inner view recounts the selection when the control is added. On a
 * Loaded event while Protector reports IsOnSale, it moves itself down by adding 10 to its top
 * margin.
 */
namespace SoftwareUpdate.Controls
{
  #region using
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using LorvoTia.Core;
  using SmartProtect;
  using Prop = Properties;

  #endregion

  #region BasicOuterView
  /// <summary>
  /// Interaktionslogik für BasicOuterView.xaml
  /// </summary>
  public partial class BasicOuterView : UserControl
  {
    private List<UpdateProduct> _products;
    /// <summary>
    /// Guards the margin shift so repeated Loaded events add the 10 only once.
    /// </summary>
    private bool _marginChanged;

    public BasicOuterView(Control control, List<UpdateProduct> products)
    {
      this._products = products;
      this.InitializeComponent();
      this.InnerView.SetProducts(this._products);
      this.InnerView.AddControl(control);
      this.Loaded += new RoutedEventHandler(this.BasicOuterView_Loaded);
    }

    private void BasicOuterView_Loaded(object sender, RoutedEventArgs e)
    {
      if (this._marginChanged || !Protector.Instance.IsOnSale)
        return;
      Thickness margin = this.Margin;
      this.Margin = new Thickness(margin.Left, margin.Top + 10.0, margin.Right, margin.Bottom);
      this._marginChanged = true;
    }
  }
  #endregion
}
