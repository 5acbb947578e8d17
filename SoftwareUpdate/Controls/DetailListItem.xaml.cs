/*
 * Shows one UpdateProduct given through the DataSource dependency property and lets the user
 * ignore its update.
 */
namespace SoftwareUpdate.Controls
{
  #region using
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using LorvoTia.Core.Helpers;
  using SoftwareUpdate.UpdaterEngine;

  #endregion

  #region DetailListItem
  /// <summary>
  /// Interaktionslogik für DetailListItem.xaml
  /// </summary>
  public partial class DetailListItem : UserControl
  {
    public static readonly DependencyProperty DataSourceProperty = 
      DependencyProperty.Register("DataSource", typeof(UpdateProduct), typeof(DetailListItem));

    public UpdateProduct DataSource
    {
      get => (UpdateProduct) GetValue(DetailListItem.DataSourceProperty);
      set => SetValue(DetailListItem.DataSourceProperty, value);
    }

    public DetailListItem() => this.InitializeComponent();

    // ignore the update for the installed version of this product
    private void Ignore_Click(object sender, MouseButtonEventArgs e)
    {
      // Blacklists the product, drops it from the engine's update list and clears its selection,
      // then refreshes the base instance and the nearest UpdateView ancestor found by walking up
      // the visual tree; if no UpdateView encloses this item the walk ends at null and only the
      // base instance is refreshed.
      UpdateMachine.Instance.SetOnBlacklist(DataSource);
      UpdateMachine.Instance.UpdateProducts.Remove(DataSource);
      DataSource.IsSelected = false;
      SoftwareUpdateBase.Instance?.Refresh();
      DependencyObject parent = this;
      while (parent != null && !(parent is UpdateView))
        parent = VisualTreeHelper.GetParent(parent);
      (parent as UpdateView)?.Refresh();
      // Marks the mouse event handled so it does not bubble further to parent elements.
      e.Handled = true;
    }
  }
  #endregion
}
