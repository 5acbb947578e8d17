/*
 * Draws one row of the rules list, bound through DataSource to a CleanKeeperRule, with move-up,
 * edit and remove buttons. On load, a base rule has edit and remove disabled and shows a stock
 * icon for its destination, while any other rule shows a folder icon. The first rule also loses
 * its up button. Each button changes CleanKeeperRules.Instance and then rebinds the shared list,
 * so every row is rebuilt with state matching the new order.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;

namespace CleanKeeper.Controls
{
    public partial class CleanRulesListItem : UserControl
    {
        /// <summary>
        /// Registered without metadata, so there is no default value; the Loaded handler needs the
        /// binding to have set it already.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
             DependencyProperty.Register("DataSource",
                                     typeof(CleanKeeperRule),
                                     typeof(CleanRulesListItem)
                                    );

        public CleanKeeperRule DataSource
        {
            get { return (CleanKeeperRule)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public CleanRulesListItem()
        {
            InitializeComponent();
            BtnUpImage.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "BtnUp.png")));
            BtnEditImage.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "BtnEdit.png")));
            BtnRemoveImage.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "BtnRemove.png")));
            Loaded += CleanRulesListItem_Loaded;
        }

        private void CleanRulesListItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataSource.IsBaseRule)
            {
                BtnRemove.IsEnabled = false;
                BtnRemove.Opacity = 0.5;
                BtnEdit.IsEnabled = false;
                BtnEdit.Opacity = 0.5;
                Icon.Source = DefaultIcons.GetStockIcon(DataSource.DestinationPath, 0u);
            }
            else
            {
                Icon.Source = DefaultIcons.Folder;
            }

            // The up button is disabled only for the first rule. Because MoveUp triggers a full
            // rebind, a rule that moves into first place is disabled when its new row loads.
            if (CleanKeeperRules.Instance.IsFirst(DataSource))
            {
                BtnUp.IsEnabled = false;
                BtnUp.Opacity = 0.5;
            }
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The rule is removed only when the confirmation returns OK; any other answer leaves
            // the rules unchanged.
            if (LorvoTia.Core.MessageBox.WorkingThreadShowConfirmation(Properties.Resources.RemoveRuleQuestion, Properties.Resources.SmartToolName, false) == MessageBoxResult.OK)
            {
                CleanKeeperRules.Instance.Remove(DataSource);
                CleanRulesList.GlobalCleanRulesList?.Refresh();
            }
        }

        private void BtnUp_Click(object sender, RoutedEventArgs e)
        {
            CleanKeeperRules.Instance.MoveUp(DataSource);
            CleanRulesList.GlobalCleanRulesList?.Refresh();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The creator starts from the current rule, and Replace then swaps in the new Rule
            // object it returns. A null Rule leaves the original in place.
            CleanRuleCreator creator = new CleanRuleCreator(DataSource);
            Dialogs.ShowModal(creator, Properties.Resources.CreateRuleTitle, 0.5, 0.9, true);
            if(creator.Rule != null)
            {
                CleanKeeperRules.Instance.Replace(DataSource, creator.Rule);
                CleanRulesList.GlobalCleanRulesList?.Refresh();
            }
        }
    }
}
