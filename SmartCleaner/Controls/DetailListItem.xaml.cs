/*
 * Shows one trash file category as an expandable row. A toggle button shows or hides the list of
 * that category's files and resizes the row to match. The open and close button images are loaded
 * from the resources directory when the control loads.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SmartCleaner.TrashFiles;
using LorvoTia.Core.Helpers;

namespace SmartCleaner.Controls
{
  /// <summary>
  /// Interaktionslogik für DetailListItem.xaml
  /// </summary>
  public partial class DetailListItem : UserControl
  {
    public DetailListItem()
    {
      InitializeComponent();
      Loaded += DetailListItem_Loaded;
    }

    /// <summary>
    /// DataSource is read here, so it must be set before the control loads; the images are rebuilt
    /// on every Loaded.
    /// </summary>
    private void DetailListItem_Loaded(object sender, RoutedEventArgs e)
    {
      btnOpen = new BitmapImage(new System.Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "btnOpenFilelist.png")));
      btnClose = new BitmapImage(new System.Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "btnCloseFilelist.png")));
      BtnOpenClose.ImgSrc = btnOpen;
      if (DataSource.TotalTrashFilesCount <= 0)
      {
        // With no files there is nothing to expand, so the toggle button is hidden.
        BtnOpenClose.Visibility = Visibility.Hidden;
      }
    }

    public TrashFileCategory DataSource
    {
      get { return (TrashFileCategory)GetValue(DataSourceProperty); }
      set { SetValue(DataSourceProperty, value); }
    }

    public static readonly DependencyProperty DataSourceProperty =
      DependencyProperty.Register(nameof(DataSource), typeof(TrashFileCategory), typeof(DetailListItem));

    private BitmapImage btnOpen;
    private BitmapImage btnClose;
    private bool IsOpen = false;

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      DataContext = DataSource;
    }

    private void EasyImgButton_Click(object sender, RoutedEventArgs e)
    {
      IsOpen = !IsOpen;
      if (IsOpen)
      {
        BtnOpenClose.ImgSrc = btnClose;
        ItemList.ItemsSource = DataSource.TrashFiles;
        ItemList.Visibility = Visibility.Visible;
        // The row height is 50 plus 30 per file; for example, 3 files give 140.
        Height = 50 + 30 * DataSource.TotalTrashFilesCount;
      }
      else
      {
        BtnOpenClose.ImgSrc = btnOpen;
        ItemList.Visibility = Visibility.Collapsed;
        Height = 50;
      }
    }
  }
}
