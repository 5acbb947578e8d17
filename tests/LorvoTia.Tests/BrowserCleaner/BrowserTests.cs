/*
 * Runs the Chrome, Firefox, Edge and Flash cleaners against fixtures in a fresh temp folder: small
 * SQLite databases with known row counts and dummy cache files. Each browser gets both app-data
 * roots pointed at that folder; Check counts the items per category and returns their total, and
 * Clean removes them, after which the databases and files are read back. The expected totals are
 * sums of the fixture rows and files each browser should count.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using BrowserCleaner.Browsers;
using LorvoTia.Core.Helpers;
using Xunit;
using Res = BrowserCleaner.Properties.Resources;

namespace LorvoTia.Tests.BrowserCleaner
{
    // The browsers read their data below a temp profile root; the Windows paths they name (with '\') are single folder
    // or file names here, so the fixtures are created under the same names.
    public class BrowserTests
    {
        private readonly string root = TestEnvironment.NewFolder();
        /// <summary>
        /// The GUID keeps each report name unique, so one test's report lines never appear in
        /// another's.
        /// </summary>
        private readonly Report report = Report.GetReport("BrowserTests" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Both roots point at the temp folder, so every path the browser builds lands inside the
        /// fixtures.
        /// </summary>
        private T Profile<T>() where T : Browser, new()
        {
            return new T { RoamingAppData = root, LocalAppData = root };
        }

        /// <summary>
        /// Opening the connection creates the database file; each statement runs in its own
        /// command, and disposing the connection leaves the file free for the browser under test.
        /// </summary>
        private static void Database(string path, params string[] statements)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var connection = new SQLiteConnection($"DataSource={path}; Version=3;"))
            {
                connection.Open();
                foreach (string statement in statements)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static long Rows(string path, string table)
        {
            using (var connection = new SQLiteConnection($"DataSource={path}; Version=3;"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM " + table;
                    return (long)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// A name may hold subfolders, which are created first; each file gets the content "x".
        /// </summary>
        private static void Files(string folder, params string[] names)
        {
            foreach (string name in names)
            {
                string path = Path.Combine(folder, name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "x");
            }
        }

        private static int CountOf(Browser browser, string category)
        {
            return browser.Categories.Single(c => c.DisplayName == category).Count;
        }

        private string ChromeProfile()
        {
            // The databases and the cache sit under differently cased names, each the name Chrome
            // reads; where file names are case-sensitive these are separate folders.
            string profile = Path.Combine(root, @"google\chrome\user data\default");
            // Rows: 2 urls, 1 visit, 1 download with 1 url chain and 1 search term; then 3 cookies
            // and 2 autofill rows, plus 2 cache files, one in a subfolder.
            Database(Path.Combine(profile, "History"),
                "CREATE TABLE urls (id INTEGER)", "CREATE TABLE visits (id INTEGER)", "CREATE TABLE downloads (id INTEGER)",
                "CREATE TABLE downloads_url_chains (id INTEGER)", "CREATE TABLE keyword_search_terms (term TEXT)",
                "INSERT INTO urls VALUES (1), (2)", "INSERT INTO visits VALUES (1)", "INSERT INTO downloads VALUES (1)",
                "INSERT INTO downloads_url_chains VALUES (1)", "INSERT INTO keyword_search_terms VALUES ('a')");
            Database(Path.Combine(profile, "Cookies"), "CREATE TABLE cookies (name TEXT)", "INSERT INTO cookies VALUES ('a'), ('b'), ('c')");
            Database(Path.Combine(profile, "Web Data"), "CREATE TABLE autofill (name TEXT)", "INSERT INTO autofill VALUES ('a'), ('b')");
            Files(Path.Combine(root, @"Google\Chrome\User Data\Default\Cache"), "data_0", Path.Combine("sub", "f_000001"));
            return profile;
        }

        [Fact]
        public void Chrome_CountsEveryCategoryAndCleansThemToZero()
        {
            string profile = ChromeProfile();
            Chrome chrome = Profile<Chrome>();

            // 11 = 3 cookies + 2 cache files + 1 download + 3 form history + 2 browse history; the
            // cache count includes the file in the subfolder.
            Assert.Equal(11, chrome.Check());
            Assert.Equal(3, CountOf(chrome, Res.Cookies));
            Assert.Equal(2, CountOf(chrome, Res.Cache));
            Assert.Equal(1, CountOf(chrome, Res.DownloadHistory));
            Assert.Equal(3, CountOf(chrome, Res.FormHistory));
            Assert.Equal(2, CountOf(chrome, Res.BrowseHistory));

            // Clean reports success and brings the total to 0; the visits and url chain tables are
            // expected empty as well.
            Assert.True(chrome.Clean(report));
            Assert.Equal(0, chrome.Count);
            Assert.Equal(0, Rows(Path.Combine(profile, "History"), "visits"));
            Assert.Equal(0, Rows(Path.Combine(profile, "History"), "downloads_url_chains"));
        }

        [Fact]
        public void Chrome_ALockedDatabaseCountsNothingAndTheOtherCategoriesStillCount()
        {
            string profile = ChromeProfile();
            Chrome chrome = Profile<Chrome>();
            // Counted before the lock, so this instance still holds its 3 cookies when it cleans.
            Chrome countedBefore = Profile<Chrome>();
            Assert.Equal(11, countedBefore.Check());
            using (var locker = new SQLiteConnection($"DataSource={Path.Combine(profile, "Cookies")}; Version=3;"))
            {
                locker.Open();
                using (var command = locker.CreateCommand())
                {
                    // BEGIN EXCLUSIVE holds an exclusive lock on the Cookies file until the locker
                    // is disposed, so no other connection can read it.
                    command.CommandText = "BEGIN EXCLUSIVE";
                    command.ExecuteNonQuery();
                }

                // 8 = 11 - 3: the locked database counts as 0 cookies while the other categories
                // keep their counts.
                Assert.Equal(8, chrome.Check());
                Assert.Equal(0, CountOf(chrome, Res.Cookies));

                // the cookies counted before the lock cannot be removed: the report does not list them as removed
                Assert.True(countedBefore.Clean(report));
                var lines = TestEnvironment.ReportLines(report);
                Assert.Contains(lines, line => line.Contains(Res.Cache));
                Assert.DoesNotContain(lines, line => line.Contains(Res.Cookies));
            }
        }

        [Fact]
        public void Firefox_CountsAndCleansTheActiveCategoriesAndKeepsBookmarks()
        {
            // places holds 3 rows, and the bookmark row points at place 2.
            string profile = Path.Combine(root, @"mozilla\firefox", "Profiles", "a.default");
            Database(Path.Combine(profile, "places.sqlite"), "CREATE TABLE moz_places (id INTEGER)", "CREATE TABLE moz_bookmarks (fk INTEGER)",
                "INSERT INTO moz_places VALUES (1), (2), (3)", "INSERT INTO moz_bookmarks VALUES (2)");
            Database(Path.Combine(profile, "cookies.sqlite"), "CREATE TABLE moz_cookies (id INTEGER)", "INSERT INTO moz_cookies VALUES (1), (2)");
            Database(Path.Combine(profile, "downloads.sqlite"), "CREATE TABLE moz_downloads (id INTEGER)", "INSERT INTO moz_downloads VALUES (1)");
            Database(Path.Combine(profile, "formhistory.sqlite"), "CREATE TABLE moz_formhistory (id INTEGER)", "INSERT INTO moz_formhistory VALUES (1), (2), (3)");
            Files(Path.Combine(root, @"Mozilla\Firefox", "Profiles", "a.default", "cache2", "entries"), "A1", "B2");
            Firefox firefox = Profile<Firefox>();
            var formHistory = firefox.Categories.Single(c => c.DisplayName == Res.FormHistory);

            // Form history is switched off here and back on in finally, so later uses of the
            // category see it active.
            formHistory.IsActive = false;
            try
            {
                // 7 = 2 browse + 2 cookies + 1 download + 2 cache files; the inactive form history
                // still shows 3 per category but is left out of the total.
                Assert.Equal(7, firefox.Check());
                // 3 places less the bookmarked one gives 2.
                Assert.Equal(2, CountOf(firefox, Res.BrowseHistory));
                Assert.Equal(3, CountOf(firefox, Res.FormHistory));

                Assert.True(firefox.Clean(report));
                Assert.Equal(0, firefox.Count);
                // The bookmarked place survives the clean, and the inactive form history keeps its
                // 3 rows.
                Assert.Equal(1, Rows(Path.Combine(profile, "places.sqlite"), "moz_places"));
                Assert.Equal(3, Rows(Path.Combine(profile, "formhistory.sqlite"), "moz_formhistory"));
            }
            finally
            {
                formHistory.IsActive = true;
            }
            // Active again, the 3 uncleaned form history items count toward the total.
            Assert.Equal(3, firefox.Count);
        }

        [Fact]
        public void Edge_FiltersHistoryCacheAndCookieFilesAndCleansWhatItCounted()
        {
            Edge edge = Profile<Edge>();
            // Files sit under AC and directly in Cookies and DownloadHistory of this package
            // folder.
            string appData = Path.Combine(root, "Packages", "Microsoft.MicrosoftEdge_8wekyb3d8bbwe");
            // Ten files, of which only four are expected to count, one per category; the
            // desktop.ini files and the other look-alike paths must be skipped.
            Files(appData, @"AC\MicrosoftEdge\User\Default\History\h1.dat", @"AC\MicrosoftEdge\History\desktop.ini",
                @"AC\DownloadHistory\History\d.dat", @"AC\#!001\MicrosoftEdge\Cache\A1\c1.dat", @"AC\INetCache\CryptnetUrlCache\Cache\c2",
                @"AC\MicrosoftEdge\User\Default\Cache\c3", Path.Combine("Cookies", "a.txt"), Path.Combine("Cookies", "b.dat"),
                Path.Combine("DownloadHistory", "x.dat"), Path.Combine("DownloadHistory", "desktop.ini"));

            // Installed is expected true with nothing but these files below the root.
            Assert.True(edge.Installed);
            Assert.Equal(4, edge.Check());
            Assert.Equal(1, CountOf(edge, Res.BrowseHistory));
            Assert.Equal(1, CountOf(edge, Res.Cache));
            Assert.Equal(1, CountOf(edge, Res.Cookies));
            Assert.Equal(1, CountOf(edge, Res.DownloadHistory));

            Assert.True(edge.Clean(report));
            Assert.Equal(0, edge.Count);
            // 10 created - 4 cleaned = 6 left, so Clean removes exactly what Check counted.
            Assert.Equal(6, Directory.GetFiles(appData, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void Flash_CountsAndCleansAllButTheGlobalSettings()
        {
            Flash flash = Profile<Flash>();
            // One shared object, one per-site settings file and the global settings.sol.
            string appData = Path.Combine(root, @"macromedia\flash player");
            Files(appData, @"#SharedObjects\X\site.com\a.sol", @"macromedia.com\support\flashplayer\sys\#site.com\settings.sol",
                @"macromedia.com\support\flashplayer\sys\settings.sol");

            // 2: the shared object and the per-site settings; the global settings file is not
            // counted.
            Assert.Equal(2, flash.Check());

            Assert.True(flash.Clean(report));
            Assert.Equal(0, flash.Count);
            Assert.True(File.Exists(Path.Combine(appData, @"macromedia.com\support\flashplayer\sys\settings.sol")));
        }
    }
}
