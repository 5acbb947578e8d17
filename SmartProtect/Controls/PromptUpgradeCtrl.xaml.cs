/*
 * Shows an upgrade prompt with two slots, each randomly filled by one of two image-and-button
 * pairs, and records which offer the user picks. The constructor loads the four images from the
 * resources directory and leaves the random choice to the Loaded event. Each click handler stores
 * its choice in State and hides the control, so a caller reads State once the control is no longer
 * visible. If no button is clicked, State keeps its default, Canceled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LorvoTia.Core.Helpers;

namespace SmartProtect.Controls
{
    /// <summary>
    /// Interaction logic for PromptUpgradeCtrl.xaml
    /// </summary>
    public partial class PromptUpgradeCtrl : UserControl
    {
        /// <summary>
        /// Canceled is the first member, so it is also the value State holds before any click.
        /// </summary>
        public enum ePromptUpgradeState
        {
            Canceled,
            ScanDupl,
            ScanMedia,
            GetAll,
            UninstallWizard,
            UpdateSoftware
        }

        /// <summary>
        /// Only the click handlers write this, and it is meaningful once the control has hidden
        /// itself.
        /// </summary>
        public ePromptUpgradeState State;

        public PromptUpgradeCtrl()
        {
            InitializeComponent();
            Img1.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "PromptUpgradeScanDupl.png")));
            ImgAlt1.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "PromptUpgradeUninstallWizard.png")));
            Img2.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "PromptUpgradeScanMedia.png")));
            ImgAlt2.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "PromptUpgradeUpdateSoftware.png")));
            this.Loaded += PromptUpgradeCtrl_Loaded;
        }

        private void PromptUpgradeCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            Random rand = new Random();
            // Each slot gets its own coin flip, so all four combinations are about equally likely.
            // A draw below 0.5 hides the primary pair and leaves the alternate visible; otherwise
            // the alternate pair is hidden.
            if (rand.NextDouble() < 0.5) { Img1.Visibility = Visibility.Hidden; Btn1.Visibility = Visibility.Hidden; }
            else                         { ImgAlt1.Visibility = Visibility.Hidden; BtnAlt1.Visibility = Visibility.Hidden; }
            
            if (rand.NextDouble() < 0.5) { Img2.Visibility = Visibility.Hidden; Btn2.Visibility = Visibility.Hidden; }
            else                         { ImgAlt2.Visibility = Visibility.Hidden; BtnAlt2.Visibility = Visibility.Hidden; }
        }

        private void Click_ScanDupl(object sender, RoutedEventArgs e)
        {
            State = ePromptUpgradeState.ScanDupl;
            // Hiding the control signals that a choice has been made, and every handler below
            // follows the same pattern.
            this.Visibility = Visibility.Hidden;
        }

        private void Click_ScanMedia(object sender, RoutedEventArgs e)
        {
            State = ePromptUpgradeState.ScanMedia;
            this.Visibility = Visibility.Hidden;
        }

        private void Click_UninstallWizard(object sender, RoutedEventArgs e)
        {
            State = ePromptUpgradeState.UninstallWizard;
            this.Visibility = Visibility.Hidden;
        }

        private void Click_UpdateSoftware(object sender, RoutedEventArgs e)
        {
            State = ePromptUpgradeState.UpdateSoftware;
            this.Visibility = Visibility.Hidden;
        }

        private void Click_GetAll(object sender, RoutedEventArgs e)
        {
            State = ePromptUpgradeState.GetAll;
            this.Visibility = Visibility.Hidden;
        }
    }
}
