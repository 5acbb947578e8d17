/*
 * Lists detail items from the supplied sequence, and refreshes the list each time the control
 * becomes visible so that values changed while it was hidden are shown.
 */
using RegistryCleaner.Interfaces;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RegistryCleaner.Controls
{
    /// <summary>
    /// Interaction logic for DetailCtrl.xaml
    /// </summary>
    public partial class DetailCtrl : UserControl
    {
        public DetailCtrl(IEnumerable<IDetailCtrlItem> dataList)
        {
            InitializeComponent();
            ItemList.ItemsSource = dataList;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This reads the control's own Visibility setting, not the event's value.
            if(Visibility == Visibility.Visible)
            {
                ItemList.Items.Refresh();
            }
        }
    }
}
