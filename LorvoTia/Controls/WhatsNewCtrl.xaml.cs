using LorvoTia.Core;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Properties;
using SmartProtect;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace LorvoTia.Controls
{
    /// <summary>
    /// Shows a "What's new" overlay after an update.
    /// The overlay reads its content from the working directory:
    /// 
    ///      News\&lt;major.minor.build&gt;\&lt;culture&gt;.json   (e.g. de-DE.json or de.json)
    ///      News\&lt;major.minor.build&gt;\screenshot_&lt;culture&gt;.png or screenshot.png
    /// </summary>
    public partial class WhatsNewCtrl : UserControl
    {
        /// <summary>
        /// Creates the overlay for the current version, or null when there is nothing to show
        /// (no content files for this release, or already seen).
        /// </summary>
        public static WhatsNewCtrl TryCreate()
        {
            // ShouldShow only answers yes or no. The content is loaded again below to get the data
            // and the screenshot path.
            if (!WhatsNewHelper.ShouldShow())
                return null;

            var content = WhatsNewHelper.TryLoad();

            if (content == null)
                return null;

            // Mark it as seen right away.
            WhatsNewHelper.MarkAsShown();

            return new WhatsNewCtrl(content.Value.Data, content.Value.ImagePath);
        }

        private WhatsNewCtrl(WhatsNewData data, string screenshotPath)
        {
            InitializeComponent();

            TxtHeadline.Text = data.Headline;
            // Features is null when the JSON has no such entry, and the list then stays empty. The
            // headline is never empty here because TryLoad rejects that.
            if (data.Features != null)
                FeatureList.ItemsSource = data.Features;

            // Checked again because the file may be gone since TryLoad looked for it.
            if (!string.IsNullOrEmpty(screenshotPath) && File.Exists(screenshotPath))
            {
                BitmapImage bmp = new BitmapImage();

                bmp.BeginInit();
                bmp.UriSource = new Uri(screenshotPath, UriKind.Absolute);
                bmp.CacheOption = BitmapCacheOption.OnLoad;   // frees the file so it can be replaced
                bmp.EndInit();

                // A frozen bitmap cannot change and may be used from other threads.
                bmp.Freeze();

                ImgScreenshot.Source = bmp;
            }

            // The upgrade button is only offered while the product is still locked.
            if (Protector.Instance.State == Protector.eProtectState.Locked)
                BtnUpgrade.Visibility = Visibility.Visible;
            else
            {
                BtnUpgrade.Visibility = Visibility.Collapsed;
                // With the upgrade button gone, Start takes both columns.
                Grid.SetColumnSpan(BtnStart, 2);
            }
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        private void BtnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            Window main = Application.Current.MainWindow;

            // While Tag is "modal", MainWindow darkens itself when it loses activation to the
            // unlock UI.
            main.Tag = "modal";

            Cursor oldCursor = main.Cursor;
            main.Cursor = Cursors.Wait;

            if (Protector.Instance.Unlock())
            {
                LorvoTia.Core.Firework.Fire(false);

                UnlockableWindow.CheckIfUnlocked();
            }

            main.Cursor = oldCursor;
            main.Tag = "";

            // The overlay closes whether or not the unlock succeeded.
            this.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Content of one language file.
    /// </summary>
    public class WhatsNewData
    {
        public string Headline { get; set; }

        public List<string> Features { get; set; }
    }

    /// <summary>
    /// Decides whether the overlay has to be shown and picks the language for it.
    /// </summary>
    public static class WhatsNewHelper
    {
        // the folder that holds News\ and the running version (a test sets its own)
        internal static string WorkingDirectory = Globals.WorkingDirectory;
        internal static string ExeVersion = Globals.MainExeVersion;

        /// <summary>
        /// The content files of the running version, or null when there is no content for it.
        /// </summary>
        public static (WhatsNewData Data, string ImagePath)? TryLoad()
        {
            try
            {
                string version = GetShortVersion(ExeVersion);

                if (version == null)
                    return null;

                string dir = Path.Combine(WorkingDirectory, "News", version);

                if (!Directory.Exists(dir))
                    return null;

                // For example, "de-DE" gives Name "de-DE" and TwoLetterISOLanguageName "de".
                CultureInfo culture = CultureInfo.CurrentUICulture;
                string file;

                // exact language tag first ("de-DE"), then the language only ("de")
                file = Path.Combine(dir, culture.Name + ".json");
                if (!File.Exists(file))
                    file = Path.Combine(dir, culture.TwoLetterISOLanguageName + ".json");

                if (!File.Exists(file))
                    return null;

                // JSON properties that are missing stay null.
                WhatsNewData data = JsonConvert.DeserializeObject<WhatsNewData>(File.ReadAllText(file, Encoding.UTF8));

                // A file without a headline counts as no content.
                if (data == null || string.IsNullOrEmpty(data.Headline))
                    return null;

                // screenshot_de-DE.png, screenshot_de.png, screenshot.png
                string image = Path.Combine(dir, "screenshot_" + culture.Name + ".png");
                if (!File.Exists(image))
                    image = Path.Combine(dir, "screenshot_" + culture.TwoLetterISOLanguageName + ".png");
                if (!File.Exists(image))
                    image = Path.Combine(dir, "screenshot.png");
                if (!File.Exists(image))
                    image = null;

                return (data, image);
            }
            catch (Exception e)
            {
                // Any IO or JSON error counts as no content. It is logged and null is returned.
                Logger.Instance.Exception(e, "WhatsNewHelper.TryLoad", false, false);
            }

            return null;
        }

        /// <summary>
        /// True when the overlay has to come up: there are content files for the running version
        /// and nobody has seen them yet.
        /// </summary>
        public static bool ShouldShow()
        {
            string version = GetShortVersion(ExeVersion);

            if (version == null)
                return false;

            // Already looked at this release -> keep quiet.
            if (AppSettings.GetSetting("whatsNewVersion", "") == version)
                return false;

            // A version is only marked as seen after its content has loaded. A release whose News
            // files arrive later is still shown.
            return TryLoad() != null;
        }

        /// <summary>
        /// Remembers the current version so the overlay only comes up once.
        /// </summary>
        public static void MarkAsShown()
        {
            // Called only after TryCreate has loaded content.
            string version = GetShortVersion(ExeVersion);

            if (version != null)
                AppSettings.SetSetting("whatsNewVersion", version);
        }

        /// <returns>major.minor.build without any revision part</returns>
        private static string GetShortVersion(string fullVersion)
        {
            if (string.IsNullOrEmpty(fullVersion))
                return null;

            string[] parts = fullVersion.Split('.');

            if (parts.Length >= 3)
                return parts[0] + "." + parts[1] + "." + parts[2];

            return fullVersion;
        }
    }
}
