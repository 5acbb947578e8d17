/*
 * Lists a product collection filtered by a search text and sorted by name or by available version,
 * rebuilding the displayed list from the full collection on every change. The collection is held
 * by reference, so Refresh lets other controls that removed or changed products re-run the same
 * filter and sort. Clicking a header toggles direction on the current sort field or switches
 * field, starting names ascending and versions descending.
 */
namespace SoftwareUpdate.Controls
{
  #region using
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media.Imaging;
  using System.Windows.Shapes;
  using LorvoTia.Core;
  using LorvoTia.Core.Helpers;
  using Prop = Properties;

  #endregion

  #region UpdateView
  /// <summary>
  /// Interaktionslogik für UpdateView.xaml
  /// </summary>
  public partial class UpdateView : UserControl
  {
    private List<UpdateProduct> _allProducts;
    private bool _sortAscending = true;
    private eSortField _sortField = eSortField.Name;
    /// <summary>
    /// Empty means no filter; matched case-insensitively through ToLower against DisplayName and
    /// Id.
    /// </summary>
    private string _searchText = "";

    enum eSortField { Name, Version }

    public UpdateView(List<UpdateProduct> products)
    {
      InitializeComponent();
      _allProducts = products;
      ApplyFilterAndSort();
      this.Loaded += UpdateView_Loaded;
    }

    private void UpdateView_Loaded(object sender, RoutedEventArgs e)
    {
      LoadSearchIcon();
    }

    private void LoadSearchIcon()
    {
      try
      {
        var path = System.IO.Path.Combine(
          Globals.AbsoluteResourcesDirectory, "search.png");
        var bmp = new BitmapImage(new Uri(path));
        // Freezing makes the bitmap read-only and usable across threads; any exception while
        // loading is caught and the image keeps its previous source.
        bmp.Freeze();
        ImgSearch.Source = bmp;
      }
      catch { }
    }

    #region Filter/Sort
    private void ApplyFilterAndSort()
    {
      IEnumerable<UpdateProduct> filtered = _allProducts;

      if (!string.IsNullOrEmpty(_searchText))
      {
        var search = _searchText.ToLower();
        // A product matches when its display name or its id contains the search text; a null or
        // empty name or id never matches.
        filtered = filtered.Where(p =>
          (!string.IsNullOrEmpty(p.DisplayName) && p.DisplayName.ToLower().Contains(search)) ||
          (!string.IsNullOrEmpty(p.Id) && p.Id.ToLower().Contains(search)));
      }

      if (_sortField == eSortField.Name)
      {
        filtered = _sortAscending
          ? filtered.OrderBy(p => p.DisplayName, StringComparer.OrdinalIgnoreCase)
          : filtered.OrderByDescending(p => p.DisplayName, StringComparer.OrdinalIgnoreCase);
      }
      else
      {
        filtered = _sortAscending
          ? filtered.OrderBy(p => p.VersionAvailable, Comparer<string>.Create(CompareVersions))
          : filtered.OrderByDescending(p => p.VersionAvailable, Comparer<string>.Create(CompareVersions));
      }

      // Materialized into a new list, so later changes to the underlying collection appear only
      // after the next call.
      ItemList.ItemsSource = filtered.ToList();
    }

    // compares "1.10.2" after "1.9": numeric parts as numbers, others as text
    private static int CompareVersions(string a, string b)
    {
      // Missing parts compare as empty text; example: "1.10.2" against "1.9" gives 10 > 9 at the
      // second part, and "1.9" against "1.9.1" compares "" with "1" as text, so the shorter
      // version sorts first.
      string[] pa = (a ?? "").Split('.', '-', ' '), pb = (b ?? "").Split('.', '-', ' ');
      for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
      {
        string x = i < pa.Length ? pa[i] : "", y = i < pb.Length ? pb[i] : "";
        // Parts compare numerically only when both parse as long; a number against text, such as
        // "10" against "rc1", falls back to ordinal case-insensitive text comparison.
        int c = long.TryParse(x, out long nx) && long.TryParse(y, out long ny)
          ? nx.CompareTo(ny) : StringComparer.OrdinalIgnoreCase.Compare(x, y);
        if (c != 0)
          return c;
      }
      return 0;
    }

    private void UpdateSortArrows()
    {
      SortNameArrow.Text = "";
      SortVersionArrow.Text = "";
      if (_sortField == eSortField.Name)
        SortNameArrow.Text = _sortAscending ? "▲" : "▼";
      else
        SortVersionArrow.Text = _sortAscending ? "▲" : "▼";
    }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      _searchText = SearchBox.Text;
      SearchPlaceholder.Visibility = string.IsNullOrEmpty(_searchText)
        ? Visibility.Visible : Visibility.Collapsed;
      ClearSearchBtn.Visibility = string.IsNullOrEmpty(_searchText)
        ? Visibility.Collapsed : Visibility.Visible;
      ApplyFilterAndSort();
    }

    private void ClearSearch_Click(object sender, MouseButtonEventArgs e)
    {
      // Clearing the box raises TextChanged, which resets the filter, placeholder and clear
      // button.
      SearchBox.Text = "";
    }

    private void SortByName_Click(object sender, MouseButtonEventArgs e)
    {
      // Clicking the active field flips direction; clicking the other field switches to it, with
      // names starting ascending.
      if (_sortField == eSortField.Name)
        _sortAscending = !_sortAscending;
      else
      {
        _sortField = eSortField.Name;
        _sortAscending = true;
      }
      UpdateSortArrows();
      ApplyFilterAndSort();
    }

    private void SortByVersion_Click(object sender, MouseButtonEventArgs e)
    {
      if (_sortField == eSortField.Version)
        _sortAscending = !_sortAscending;
      else
      {
        _sortField = eSortField.Version;
        // Switching to version sort starts descending, so the highest available version comes
        // first.
        _sortAscending = false;
      }
      UpdateSortArrows();
      ApplyFilterAndSort();
    }
    #endregion

    public void Refresh()
    {
      ApplyFilterAndSort();
    }
  }
  #endregion
}
