namespace SoftwareUpdate.Controls
{
  #region using
  using System.Windows;
  using System.Windows.Controls;
  using LorvoTia.Core.Helpers;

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
      set => SetValue(DetailListItem.DataSourceProperty, (object) value);
    }

    public DetailListItem() => this.InitializeComponent();
  }
  #endregion
}
