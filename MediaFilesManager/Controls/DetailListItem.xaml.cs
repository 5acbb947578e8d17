/*
 * Shows one MediaFile as a list row. The file arrives through the DataSource dependency property
 * and is copied into DataContext when the row loads, so the XAML bindings resolve against it. A
 * button opens Explorer with that file selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace MediaFilesManager.Controls
{
    /// <summary>
    /// Interaction logic for DetailListItem.xaml
    /// </summary>
    public partial class DetailListItem : UserControl
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(MediaFile), typeof(DetailListItem));

        public DetailListItem()
        {
            InitializeComponent();
        }

        public DetailListItem(DetailListItem parent)
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = DataSource;
        }

        public MediaFile DataSource
        {
            get { return (MediaFile)this.GetValue(DataSourceProperty); }
            set { this.SetValue(DataSourceProperty, value); }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void EasyFontBtn_Click(object sender, RoutedEventArgs e)
        {
            // The path is wrapped in quotes so spaces do not split it, and /select makes Explorer
            // open the folder with the file highlighted.
            System.Diagnostics.Process.Start("explorer.exe", "/select, \"" + DataSource.FullPath + "\"");
        }
    }
}
