/*
 * Lists the cleaner's trash file categories, one item per category.
 */
using System.Windows;
using System.Windows.Controls;
using SmartCleaner.TrashFiles;

namespace SmartCleaner.Controls
{
  /// <summary>
  /// Interaktionslogik für DetailCtrl.xaml
  /// </summary>
  public partial class DetailCtrl : UserControl
  {
    public double ItemWidth { get; set; }

    public DetailCtrl(TrashFileCleaner trashFileCleaner)
    {
      InitializeComponent();
      ItemList.ItemsSource = trashFileCleaner.Categories;
      Loaded += DetailCtrl_Loaded;
    }

    private void DetailCtrl_Loaded(object sender, RoutedEventArgs e)
    {
      // Refreshing on each Loaded rebuilds the item view, so changes made to the categories after
      // construction are shown.
      ItemList.Items.Refresh();
    }
  }
}
