/*
 * A WPF list control for uninstall products: the user narrows the list by category filter and
 * search text, and sorts it by name or size. All view state sits in a few fields (filter tag,
 * search text, sort field and direction). Each input handler changes one field and then calls
 * ApplyFilterAndSort, which rebuilds the ItemList source from the full product list every time.
 * The Loaded handler loads the icons, sets the sort arrows and colours or hides the filter
 * buttons. Double-clicks reach callers through OnProductDoubleClick and the DoubleClickUninstall
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using LorvoTia.Core.Helpers;

namespace UninstallWizard.Controls
{
    public partial class UninstallView : UserControl
    {
        public delegate void DoubleClickUninstallHandler(UninstallProduct product);
        public event DoubleClickUninstallHandler DoubleClickUninstall;

        private enum eSortField { Name, Size }
        /// <summary>
        /// The full product list as passed in, never changed here; every filter pass starts from
        /// it, so a caller's later edits show up after Refresh.
        /// </summary>
        private List<UninstallProduct> _allProducts;
        private eSortField _sortField = eSortField.Name;
        private bool _sortAscending = true;
        /// <summary>
        /// Holds a filter button's Tag; "All" skips category filtering, while a tag
        /// GetCategoriesForFilter does not know maps to an empty set and empties the list.
        /// </summary>
        private string _activeFilter = "All";
        private string _searchText = "";

        public UninstallView(List<UninstallProduct> products)
        {
            // Must run before ApplyFilterAndSort, which writes to ItemList.
            this.InitializeComponent();
            _allProducts = products;
            this.ApplyFilterAndSort();
            this.Loaded += this.UninstallView_Loaded;
        }

        private void ApplyFilterAndSort()
        {
            // Each step only wraps the previous query; nothing is evaluated until ToList at the
            // end.
            IEnumerable<UninstallProduct> filtered = _allProducts;

            // Category filter
            if (_activeFilter != "All")
            {
                var categories = UninstallView.GetCategoriesForFilter(_activeFilter);
                filtered = filtered.Where(p => categories.Contains(p.Category));
            }

            // Search filter
            if (!string.IsNullOrEmpty(_searchText))
            {
                // Both sides are lowercased, so the match ignores case; a product matches if its
                // display name or its manufacturer contains the text, and null or empty fields
                // never match.
                string search = _searchText.ToLower();
                filtered = filtered.Where(p =>
                    (!string.IsNullOrEmpty(p.DisplayName) && p.DisplayName.ToLower().Contains(search)) ||
                    (!string.IsNullOrEmpty(p.Manufacturer) && p.Manufacturer.ToLower().Contains(search)));
            }

            // Sort
            if (_sortField == eSortField.Name)
            {
                // Sorting runs after filtering; OrdinalIgnoreCase orders by character code without
                // case, so "apple" and "Apple" rank equal.
                filtered = _sortAscending
                    ? filtered.OrderBy(p => p.DisplayName, StringComparer.OrdinalIgnoreCase)
                    : filtered.OrderByDescending(p => p.DisplayName, StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                filtered = _sortAscending
                    ? filtered.OrderBy(p => p.Size)
                    : filtered.OrderByDescending(p => p.Size);
            }

            // ToList builds a new list, so the control shows a snapshot until the next call.
            ItemList.ItemsSource = filtered.ToList();
        }

        /// <summary>
        /// "System" covers both System and Important, matching the visibility test in
        /// UpdateFilterButtons; an unknown tag returns an empty set.
        /// </summary>
        private static HashSet<UninstallProduct.eCategory> GetCategoriesForFilter(string filter)
        {
            var result = new HashSet<UninstallProduct.eCategory>();
            switch (filter)
            {
                case "Unknown": result.Add(UninstallProduct.eCategory.Unknown); break;
                case "Game":    result.Add(UninstallProduct.eCategory.Game); break;
                case "System":  result.Add(UninstallProduct.eCategory.System); result.Add(UninstallProduct.eCategory.Important); break;
                case "Bad":     result.Add(UninstallProduct.eCategory.Bad); break;
            }
            return result;
        }

        private void UpdateSortArrows()
        {
            // Both arrows are cleared first so that only the active sort column shows one.
            SortNameArrow.Text = "";
            SortSizeArrow.Text = "";

            if (_sortField == eSortField.Name)
            {
                SortNameArrow.Text = _sortAscending ? "▲" : "▼";
            }
            else
            {
                SortSizeArrow.Text = _sortAscending ? "▲" : "▼";
            }
        }

        private void UpdateFilterButtons()
        {
            var activeColor = _filterActiveColor;
            var inactiveColor = _filterInactiveColor;

            FilterAll.Background = new SolidColorBrush(_activeFilter == "All" ? activeColor : inactiveColor);
            FilterUnknown.Background = new SolidColorBrush(_activeFilter == "Unknown" ? activeColor : inactiveColor);
            FilterGame.Background = new SolidColorBrush(_activeFilter == "Game" ? activeColor : inactiveColor);
            FilterSystem.Background = new SolidColorBrush(_activeFilter == "System" ? activeColor : inactiveColor);
            FilterBad.Background = new SolidColorBrush(_activeFilter == "Bad" ? activeColor : inactiveColor);

            // Update visibility of filters based on available data
            if (_allProducts != null)
            {
                // A button whose category has no products is collapsed; the All button is never
                // hidden here.
                FilterUnknown.Visibility = _allProducts.Any(p => p.Category == UninstallProduct.eCategory.Unknown) ? Visibility.Visible : Visibility.Collapsed;
                FilterGame.Visibility = _allProducts.Any(p => p.Category == UninstallProduct.eCategory.Game) ? Visibility.Visible : Visibility.Collapsed;
                FilterSystem.Visibility = _allProducts.Any(p => p.Category == UninstallProduct.eCategory.System || p.Category == UninstallProduct.eCategory.Important) ? Visibility.Visible : Visibility.Collapsed;
                FilterBad.Visibility = _allProducts.Any(p => p.Category == UninstallProduct.eCategory.Bad) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Also runs when ClearSearch_Click empties the box, so clearing refilters through this
            // handler.
            _searchText = SearchBox.Text;
            SearchPlaceholder.Visibility = string.IsNullOrEmpty(_searchText) ? Visibility.Visible : Visibility.Collapsed;
            ClearSearchBtn.Visibility = string.IsNullOrEmpty(_searchText) ? Visibility.Collapsed : Visibility.Visible;
            ApplyFilterAndSort();
        }

        private void ClearSearch_Click(object sender, MouseButtonEventArgs e)
        {
            // Setting Text raises TextChanged, which resets _searchText, the placeholder and the
            // list.
            SearchBox.Text = "";
            SearchBox.Focus();
        }

        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            // Only a Border with a non-empty string Tag counts as a filter button; other senders
            // are ignored.
            Border border = sender as Border;
            if (border == null) return;

            string tag = border.Tag as string;
            if (string.IsNullOrEmpty(tag)) return;

            _activeFilter = tag;
            this.UpdateFilterButtons();
            this.ApplyFilterAndSort();
        }

        private void SortByName_Click(object sender, MouseButtonEventArgs e)
        {
            // Clicking the current column flips the direction; switching to Name starts ascending.
            if (_sortField == eSortField.Name)
            {
                _sortAscending = !_sortAscending;
            }
            else
            {
                _sortField = eSortField.Name;
                _sortAscending = true;
            }
            this.UpdateSortArrows();
            this.ApplyFilterAndSort();
        }

        private void SortBySize_Click(object sender, MouseButtonEventArgs e)
        {
            if (_sortField == eSortField.Size)
            {
                _sortAscending = !_sortAscending;
            }
            else
            {
                _sortField = eSortField.Size;
                _sortAscending = false; // Default: largest first
            }
            this.UpdateSortArrows();
            this.ApplyFilterAndSort();
        }

        /// <summary>
        /// The constructor has already filled the list; this adds icons and brings the arrows and
        /// filter buttons in line with the starting state.
        /// </summary>
        private void UninstallView_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoadFilterIcons();
            this.UpdateSortArrows();
            this.UpdateFilterButtons();
        }

        private void LoadFilterIcons()
        {
            // A failure on any icon stops the loading of the icons after it, leaving their images
            // empty; the list itself still works.
            try
            {
                string dir = Globals.AbsoluteResourcesDirectory;
                this.ImgSearch.Source = UninstallView.LoadIcon(dir, "search.png");
                this.ImgFilterAll.Source = UninstallView.LoadIcon(dir, "FilterAll.png");
                this.ImgFilterUnknown.Source = UninstallView.LoadIcon(dir, "FilterUnknown.png");
                this.ImgFilterGame.Source = UninstallView.LoadIcon(dir, "FilterGame.png");
                this.ImgFilterSystem.Source = UninstallView.LoadIcon(dir, "FilterSystem.png");
                this.ImgFilterBad.Source = UninstallView.LoadIcon(dir, "FilterBad.png");
            }
            catch (Exception) { }
        }

        private static BitmapImage LoadIcon(string dir, string fileName)
        {
            var img = new BitmapImage(new Uri(System.IO.Path.Combine(dir, fileName)));
            // Freezing makes the bitmap read-only, so it can be shared across threads.
            img.Freeze();
            return img;
        }

        /// <summary>
        /// Reapplies the current filter and sort to _allProducts, for example after the caller has
        /// changed items in that list.
        /// </summary>
        public void Refresh()
        {
            this.ApplyFilterAndSort();
        }

        internal void OnProductDoubleClick(UninstallProduct product)
        {
            // Does nothing when no handler is subscribed.
            this.DoubleClickUninstall?.Invoke(product);
        }

        /// <summary>
        /// Brushes are built new from these colours on each UpdateFilterButtons call.
        /// </summary>
        private static readonly Color _filterActiveColor = LorvoTia.Core.Colors.Yellow;
        private static readonly Color _filterInactiveColor = (Color)ColorConverter.ConvertFromString("#e0e0e0");
    }
}
