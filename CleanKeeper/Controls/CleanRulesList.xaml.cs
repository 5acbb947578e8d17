/*
 * Lists the rules from CleanKeeperRules.Instance and lets the user add a rule through a modal
 * creator dialog. The static GlobalCleanRulesList lets row controls rebind this list after they
 * change the rules.
 */
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core;

namespace CleanKeeper.Controls
{
    public partial class CleanRulesList : UserControl
    {
        public static CleanRulesList GlobalCleanRulesList;

        public CleanRulesList()
        {
            GlobalCleanRulesList = this;
            InitializeComponent();
            ItemList.ItemsSource = CleanKeeperRules.Instance.Rules;
        }

        public void Refresh()
        {
            ItemList.ItemsSource = null;
            ItemList.ItemsSource = CleanKeeperRules.Instance.Rules;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            CleanRuleCreator creator = new CleanRuleCreator();
            Dialogs.ShowModal(creator, Properties.Resources.CreateRuleTitle, 0.5, 0.9, true);

            // A null Rule after the dialog returns means no rule was produced, so nothing is added
            // or refreshed.
            if (creator.Rule != null)
            {
                CleanKeeperRules.Instance.Add(creator.Rule);
                GlobalCleanRulesList?.Refresh();
            }
        }
    }
}
