using System.Windows.Controls;

namespace CleanKeeper.Controls
{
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
            ItemList.ItemsSource = null;
            ItemList.ItemsSource = CleanHistory.Instance.Entries;
        }
    }
}
