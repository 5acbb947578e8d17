/*
 * Edits a sort rule in a dialog: the constructor fills the fields from an existing rule, and Save
 * validates them and builds a new rule before closing the window. A caller reads Rule after the
 * window closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace CleanKeeper.Controls
{
    public partial class CleanRuleCreator : UserControl
    {
        /// <summary>
        /// The created rule, null when cancelled
        /// </summary>
        public CleanKeeperRule Rule { get; private set; }

        public CleanRuleCreator()
        {
            InitializeComponent();
        }

        public CleanRuleCreator(CleanKeeperRule rule) : this()
        {
            TxtName.Text = rule.Name;
            // The stored ".jpg.png." form becomes "jpg png" for editing.
            TxtExts.Text = rule.Exts.Trim('.').Replace(".", " ");
            TxtNameContains.Text = rule.NameContains;
            TxtDestination.Text = rule.DestinationPath;
        }

        private void BtnChoose_Click(object sender, RoutedEventArgs e)
        {
            // The picker opens at the destination typed so far.
            OpenFolderDialog dialog = new OpenFolderDialog() { InitialDirectory = TxtDestination.Text };
            if (dialog.ShowDialog() == true)
            {
                TxtDestination.Text = dialog.FolderName;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            //Extensions in the ".a.b." form the rule expects
            var exts = TxtExts.Text.ToLower().Split(new char[] { ' ', ',', ';', '.', '*' }, StringSplitOptions.RemoveEmptyEntries);
            // Checks run in this order and only the first failure is shown: a name, then at least
            // one extension or name fragment, then an existing destination folder.
            if (String.IsNullOrWhiteSpace(TxtName.Text))
            {
                TxtError.Text = Properties.Resources.CreateRuleError1;
            }
            else if (exts.Length == 0 && String.IsNullOrWhiteSpace(TxtNameContains.Text))
            {
                TxtError.Text = Properties.Resources.CreateRuleError2;
            }
            else if (!Directory.Exists(TxtDestination.Text))
            {
                TxtError.Text = Properties.Resources.CreateRuleError3;
            }
            else
            {
                // E.g. "JPG, *.png" is lower-cased and split to "jpg" and "png", giving
                // ".jpg.png."; no extensions gives "". Name and fragment are trimmed, the
                // destination is not.
                Rule = new CleanKeeperRule(TxtName.Text.Trim(), TxtDestination.Text, exts.Length == 0 ? "" : "." + String.Join(".", exts) + ".", TxtNameContains.Text.Trim());
                Window.GetWindow(this).Close();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
