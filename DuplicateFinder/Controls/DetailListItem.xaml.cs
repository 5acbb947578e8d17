/*
 * Shows one Duplicate group. On its first load it binds to DataSource and sizes its list to the
 * group's elements. A button opens Explorer with a file selected. Checkbox clicks refresh the
 * bindings and ask the state manager to recheck whether deletion is possible.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using DuplicateFinder;
using LorvoTia.Core.Controls;
using DuplicateFinder.Model;

namespace DuplicateFinder.Controls
{
    public partial class DetailListItem : UserControl
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.
               Register("DataSource", typeof(Duplicate), typeof(DetailListItem));
        /// <summary>
        /// Prevents the height math in UserControl_Loaded from compounding if Loaded fires more
        /// than once.
        /// </summary>
        bool alreadyLoaded = false;

        public DetailListItem()
        {
            InitializeComponent();
            
        }
        public DetailListItem(DetailListItem parent)
        {
            InitializeComponent();
           
        }
        public Duplicate DataSource
        {
            get { return (Duplicate)this.GetValue(DataSourceProperty); }
            set { this.SetValue(DataSourceProperty, value); }
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!alreadyLoaded)
            {
                alreadyLoaded = true;
                DataContext = DataSource;
                // The height set in the XAML acts as the height of one row. For example, a 30-unit
                // row with 4 elements gives a 120-unit list and a 160-unit control.
                ItemList.Height = DataSource.Elements.Count * ItemList.Height;
                ItemList.ItemsSource = DataSource.Elements;
                Height = ItemList.Height + 40;
            }
        }

        private void EasyFontBtn_Click(object sender, RoutedEventArgs e)
        {
            object path = ((sender as EasyFontBtn).Tag);
            // Explorer's "/select," argument opens the folder with the file highlighted; the
            // quotes keep paths with spaces whole.
            string s = @"/select, " + '"' + path + @"""";
            Process.Start("explorer.exe", s);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
           
            // Redraws the rows so they pick up the changed check state, then lets the action
            // button re-enable or disable.
            ItemList.Items.Refresh();
            DuplicateFinderStateManager.Instance.RefreshIsNextPossible();
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            // Setting DataContext to null and back forces every binding on the item to read its
            // values again.
            object tmp = DataContext;
            DataContext = null;
            DataContext = tmp;
            DuplicateFinderStateManager.Instance.RefreshIsNextPossible();
        }
    }
}
