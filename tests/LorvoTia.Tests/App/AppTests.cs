/*
 * Exercises four startup helpers: the command-line parser, the What's New loader with its
 * once-per-version flag, the choice of promotion strings by language key, and the updater against
 * an HTTP listener on a free loopback port. The tests change process-wide state: CurrentUICulture,
 * WhatsNewHelper's static WorkingDirectory and ExeVersion, and the app settings; the culture is
 * put back in finally blocks. The updater's server must answer two requests in order: first the
 * update check, then the download of the URI that check returned.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using LorvoTia.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.helpers;
using Newtonsoft.Json;
using Xunit;

namespace LorvoTia.Tests.App
{
    [Collection("AppSettings")] // both write ConfigurationManager.AppSettings, which is not safe for two writers
    public class AppTests
    {
        [Fact]
        public void CommandLine_SwitchesAndValues()
        {
            // The first element is the program path; switch names match regardless of case
            // ("/resy" sets ResY), and values follow '='.
            CommandlineArgs args = Globals.ParseCommandLine(new[] { "LorvoTia.exe", "/ResX=1024", "/resy=768", "/ForceRes", "/Language=de-DE", "/ForceSale", "/NoCheckForUpdate", "/DPIScalingFactor=1.5" });
            Assert.Equal(1024u, args.ResX);
            Assert.Equal(768u, args.ResY);
            Assert.True(args.ForceRes);
            Assert.Equal("de-DE", args.Language);
            // Only /ForceSale is passed, yet ForceFree and ForceUWP are expected on too.
            Assert.True(args.ForceSale && args.ForceFree && args.ForceUWP);
            Assert.True(args.NoCheckForUpdate);
            Assert.Equal(1.5, args.DPIScalingFactor);
            Assert.False(args.ResetWelcome || args.ResetNews || args.DebugLog);

            // a value that is no number leaves the size unset
            args = Globals.ParseCommandLine(new[] { "LorvoTia.exe", "/ResX=wide", "/ResY" });
            // "/ResY" without '=' has no value, so ResY also stays 0 and the parse does not throw.
            Assert.Equal(0u, args.ResX);
            Assert.Equal(0u, args.ResY);
            // Each call gives a fresh result: ForceFree from the first parse does not carry over.
            Assert.False(args.ForceFree);
        }

        [Fact]
        public void WhatsNew_PicksTheCultureFileOfTheRunningVersionOnce()
        {
            string dir = TestEnvironment.NewFolder();
            string news = Path.Combine(dir, "News", "4.1.0");
            Directory.CreateDirectory(news);
            // de-DE.json is the exact culture file, de.json the language fallback,
            // screenshot_de.png the image, and fr.json lacks a Headline.
            File.WriteAllText(Path.Combine(news, "de-DE.json"), "{\"Headline\":\"Neu (DE)\",\"Features\":[\"a\"]}");
            File.WriteAllText(Path.Combine(news, "de.json"), "{\"Headline\":\"Neu\"}");
            File.WriteAllText(Path.Combine(news, "screenshot_de.png"), "");
            File.WriteAllText(Path.Combine(news, "fr.json"), "{\"Features\":[\"no headline\"]}");
            WhatsNewHelper.WorkingDirectory = dir;
            WhatsNewHelper.ExeVersion = "4.1.0.17";
            // Saved so the finally block can restore it; a culture set here stays in effect for
            // later code on this thread.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                // For de-DE the exact file wins over de.json, and the image is found by the
                // two-letter language name.
                var exact = WhatsNewHelper.TryLoad().Value;
                Assert.Equal("Neu (DE)", exact.Data.Headline);
                Assert.Equal(Path.Combine(news, "screenshot_de.png"), exact.ImagePath);

                // There is no de-AT file, so de.json is used.
                CultureInfo.CurrentUICulture = new CultureInfo("de-AT");
                Assert.Equal("Neu", WhatsNewHelper.TryLoad().Value.Data.Headline);

                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                // fr.json exists but has no Headline, which alone makes TryLoad give null.
                Assert.Null(WhatsNewHelper.TryLoad());
                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                Assert.Null(WhatsNewHelper.TryLoad());

                // 4.2.0 has no News folder, so there is nothing to show even for de-DE.
                WhatsNewHelper.ExeVersion = "4.2.0.1";
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                Assert.False(WhatsNewHelper.ShouldShow());

                WhatsNewHelper.ExeVersion = "4.1.0.17";
                // With the stored version cleared the 4.1.0 news is due; once MarkAsShown stores
                // "4.1.0", ShouldShow turns false.
                AppSettings.SetSetting("whatsNewVersion", "");
                Assert.True(WhatsNewHelper.ShouldShow());
                WhatsNewHelper.MarkAsShown();
                Assert.Equal("4.1.0", AppSettings.GetSetting("whatsNewVersion"));
                Assert.False(WhatsNewHelper.ShouldShow());
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void Promo_ChoosesTheStringsOfTheLanguage()
        {
            // Keys join language and region with '_'; de_AT sets only button_text, en_US sets both
            // texts.
            var response = JsonConvert.DeserializeObject<Promo.PromoResponse>(
                "{\"strings\":{\"en_US\":{\"button_text\":\"Get\",\"promotion_text\":\"[DISCOUNT] off\"}," +
                "\"de_AT\":{\"button_text\":\"Holen (AT)\"},\"de_DE\":{\"button_text\":\"Holen\"}}}");

            Assert.Equal("Holen", Promo.GetBestMatchingStrings(response, "de_DE").ButtonText);
            // There is no de_CH entry; an entry of the same language, here de_AT, is expected
            // rather than en_US.
            Assert.Equal("Holen (AT)", Promo.GetBestMatchingStrings(response, "de_CH").ButtonText);
            // No fr entry exists, so en_US is used, its [DISCOUNT] placeholder left as is.
            Assert.Equal("[DISCOUNT] off", Promo.GetBestMatchingStrings(response, "fr_FR").PromotionText);
            response.Strings.Remove("en_US");
            // Without en_US some entry is still returned; only an empty map gives null.
            Assert.NotNull(Promo.GetBestMatchingStrings(response, "fr_FR"));
            response.Strings.Clear();
            Assert.Null(Promo.GetBestMatchingStrings(response, "de_DE"));

            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                Assert.StartsWith("de_", Promo.GetLanguageKey());
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public async Task Updater_AsksTheServerAndDownloadsTheAnsweredUri()
        {
            // Port 0 lets the system pick a free port; the TCP listener is stopped at once so the
            // HttpListener can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            using HttpListener server = new HttpListener();
            server.Prefixes.Add(prefix);
            server.Start();

            // ConfigurationManager.AppSettings is read-only outside the app.config
            NameValueCollection settings = ConfigurationManager.AppSettings;
            // Clears the non-public IsReadOnly flag so UpdateURL can be set; the change holds for
            // the whole process.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings["UpdateURL"] = prefix + "update";

            string query = null;
            Task serving = Task.Run(async () =>
            {
                HttpListenerContext context = await server.GetContextAsync();
                query = context.Request.Url.Query;
                await Answer(context, "{\"Version\":\"9.0.0.0\",\"Uri\":\"" + prefix + "setup.exe\"}");
                await Answer(await server.GetContextAsync(), "setup");
            });

            Assert.True(await Updater.Instance.IsUpdateAvailableCheckAsync());
            Assert.Equal("?program=TuneItUp&program_version=" + Globals.MainExeVersion, query);
            Assert.True(Updater.Instance.IsUpdateAvailable);

            // Turns the DownloadComplete event into an awaitable task; TrySetResult ignores any
            // later raise.
            var completed = new TaskCompletionSource<AsyncCompletedEventArgs>();
            Updater.Instance.DownloadComplete += (s, e) => completed.TrySetResult(e);
            await Updater.Instance.StartDownload();
            Assert.Null((await completed.Task).Error);
            await serving;

            // The download is saved in the temp folder as PatchID plus version plus ".exe" and
            // deleted so a later run starts without it.
            string downloaded = Path.GetTempPath() + AppSettings.PatchID + Globals.MainExeVersion + ".exe";
            Assert.Equal("setup", File.ReadAllText(downloaded));
            File.Delete(downloaded);
        }

        /// <summary>
        /// ContentLength64 is set before the body is written; Close sends the response.
        /// </summary>
        private static async Task Answer(HttpListenerContext context, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.ContentLength64 = body.Length;
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }
}
