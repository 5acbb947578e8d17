/*
 * Tests UpdaterWinget against winget output fed in through StringReaders. ReadUpgrades turns the
 * upgrade tables into products, HandleOutput and ReadDeliveryOptimization turn install output into
 * progress events, and ReadInstallerHash takes the hash from package details. xUnit makes a new
 * instance per test, so each test gets a fresh updater and fresh lists. The constructor subscribes
 * those lists to the NewProductFound and Progress events so the tests can check what was raised.
 * The settings test also works on the shared UpdateMachine and the stored SoftwareUpdates setting.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorvoTia.Core.Helpers;
using SoftwareUpdate;
using SoftwareUpdate.UpdaterEngine;
using Xunit;

namespace LorvoTia.Tests.SoftwareUpdate
{
    public class UpdaterWingetTests
    {
        /// <summary>
        /// 64 hex digits in upper case. ReadInstallerHash is expected to return it lowercased.
        /// </summary>
        private const string Hash = "3B9C5E0B1E2C3D4F5A6B7C8D9E0F1A2B3C4D5E6F7A8B9C0D1E2F3A4B5C6D7E8F";

        private readonly UpdaterWinget _winget = new UpdaterWinget();
        private readonly List<UpdateProduct> _found = new List<UpdateProduct>();
        private readonly List<IUpdater.IUpdaterProgressEventArgs> _progress = new List<IUpdater.IUpdaterProgressEventArgs>();

        public UpdaterWingetTests()
        {
            _winget.NewProductFound += (s, e) => _found.Add(e.Product);
            _winget.Progress += (s, e) => _progress.Add(e);
        }

        private bool ReadUpgrades(params string[] lines)
        {
            // Joins the lines with \n into one output stream. The second argument is false in
            // every test here.
            return _winget.ReadUpgrades(new StringReader(string.Join("\n", lines)), false);
        }

        [Fact]
        public void ReadUpgrades_ParsesBothTablesOfWingetList()
        {
            // A spinner and a progress bar come first, then the main table ending in a count line.
            // A second table follows with packages that need explicit targeting, and both tables
            // must be read.
            bool found = ReadUpgrades(
                "   - ",
                "  ██████████████▒▒▒▒▒▒▒▒▒▒▒▒▒▒▒▒  1024 KB / 2.00 MB",
                "Name                                      Id                           Version        Available     Source",
                "-----------------------------------------------------------------------------------------------------------",
                "Mozilla Firefox (x64 de)                  Mozilla.Firefox.de           120.0.1        121.0         winget",
                "Google Chrome                             Google.Chrome                < 120.0.1      121.0.2       winget",
                "Zoom                                      Zoom.Zoom                    Unknown        5.17.0        winget",
                "Spotify Music                             9NCBCSZSJRSB                 1.2.26.1187    1.2.27.474    msstore",
                "Microsoft Visual C++ 2015-2022 Redistrib… Microsoft.VCRedist.2015+.x64 14.38.33130.0  14.40.33810.0 winget",
                "5 upgrades available.",
                "",
                "The following packages have an upgrade available, but require explicit targeting for upgrade:",
                "Name    Id              Version Available Source",
                "------------------------------------------------",
                "Discord Discord.Discord 1.0.9   1.0.10    winget");

            Assert.True(found);
            // Fields with spaces inside stay whole, as do a version like "< 120.0.1", "Unknown", a
            // store Id and a name cut off with "…".
            Assert.Equal(new[] { "Mozilla.Firefox.de", "Google.Chrome", "Zoom.Zoom", "9NCBCSZSJRSB", "Microsoft.VCRedist.2015+.x64", "Discord.Discord" },
                         _found.Select(p => p.Id));
            // Rows of both tables count, 5 + 1 = 6, not the 5 the summary line gives.
            Assert.Equal(6, _winget.LastUpdatesFound);
            Assert.Equal(new[] { "Mozilla Firefox (x64 de)", "120.0.1", "121.0" }, new[] { _found[0].DisplayName, _found[0].VersionInstalled, _found[0].VersionAvailable });
            Assert.Equal(new[] { "Google Chrome", "< 120.0.1", "121.0.2" }, new[] { _found[1].DisplayName, _found[1].VersionInstalled, _found[1].VersionAvailable });
            Assert.Equal("Unknown", _found[2].VersionInstalled);
            Assert.Equal("Microsoft Visual C++ 2015-2022 Redistrib…", _found[4].DisplayName);
            // Only the progress bar line raises an event. Neither the spinner nor the table rows
            // do.
            var bar = Assert.Single(_progress);
            Assert.Equal(IUpdater.ProgressStep.SearchUpgrades, bar.Step);
            // The percentage comes from the bar's blocks, 14 filled of 30, about 46.667, not from
            // 1024 KB of 2.00 MB, which would be 50.
            Assert.Equal(14.0 / 30 * 100, bar.Progress, 3);
        }

        [Fact]
        public void ReadUpgrades_NothingListed_MeansTheUpgradeIsDone()
        {
            // False tells the caller that nothing more is listed for upgrade.
            Assert.False(ReadUpgrades("   - ", "No installed package found matching input criteria."));
            Assert.Empty(_found);
        }

        [Fact]
        public void Settings_BlacklistAndOnlineCountAreKeptPerInstalledVersion()
        {
            var machine = UpdateMachine.Instance;
            // A product can also be built straight from one row of text, here with fields set
            // apart by two spaces.
            var product = new UpdateProduct(_winget, "Test App  Test.BlacklistApp  1.0  2.0  winget");
            // SoftwareUpdates holds a count of updates, set to 3 so that blacklisting can be seen
            // to lower it to 2.
            AppSettings.SetSetting("SoftwareUpdates", "3");

            Assert.False(machine.IsOnBlacklist(product));
            machine.SetOnBlacklist(product);
            Assert.True(machine.IsOnBlacklist(product));
            Assert.Equal("2", AppSettings.GetSetting("SoftwareUpdates"));
            // A later listing of the same product at the same installed version raises no
            // NewProductFound event.
            ReadUpgrades("Name Id Version Available Source", "-----", "Test App  Test.BlacklistApp  1.0  2.0  winget");
            Assert.Empty(_found);
            // The entry is tied to the installed version, so the same Id at 1.5 is not
            // blacklisted.
            Assert.False(machine.IsOnBlacklist(new UpdateProduct(_winget, "Test App  Test.BlacklistApp  1.5  2.0  winget")));

            // The online count is kept per product in the same way, starting unset.
            Assert.False(machine.IsOnlineCounted(product));
            machine.SetOnOnlineCounted(product);
            Assert.True(machine.IsOnlineCounted(product));
        }

        [Fact]
        public void HandleOutput_ReportsDownloadThenInstall()
        {
            // The lines follow one upgrade run: found, download with a full bar, hash check,
            // install start and success.
            bool updated = _winget.HandleOutput(new StringReader(string.Join("\n",
                "Found Mozilla Firefox [Mozilla.Firefox] Version 121.0",
                "Downloading https://download.example/firefox.exe",
                "  ██████████████████████████████  56.0 MB / 56.0 MB",
                "Successfully verified installer hash",
                "Starting package install...",
                "Successfully installed"))).Result;

            Assert.True(updated);
            // Download and Install each raise one event.
            Assert.Equal(new[] { IUpdater.ProgressStep.Download, IUpdater.ProgressStep.Install }, _progress.Select(p => p.Step));
            // The full bar, 56.0 MB of 56.0 MB, gives 100 percent for the download.
            Assert.Equal(100, _progress[0].Progress);
            // This message makes HandleOutput report that nothing was updated.
            Assert.False(_winget.HandleOutput(new StringReader("No available upgrade found.")).Result);
        }

        [Fact]
        public void DeliveryOptimization_ReportsGrowingBytesAndThenOwnsTheProgress()
        {
            // Lines are IDLE or DO|downloaded|total. The first DO line and its repeat raise
            // nothing, 500 of 1000 gives 50, "x" is skipped, and 2000 of 1000 is held at 99.
            _winget.ReadDeliveryOptimization(new StringReader(string.Join("\n",
                "IDLE", "DO|100|1000", "DO|100|1000", "DO|500|1000", "DO|x|1000", "DO|2000|1000"))).Wait();

            Assert.Equal(new[] { 50.0, 99.0 }, _progress.Select(p => p.Progress));
            // The event carries the raw byte counts as well as the percentage.
            Assert.Equal(500, _progress[0].DownloadedBytes);
            Assert.Equal(1000, _progress[0].TotalBytes);

            _progress.Clear();
            _winget.HandleOutput(new StringReader("  ███████████████▒▒▒▒▒▒▒▒▒▒▒▒▒▒▒  5 MB / 10 MB")).Wait();
            // Once delivery optimization has reported, a progress bar in winget's own output
            // raises no event, so the download progress has only one source.
            Assert.Empty(_progress);
        }

        [Fact]
        public void ReadInstallerHash_TakesTheSha256Line()
        {
            // The hash is taken from the "Installer SHA256:" line, ignoring the other installer
            // lines.
            Assert.Equal(Hash.ToLowerInvariant(), UpdaterWinget.ReadInstallerHash(new StringReader(string.Join("\n",
                "Found Mozilla Firefox [Mozilla.Firefox]", "Installer:", "  Installer Type: nullsoft", "  Installer SHA256: " + Hash))));
            // Output without that line gives null.
            Assert.Null(UpdaterWinget.ReadInstallerHash(new StringReader("No package found matching input criteria.")));
        }
    }
}
