/*
 * Shows the clean history as a list of rows, each bound through DataSource to a CleanHistoryEntry
 * and offering a revert button. When a row loads, an entry that is already reverted gets a
 * disabled, dimmed button and struck-through text. Clicking revert calls Revert on the entry,
 * gives the row the same look, and then asks the list instance kept in the static
 * GlobalHistoryList to rebind. The list stores itself in that field when it is constructed, which
 * is how rows reach it.
 */
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;

namespace CleanKeeper.Controls
{
    public partial class CleanHistoryListItem : UserControl
    {
        

        public static readonly DependencyProperty DataSourceProperty =
             DependencyProperty.Register("DataSource",
                                     typeof(CleanHistoryEntry),
                                     typeof(CleanHistoryListItem)
                                    );

        /// <summary>
        /// The Loaded handler reads this without a null check, so the binding must supply the entry
        /// before the row loads.
        /// </summary>
        public CleanHistoryEntry DataSource
        {
            get { return (CleanHistoryEntry)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public CleanHistoryListItem()
        {
            InitializeComponent();
            BtnRevertImage.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "BtnRevert.png")));
            Loaded += CleanHistoryListItem_Loaded;
        }

        private void CleanHistoryListItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataSource.Reverted)
            {
                BtnRevert.IsEnabled = false;
                BtnRevert.Opacity = 0.5;
                // Builds a new collection from the current decorations instead of adding to the
                // existing one, so any decorations the text already has are kept alongside the
                // strikethrough.
                TextDecorationCollection temp = new TextDecorationCollection(Text.TextDecorations);
                temp.Add(TextDecorations.Strikethrough);
                Text.TextDecorations = temp;
            }

            Icon.Source = DefaultIcons.GetStockIcon(DataSource.Dest, 0u);
        }

        private void BtnRevert_Click(object sender, RoutedEventArgs e)
        {
            DataSource.Revert();
            BtnRevert.IsEnabled = false;
            BtnRevert.Opacity = 0.5;
            TextDecorationCollection temp = new TextDecorationCollection(Text.TextDecorations);
            temp.Add(TextDecorations.Strikethrough);
            Text.TextDecorations = temp;
            // The null-conditional call means no refresh happens if no history list has been
            // constructed yet.
            CleanHistoryList.GlobalHistoryList?.Refresh();
        }
    }

    public partial class CleanHistoryList : UserControl
    {
        public static CleanHistoryList GlobalHistoryList;

        public CleanHistoryList()
        {
            GlobalHistoryList = this;
            InitializeComponent();
            Refresh();
        }

        public void Refresh()
        {
            // Clearing ItemsSource first forces the rows to be regenerated, even though the same
            // Entries collection is assigned again.
            ItemList.ItemsSource = null;
            ItemList.ItemsSource = CleanHistory.Instance.Entries;
        }
    }
}
