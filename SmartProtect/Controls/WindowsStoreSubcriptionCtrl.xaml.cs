/*
 * Presents two subscription offers side by side, priced from the current store product, lets the
 * user highlight one, and commits it when the confirm button is clicked. The mode given at
 * construction decides the pair: lifetime on the left and yearly on the right, or yearly on the
 * left and monthly on the right. Loaded fills in the prices, resets the committed result to
 * Canceled and preselects the left offer. ClickLeft and ClickRight move the highlight and the
 * pending choice, and EasyColorBtn_Click copies the pending choice into SubscriptionState and
 * hides the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorvoTia.Core.Helpers;

namespace SmartProtect.Controls
{
    using Core = LorvoTia.Core;

    /// <summary>
    /// Interaction logic for WindowsStoreSubcriptionCtrl.xaml
    /// </summary>
    public partial class WindowsStoreSubcriptionCtrl : UserControl
    {
        public enum eSubscriptionState
        {
            Canceled,
            Year,
            Month,
            Lifetime
        }

        public enum eWindowsStoreSubscriptionCtrlMode
        {
            YearMonth,
            LifetimeYear
        }

        /// <summary>
        /// Each read asks Protector for the current product again, so each branch of Loaded calls
        /// GetCurrentProduct twice.
        /// </summary>
        private Protector.StoreProduct CurrentProduct { get { return Protector.Instance.GetCurrentProduct(); } }
        /// <summary>
        /// Holds the committed result, which stays Canceled after Loaded unless the confirm button
        /// is clicked.
        /// </summary>
        public eSubscriptionState SubscriptionState;
        /// <summary>
        /// Holds the pending choice behind the highlighted offer; Loaded replaces this initial
        /// value according to Mode.
        /// </summary>
        private eSubscriptionState SubscriptionStateCurrent = eSubscriptionState.Lifetime;

        eWindowsStoreSubscriptionCtrlMode Mode = eWindowsStoreSubscriptionCtrlMode.LifetimeYear;
        public WindowsStoreSubcriptionCtrl(eWindowsStoreSubscriptionCtrlMode mode = eWindowsStoreSubscriptionCtrlMode.LifetimeYear)
        {
            Mode = mode;
            InitializeComponent();
            ImageLeft.Source = ImageRight.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "SubscriptionSelected.png")));
            this.Loaded += WindowsStoreSubcriptionCtrl_Loaded;
        }

        private void WindowsStoreSubcriptionCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            //Setup Product  
            if(Protector.Instance.IsProtectProduct(Protector.ProtectProduct.CloudManager))
            {
                // Only one of the two advertising panels is visible at a time, chosen by whether
                // the protected product is the cloud manager.
                AdvertisingCloudManager.Visibility = Visibility.Visible;
                Advertising.Visibility = Visibility.Hidden;
            }
            else
            {
                AdvertisingCloudManager.Visibility = Visibility.Hidden;
                Advertising.Visibility = Visibility.Visible;
            }

            // Resetting here means each load starts with no committed choice.
            SubscriptionState = eSubscriptionState.Canceled;

            // This applies the same highlight as ClickLeft: the left button gets GreenAlpha02 and
            // the left selection image shows.
            BtnLeft.ColorDefault = Core.Colors.GreenAlpha02;
            BtnRight.ColorDefault = Core.Colors.GreenAlpha00;
            ImageLeft.Visibility = Visibility.Visible;
            ImageRight.Visibility = Visibility.Collapsed;

            if (Mode == eWindowsStoreSubscriptionCtrlMode.LifetimeYear)
            {
                SubscriptionStateCurrent = eSubscriptionState.Lifetime;

                Protector.License year = CurrentProduct.Year;
                Protector.License lifetime = CurrentProduct.Lifetime;

                // The big text carries the current price. Small text 1 shows the base price struck
                // through only when the license is on sale, and is empty otherwise.
                tbLeftBig.Text = lifetime.Price;
                tbLeftSmall1.Text = "";
                tbLeftSmall2.Text = Properties.Resources.perLifetime;
                if (lifetime.IsOnSale)
                {
                    tbLeftSmall1.TextDecorations = TextDecorations.Strikethrough;
                    tbLeftSmall1.Text = lifetime.BasePrice;
                }

                tbRightBig.Text = year.Price;
                tbRightSmall1.Text = "";
                tbRightSmall2.Text = Properties.Resources.perYear;
                if (year.IsOnSale)
                {
                    tbRightSmall1.TextDecorations = TextDecorations.Strikethrough;
                    tbRightSmall1.Text = year.BasePrice;
                }
            }
            else //YearMonth
            {
                SubscriptionStateCurrent = eSubscriptionState.Year;

                Protector.License year = CurrentProduct.Year;
                Protector.License month = CurrentProduct.Month;

                tbLeftBig.Text = year.Price;
                tbLeftSmall1.Text = "";
                tbLeftSmall2.Text = Properties.Resources.perYear;
                if (year.IsOnSale)
                {
                    tbLeftSmall1.TextDecorations = TextDecorations.Strikethrough;
                    tbLeftSmall1.Text = year.BasePrice;
                }

                // With no monthly license the right-side texts keep their previous content, while
                // ClickRight still sets the pending choice to Month.
                if (month != null)
                {
                    tbRightBig.Text = month.Price;
                    tbRightSmall1.Text = "";
                    tbRightSmall2.Text = Properties.Resources.perMonth;
                    if (month.IsOnSale)
                    {
                        tbRightSmall1.TextDecorations = TextDecorations.Strikethrough;
                        tbRightSmall1.Text = month.BasePrice;
                    }
                }
            }
        }

        private void EasyColorBtn_Click(object sender, RoutedEventArgs e)
        {
            // Commits the pending choice; without this click SubscriptionState stays Canceled.
            SubscriptionState = SubscriptionStateCurrent;
            this.Visibility = Visibility.Hidden;
        }

        private void ClickLeft(object sender, RoutedEventArgs e)
        {
            SubscriptionStateCurrent = eSubscriptionState.Year; 
            BtnLeft.ColorDefault = Core.Colors.GreenAlpha02;
            BtnRight.ColorDefault = Core.Colors.GreenAlpha00;
            ImageLeft.Visibility = Visibility.Visible;
            ImageRight.Visibility = Visibility.Collapsed;

            // Maps the left slot to the license it shows: Lifetime in LifetimeYear mode and Year
            // otherwise. For example, in YearMonth mode, clicking left and then confirming gives a
            // SubscriptionState of Year.
            if (Mode == eWindowsStoreSubscriptionCtrlMode.LifetimeYear)
                SubscriptionStateCurrent = eSubscriptionState.Lifetime;
            else
                SubscriptionStateCurrent = eSubscriptionState.Year;

        }
        private void ClickRight(object sender, RoutedEventArgs e)
        {
            SubscriptionStateCurrent = eSubscriptionState.Month;
            BtnLeft.ColorDefault = Core.Colors.GreenAlpha00;
            BtnRight.ColorDefault = Core.Colors.GreenAlpha02;
            ImageLeft.Visibility = Visibility.Collapsed;
            ImageRight.Visibility = Visibility.Visible;

            // Maps the right slot the same way: Year in LifetimeYear mode and Month in YearMonth
            // mode.
            if (Mode == eWindowsStoreSubscriptionCtrlMode.LifetimeYear)
                SubscriptionStateCurrent = eSubscriptionState.Year;
            else
                SubscriptionStateCurrent = eSubscriptionState.Month;
        }
    }
}
