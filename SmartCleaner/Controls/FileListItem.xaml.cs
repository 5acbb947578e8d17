/*
 * Displays a single trash entry. The entry is passed in through the DataSource dependency property
 * and becomes the control's data context when it loads.
 */
using System.Windows;
using System.Windows.Controls;
using SmartCleaner.TrashFiles;

namespace SmartCleaner.Controls
{
  /// <summary>
  /// Interaktionslogik für FileListItem.xaml
  /// </summary>
  public partial class FileListItem : UserControl
  {
    public FileListItem()
    {
      InitializeComponent();
    }

    public Trash DataSource
    {
      get { return (Trash) GetValue(DataSourceProperty); }
      set { SetValue(DataSourceProperty, value); }
    }

    public static readonly DependencyProperty DataSourceProperty =
      DependencyProperty.Register(nameof(DataSource), typeof(Trash), typeof(FileListItem));

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Copied on each Loaded only, so a later DataSource change does not reach the data context
      // until the next load.
      DataContext = DataSource;
    }
  }
}
