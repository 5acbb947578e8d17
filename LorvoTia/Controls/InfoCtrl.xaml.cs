using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Controls
{
    /// <summary>
    /// About box: name, version, copyright, links, log folder, reports, fireworks and usage statistics settings.
    /// </summary>
    public partial class InfoCtrl : UserControl
    {
        public InfoCtrl()
        {
            InitializeComponent();
            TxtVersion.Text = string.Format(Properties.Resources.InfoVersion, Globals.MainExeVersion);
            // Fireworks default to on: a missing setting reads as "1".
            ChkFireworks.IsChecked = AppSettings.GetSetting("ShowFireWorks", "1") == "1";
            ChkUsageStatistics.IsChecked = UATracker.Instance?.IsActive == true;
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            // Each hyperlink carries its target in its Tag.
            Globals.OpenUrl((string)((Hyperlink)sender).Tag);
        }

        private void LogFolder_Click(object sender, RoutedEventArgs e)
        {
            Globals.OpenUrl(AppSettings.AppDataPath);
        }

        private void Reports_Click(object sender, RoutedEventArgs e)
        {
            Report.OpenReportFolder();
        }

        private void ChkFireworks_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.SetSetting("ShowFireWorks", ChkFireworks.IsChecked == true ? "1" : "0");
        }

        private void ChkUsageStatistics_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UATracker.Instance.IsActive = ChkUsageStatistics.IsChecked == true;
            }
            catch (Exception ex)
            {
                // HKLM needs admin rights
                Logger.Instance.Exception(ex, "InfoCtrl usage statistics");
            }
            // Reads the tracker state back, so when the change fails (caught above) the check box
            // shows what is really active.
            ChkUsageStatistics.IsChecked = UATracker.Instance?.IsActive == true;
        }
    }
}
