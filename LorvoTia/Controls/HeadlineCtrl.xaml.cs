/*
 * Builds the main window's top bar: a draggable title strip with logo, version, machine name and
 * buttons for upgrading, info, minimizing and closing, plus a sale banner. On Loaded the control
 * loads its images from the resources directory, then calls CheckIfUnlocked. That either switches
 * to the unlocked look or, when the protector reports a sale, starts ShowAndFillSaleControl. The
 * banner method fetches a JSON promo setting over the shared static HttpClient, deserializes it
 * into the Promo model classes, picks text for the current UI language with Promo's helpers and
 * applies the server's colors and icon. The window-size toggle keeps its restore values in
 * origHeight and origWidth between double clicks.
 */
using Newtonsoft.Json;
using PCInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorvoTia.Core;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using LorvoTia.helpers;
using static LorvoTia.Controls.Promo;

namespace LorvoTia.Controls
{
    /// <summary>
    /// Interaction logic for HeadlineCtrl.xaml
    /// </summary>
    public partial class HeadlineCtrl : UserControl
    {
        /// <summary>
        /// Height and width before the last double-click enlarge; 0 means not enlarged, so the next
        /// double click enlarges instead of restoring.
        /// </summary>
        double origHeight;
        double origWidth;
        /// <summary>
        /// Created on Loaded and reused by the PC info dialog, so that button relies on Loaded
        /// having run first.
        /// </summary>
        private PCInfoBase _pcInfoBase;

        #region View Model

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so Title is null until set from XAML or code.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(HeadlineCtrl));

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register("BackgroundColor", typeof(Color), typeof(HeadlineCtrl));

        /// <summary>
        /// Read-only pass-through to the SmartToolsMenuCtrl element, so outside code can reach the
        /// menu.
        /// </summary>
        public SmartToolsMenu SmartToolsMenu { get => SmartToolsMenuCtrl; }

        #endregion

        public HeadlineCtrl()
        {
            Logger.Instance.Debug("HeadlineCtrl");

            // Binding to itself lets the XAML bind straight to Title and BackgroundColor; the
            // color is set before InitializeComponent so the bindings it creates find the value
            // already there.
            DataContext = this;
            BackgroundColor = Core.Colors.BlueDark;

            InitializeComponent();
            // Images and PC info wait for Loaded; the size handler only logs the first real
            // render.
            Loaded += HeadlineCtrl_Loaded;
            SizeChanged += HeadlineCtrl_SizeChanged;
        }

