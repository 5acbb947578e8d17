using System;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Controls
{
    /// <summary>
    /// Welcome dialog: what the free version does and what PRO adds; closes by hiding itself.
    /// </summary>
    public partial class WelcomeCtrl : UserControl
    {
        public WelcomeCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// true until the welcome dialog has been shown once (MainWindow stores the time it was shown)
        /// </summary>
        public static bool IsFirstStart()
        {
            DateTime time;
            // The default "0" does not parse as a date, so a missing setting means first start.
            // Once MainWindow has stored a time there, this returns false.
            return !DateTime.TryParse(AppSettings.GetSetting("welcomeDlgLastTime", "0"), out time);
        }

        private void BtnStartFree_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        private void BtnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            // MainWindow.ClickUnlock: Protector.Instance.Unlock()
            UnlockableWindow.ClickUnlock();
            // Hides after the unlock call returns, whether or not the unlock succeeded.
            Visibility = Visibility.Collapsed;
        }
    }
}
