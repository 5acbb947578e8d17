/*
 * Hosts an inner control and lets the user sort the desktop, the Downloads folder, a chosen folder
 * or dropped files and folders by the CleanKeeper rules. Each entry point passes its path to
 * Clean, which refuses disallowed folders with a message and otherwise runs the rules and
 * refreshes the shared history list.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CleanKeeper.Helpers;
using Microsoft.Win32;

namespace CleanKeeper.Controls
{
    public partial class BasicOuterView : UserControl
    {
        public BasicOuterView(Control control)
        {
            InitializeComponent();
            InnerView.Content = control;
        }

        /// <summary>
        /// Sorts a file or the files of a folder by the rules, unless it lies in a system, program or AppData folder
        /// </summary>
        private void Clean(string path)
        {
            // For a file the folder containing it is checked, so a file dropped from a refused
            // folder is refused too.
            if (!DirectoryChecker.IsDirectoryAllowed(Directory.Exists(path) ? path : Path.GetDirectoryName(path)))
            {
                LorvoTia.Core.MessageBox.WorkingThreadShowInformation(Properties.Resources.SystemFolderMessage, Properties.Resources.SmartToolName);
                return;
            }
            CleanKeeperRules.Instance.Execute(path);
            // The history list is refreshed after the rules ran so it shows the moves just made;
            // nothing happens when no list exists.
            CleanHistoryList.GlobalHistoryList?.Refresh();
        }

        private void DropZone_Drop(object sender, DragEventArgs e)
        {
            // Only file drops are handled, and each path is cleaned separately, so one refused
            // path shows its message while the others are still sorted.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            {
                foreach (var path in paths)
                {
                    Clean(path);
                }
            }
        }

        private void BtnDesktop_Click(object sender, RoutedEventArgs e)
        {
            Clean(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        }

        private void BtnDownloads_Click(object sender, RoutedEventArgs e)
        {
            // Downloads is built as the Downloads subfolder of the user profile.
            Clean(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"));
        }

        private void BtnFolder_Click(object sender, RoutedEventArgs e)
        {
            OpenFolderDialog dialog = new OpenFolderDialog();
            // ShowDialog returns a nullable bool, and only an explicit true means a folder was
            // picked.
            if (dialog.ShowDialog() == true)
            {
                Clean(dialog.FolderName);
            }
        }
    }
}