        void HeadlineCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first size change with any nonzero dimension is logged, then the handler
            // unsubscribes itself, so later resizes do nothing here.
            if (e.NewSize.Width > 0 || e.NewSize.Height > 0)
            {
                Logger.Instance.Debug("Rendered: " + sender.GetType().Name);

                // Only run Init once
                this.SizeChanged -= HeadlineCtrl_SizeChanged;
            }
        }

        void HeadlineCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Instance.Debug("HeadlineCtrl_Loaded");
            // Every image is read from a file in Globals.AbsoluteResourcesDirectory;
            // CheckIfUnlocked runs after this and may replace the logo with the pro logo, so this
            // order matters.
            ImgLogo.Source = ResourceImage("Logo.png");
            BtnPro.ImgSrc = ResourceImage("BtnPro.png");
            BtnInfo.ImgSrc = ResourceImage("btnInfo.png");
            BtnMinimize.ImgSrc = ResourceImage("btnMinimize.png");
            BtnClose.ImgSrc = ResourceImage("btnCloseApp.png");
            // The banner's close button shares the same image object as the app close button.
            SaleCloseBtn.ImgSrc = BtnClose.ImgSrc;

            CheckIfUnlocked();

            LblVersion.Text = Globals.MainExeVersion;

            _pcInfoBase = new PCInfoBase();
            LblPCInfo.Text = _pcInfoBase.Name;
        }

        #region ButtonsEtc... TopBar HideOrShowButtonTop

        /// <summary>
        /// Pressing the left button anywhere on the bar drags the main window; DragMove needs the
        /// left button to be down, hence the check.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                ((App)Application.Current).MainWindow.DragMove();
            }
        }

        /// <summary>
        /// Toggles between filling the work area and the saved size. Example: a window 600 high on
        /// a work area 1040 high with MaxHeight 900 is moved to the top and set to min(900, 1040) =
        /// 900, storing 600; the next double click sets 600 back and clears the store.
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (origHeight == 0.0)
            {
                origHeight = Application.Current.MainWindow.Height;
                Application.Current.MainWindow.Top = SystemParameters.WorkArea.Top;
                Application.Current.MainWindow.Height = Math.Min(Application.Current.MainWindow.MaxHeight, SystemParameters.WorkArea.Height);
            }
            else
            {
                Application.Current.MainWindow.Height = origHeight;
                origHeight = 0;
            }

            // Width follows the same scheme as height, using the work area's left edge and
            // MaxWidth.
            if (origWidth == 0.0)
            {
                origWidth = Application.Current.MainWindow.Width;
                Application.Current.MainWindow.Left = SystemParameters.WorkArea.Left;
                Application.Current.MainWindow.Width = Math.Min(Application.Current.MainWindow.MaxWidth, SystemParameters.WorkArea.Width);
            }
            else
            {
                Application.Current.MainWindow.Width = origWidth;
                origWidth = 0;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        private void BtnPro_Click(object sender, RoutedEventArgs e)
        {
            // While the unlock flow runs the main window's Tag is "modal" and the cursor is the
            // wait cursor; both are reset at the end.
            Application.Current.MainWindow.Tag = "modal";

            Cursor origCursor = Application.Current.MainWindow.Cursor;
            Application.Current.MainWindow.Cursor = Cursors.Wait;

            // Unlock is called synchronously under the wait cursor; on success a firework plays
            // and UnlockableWindow refreshes its own state.
            if (SmartProtect.Protector.Instance.Unlock())
            {
                Core.Firework.Fire(false);
                UnlockableWindow.CheckIfUnlocked();
            }

            // Runs even when Unlock fails, so a sale banner can still be shown or refreshed.
            CheckIfUnlocked();

            Application.Current.MainWindow.Cursor = origCursor;

            Application.Current.MainWindow.Tag = "";
        }

        /// <summary>
        /// Called from Loaded and after each unlock attempt. Unlocked state swaps in the pro logo
        /// and hides the buy button and banner; otherwise a sale starts the asynchronous banner
        /// load; when neither holds nothing changes.
        /// </summary>
        public void CheckIfUnlocked()
        {
            Logger.Instance.Debug("HeadlineCtrl_CheckIfUnlocked");

            if (SmartProtect.Protector.Instance.State == SmartProtect.Protector.eProtectState.Unlocked)
            {
                ImgLogo.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "LogoPro.png")));
                BtnPro.Visibility = Visibility.Hidden;
                SaleGrid.Visibility = Visibility.Collapsed; // no discount on what is bought
            }
            else if(SmartProtect.Protector.Instance.IsOnSale)
            {
                // Is on sale!
                ShowAndFillSaleControl(SmartProtect.Protector.Instance.DiscountPercentage);
            }

            Logger.Instance.Debug("HeadlineCtrl_CheckIfUnlocked done");
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            // The dialog takes the main window's title as its own.
            Dialogs.ShowModal(new Controls.InfoCtrl(), Application.Current.MainWindow.Title, 0.8, 0.8, true);
        }

        private void BtnPCInfo_Click(object sender, RoutedEventArgs e)
        {
            // Passes the PCInfoBase from Loaded, so the dialog describes the same machine as the
            // label.
            Dialogs.ShowModal(new PCInfo.Controls.PCInfoCtrl(_pcInfoBase), _pcInfoBase.Name, 0.8, 0.8, true);
        }

        private void BtnPCInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover turns the machine-name label yellow; leaving restores BackgroundBright.
            LblPCInfo.Foreground = Brushs.Yellow;
        }

        private void BtnPCInfo_MouseLeave(object sender, MouseEventArgs e)
        {
            LblPCInfo.Foreground = Brushs.BackgroundBright;
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }
        
        // Promotion discount banner on top of the main window
        public async void ShowAndFillSaleControl(float discount)
        {
            // Being async void, callers cannot await this, so every failure, from the download,
            // parsing or a bad icon URI, is caught here and only hides the banner; after the await
            // the code resumes on the UI thread, which allows the element updates below.
            try
            {
                // Always hide first
                SaleGrid.Visibility = Visibility.Collapsed;

                // GetStringAsync throws on a non-success status code, which ends in the catch.
                string json = await _httpClient.GetStringAsync("https://login.vendor.example/api/setting/probanner_msstore");

                PromoResponse response =
                    JsonConvert.DeserializeObject<PromoResponse>(json);

                // A JSON body of null deserializes to null; the banner then stays hidden.
                if (response == null)
                    return;

                // True only when the apps list holds an entry for this application name with promo
                // theme "banner_theme", both compared case-insensitively; a missing apps list
                // yields null, which == true turns into false.
                bool isOnPromo =
                    response.Apps?.Any(a =>
                        string.Equals(a.AppName, "Ellemex TuneItUp", StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(a.PromoTheme, "banner_theme", StringComparison.OrdinalIgnoreCase)) == true;

                // The ForceSale command-line switch skips both the app check and the theme check.
                if (!Globals.CommandLineArgs.ForceSale && (!isOnPromo || response.BannerTheme == null))
                    return;

                // Today we currently don't have a different discount percentage for different markets, we use the value from Protector

                string langKey = GetLanguageKey();

                // Null when the server sent no strings or the chosen fallback entry is itself
                // null; either way no banner.
                PromoStrings strings =
                    GetBestMatchingStrings(response, langKey);

                if (strings == null)
                    return;

                // The discount is rounded to a whole number in the UI culture, e.g. 12.4 gives
                // "12%".
                string discountString =
                    discount.ToString("0", System.Globalization.CultureInfo.CurrentUICulture) + "%";

                // The [DISCOUNT] placeholder is replaced, so "Save [DISCOUNT] now" becomes "Save
                // 12% now"; missing text gives an empty line.
                string promo = (strings.PromotionText ?? "")
                    .Replace("[DISCOUNT]", discountString);


                // Missing or unparsable theme colors turn into Transparent via ToColor rather than
                // throwing.
                SaleGrid.Visibility = Visibility.Visible;
                SaleBackground.Background = ToBrush(response.BannerTheme.BannerBg);
                SaleText.Foreground = ToBrush(response.BannerTheme.BannerTextColor);
                SaleText.Text = promo;

                SaleBtn.ColorDefault = ToColor(response.BannerTheme.GetButtonBg);
                SaleBtn.ColorHover = ToColor(response.BannerTheme.GetButtonHoverBg);
                SaleBtnText.Foreground = ToBrush(response.BannerTheme.GetTextColor);
                SaleBtnText.Content = strings.ButtonText ?? "";

                // LeftIcon must be an absolute URI, otherwise the Uri constructor throws and the
                // catch hides the banner; with no icon the previous Source stays.
                if (!string.IsNullOrWhiteSpace(response.BannerTheme.LeftIcon))
                {
                    SaleIcon.Source = new BitmapImage(new Uri(response.BannerTheme.LeftIcon));
                }
            }
            catch (Exception ex)
            {
                SaleGrid.Visibility = Visibility.Collapsed; // fail silent

                Logger.Instance.Exception(ex, "Error loading promo banner", false, false);
            }
        }

        /// <summary>
        /// Uri(string) rejects relative paths, so this relies on AbsoluteResourcesDirectory being
        /// absolute.
        /// </summary>
        private static BitmapImage ResourceImage(string fileName)
        {
            return new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, fileName)));
        }
    }

    /// <summary>
    /// Sale banner: language choice and model of the promo server's answer
    /// </summary>
    public static class Promo
    {
        // --------------------------------------------------
        // Helpers
        // --------------------------------------------------

        internal static string GetLanguageKey()
        {
            // Builds a key like "de_AT" from the UI language and the current region; they come
            // from different sources, so an English UI with a German region gives "en_DE".
            string lang = System.Globalization.CultureInfo.CurrentUICulture
                .TwoLetterISOLanguageName
                .ToLowerInvariant();

            string region;
            try
            {
                // If reading the region throws, "US" is used instead.
                region = System.Globalization.RegionInfo.CurrentRegion
                    .TwoLetterISORegionName
                    .ToUpperInvariant();
            }
            catch
            {
                region = "US";
            }

            return lang + "_" + region;
        }

        /// <summary>
        /// Falls back in four steps: exact key, any region of the same language, "en_US", then the
        /// first entry. Example: key "fr_CA" with entries "fr_FR" and "en_US" returns fr_FR; key
        /// "ja_JP" with only "de_DE" returns de_DE.
        /// </summary>
        internal static PromoStrings GetBestMatchingStrings(
            PromoResponse response,
            string langKey)
        {
            if (response.Strings == null || response.Strings.Count == 0)
                return null;

            // 1) exact lang_REGION
            if (response.Strings.TryGetValue(langKey, out var exact) && exact != null)
                return exact;

            // Keeping the underscore stops "en_" from matching keys that merely start with the
            // letters "en".
            string langPrefix = langKey.Split('_')[0] + "_";

            // Takes the first non-null match in dictionary enumeration order, which Dictionary
            // does not define, so with several regions of one language the pick is unspecified.
            PromoStrings anyRegion =
                response.Strings
                    .Where(kv => kv.Key.StartsWith(langPrefix, StringComparison.OrdinalIgnoreCase))
                    .Select(kv => kv.Value)
                    .FirstOrDefault(v => v != null);

            if (anyRegion != null)
                return anyRegion;

            if (response.Strings.TryGetValue("en_US", out var en) && en != null)
                return en;

            // Last resort: whichever entry comes first, possibly null.
            return response.Strings.Values.FirstOrDefault();
        }

        /// <summary>
        /// Accepts anything ColorConverter parses, such as "#FF8800", "#80FF8800" or named colors;
        /// empty or unparsable input gives Transparent.
        /// </summary>
        internal static Color ToColor(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return System.Windows.Media.Colors.Transparent;

            try
            {
                return (Color)ColorConverter.ConvertFromString(hex);
            }
            catch
            {
                return System.Windows.Media.Colors.Transparent;
            }
        }

        internal static SolidColorBrush ToBrush(string hex)
        {
            return new SolidColorBrush(ToColor(hex));
        }

        #region Model (PascalCase CLR, snake_case JSON)

        /// <summary>
        /// Top-level promo answer; JSON keys map through JsonProperty and absent fields stay null.
        /// </summary>
        public class PromoResponse
        {
            [JsonProperty("strings")]
            public Dictionary<string, PromoStrings> Strings { get; set; }

            [JsonProperty("apps")]
            public List<PromoApp> Apps { get; set; }

            [JsonProperty("banner_theme")]
            public BannerTheme BannerTheme { get; set; }

            [JsonProperty("dialog_theme")]
            public DialogTheme DialogTheme { get; set; }
        }

        public class PromoStrings
        {
            [JsonProperty("button_text")]
            public string ButtonText { get; set; }

            [JsonProperty("promotion_text")]
            public string PromotionText { get; set; }
        }

        public class PromoApp
        {
            [JsonProperty("app_name")]
            public string AppName { get; set; }

            [JsonProperty("promo_theme")]
            public string PromoTheme { get; set; }
        }

        public class BannerTheme
        {
            [JsonProperty("banner_bg")]
            public string BannerBg { get; set; }

            [JsonProperty("banner_text_color")]
            public string BannerTextColor { get; set; }

            [JsonProperty("get_button_bg")]
            public string GetButtonBg { get; set; }

            /// <summary>
            /// The JSON key has no underscore before "bg".
            /// </summary>
            [JsonProperty("get_button_hoverbg")]
            public string GetButtonHoverBg { get; set; }

            [JsonProperty("get_text_color")]
            public string GetTextColor { get; set; }

            [JsonProperty("left_icon")]
            public string LeftIcon { get; set; }
        }

        public class DialogTheme
        {
            [JsonProperty("dialog_bg")]
            public string DialogBg { get; set; }

            [JsonProperty("get_button_bg")]
            public string GetButtonBg { get; set; }

            [JsonProperty("get_button_hoverbg")]
            public string GetButtonHoverBg { get; set; }

            [JsonProperty("get_text_color")]
            public string GetTextColor { get; set; }
        }

        #endregion
    }

    public partial class HeadlineCtrl
    {
        /// <summary>
        /// Hides the banner only until CheckIfUnlocked runs again while a sale is on.
        /// </summary>
        private void SaleCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            SaleGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// One client shared by all instances and reused for every banner request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
    }

    #endregion
}
