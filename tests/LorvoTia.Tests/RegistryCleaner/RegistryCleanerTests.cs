/*
 * Tests RegistryCleanerCore in three areas. The first is how it builds its blacklist from a
 * shipped file and a user file in the app data folder, and filters found keys against it. The
 * second is how Solve updates each category's LastCount and writes the user list back. The third
 * is how UninstallFileName picks the program out of an uninstall command. The static constructor
 * sets the shipped list for the whole class. The first two tests begin by forcing finalization, so
 * that a core left by an earlier test cannot overwrite the user file the test is about to set up.
 */
using System;
using System.IO;
using System.Linq;
using LorvoTia.Core.Helpers;
using RegistryCleaner;
using Xunit;
using static RegistryCleaner.RegistryCleanerCore;

namespace LorvoTia.Tests.RegistryCleaner
{
    // categories keep their state in the settings and the user blacklist in the app data folder: the tests here run one after another
    public class RegistryCleanerTests
    {
        /// <summary>
        /// One fixed path shared by both tests, so each test writes or deletes it before creating a
        /// core.
        /// </summary>
        private static readonly string UserBlacklist = AppSettings.AppDataPath + "reg_blacklist.json";

        static RegistryCleanerTests()
        {
            // The shipped list lives in a fresh temp folder and is set once, before any core of
            // this class reads it.
            RegistryCleanerCore.BlacklistFile = Path.Combine(TestEnvironment.NewFolder(), "RegistryCleanerBlacklist.json");
            // Written with forward slashes and mixed case, so the first test can check that the
            // core lowercases entries and turns slashes into backslashes.
            File.WriteAllText(RegistryCleanerCore.BlacklistFile, "[\"HKEY_LOCAL_MACHINE/Software/Shipped\"]");
        }

        // a dropped core saves its blacklist when it is finalized: let that happen before a test sets the user list
        private static void FinalizeDroppedCores()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void Blacklist_NormalisesTheShippedListAddsTheUserListSkipsListedKeysAndSavesWithoutGrowing()
        {
            FinalizeDroppedCores();
            // The user entry is already lowercase with backslashes (doubled inside the JSON
            // string), so it should come through unchanged.
            File.WriteAllText(UserBlacklist, "[\"hkey_current_user\\\\software\\\\user\"]");
            RegistryCleanerCore core = new RegistryCleanerCore();

            // Shipped entries come first, then user entries.
            Assert.Equal(new[] { @"hkey_local_machine\software\shipped", @"hkey_current_user\software\user" }, core.Blacklist);
            core.CheckAndAddFoundKey(eRegistryCleanerCategories.InvalidUninstalls, @"HKEY_LOCAL_MACHINE\SOFTWARE\Shipped\Sub");
            core.CheckAndAddFoundKey(eRegistryCleanerCategories.InvalidUninstalls, @"HKEY_CURRENT_USER\Software\User");
            core.CheckAndAddFoundKey(eRegistryCleanerCategories.InvalidUninstalls, @"HKEY_CURRENT_USER\Software\Other");
            // Only Software\Other is kept. Shipped\Sub is dropped as a subkey of a shipped entry
            // despite its different case, and Software\User matches a user entry.
            Assert.Equal(1, core.GetCurrentCount());

            core.SaveBlacklist();
            // Reading back what was saved must give the same list, so the save does not append the
            // shipped entries to the user file again.
            Assert.Equal(core.Blacklist, new RegistryCleanerCore().Blacklist);

            // a core that never read its blacklist saves nothing, not even when the shipped list cannot be read (its finalizer saves)
            string shipped = RegistryCleanerCore.BlacklistFile;
            // The new core below cannot read any shipped list, and calling SaveBlacklist on it
            // must not throw.
            RegistryCleanerCore.BlacklistFile = shipped + ".missing";
            try
            {
                Assert.Null(Record.Exception(() => new RegistryCleanerCore().SaveBlacklist()));
            }
            finally
            {
                // Restored in finally so the other test still finds the shipped file if the
                // assertion fails.
                RegistryCleanerCore.BlacklistFile = shipped;
            }
        }

        [Fact]
        public void Solve_SubtractsOnlyDeletedKeysFromLastCountStopsOnCancelAndSavesTheBlacklist()
        {
            FinalizeDroppedCores();
            // With no user file the core starts from the shipped list alone, and the test can then
            // see Solve write the file again.
            File.Delete(UserBlacklist);
            RegistryCleanerCore core = new RegistryCleanerCore();
            RegistryCleanerCategory uninstalls = core.RegistryCleanerCategories.Single(c => c.Type == eRegistryCleanerCategories.InvalidUninstalls);
            RegistryCleanerCategory extensions = core.RegistryCleanerCategories.Single(c => c.Type == eRegistryCleanerCategories.EmptyFileExtensions);
            // LastCount is a string, set here to 2 so the subtraction can be traced.
            uninstalls.LastCount = "2";
            extensions.LastCount = "";
            // The extensions category is inactive and has an empty count, to show that Solve
            // leaves it alone.
            extensions.IsActive = false;
            try
            {
                core.CheckAndAddFoundKey(eRegistryCleanerCategories.InvalidUninstalls, @"Gone\Key"); // opens as no key: nothing left to delete
                core.CheckAndAddFoundKey(eRegistryCleanerCategories.EmptyFileExtensions, @"HKEY_CLASSES_ROOT\.empty");
                // Two keys were added, but the one in the inactive category does not count.
                Assert.Equal(1, core.GetCurrentCount());

                Assert.Equal(0, core.Solve(() => false, p => { }));
                // The key was already gone, so it counts as deleted: 2 - 1 = 1. Solve returns 0
                // because nothing is left.
                Assert.Equal("1", uninstalls.LastCount);
                // An empty LastCount stays empty rather than turning into a number.
                Assert.Equal("", extensions.LastCount);
                // Solve writes the blacklist, which recreates the deleted user file.
                Assert.True(File.Exists(UserBlacklist));

                core.CheckAndAddFoundKey(eRegistryCleanerCategories.InvalidUninstalls, @"Gone\First");
                core.CheckAndAddFoundKey(eRegistryCleanerCategories.InvalidUninstalls, @"Gone\Second");
                Assert.Equal(1, core.Solve(() => true, p => { })); // cancelled: what is left still counts
            }
            finally
            {
                // The category's active flag is kept in the settings, so it is reset even when an
                // assertion fails.
                extensions.IsActive = true;
            }
        }

        [Fact]
        public void UninstallFileName_TakesTheQuotedPathElseAllUpToExe()
        {
            // Inside quotes the whole quoted path is taken, spaces included.
            Assert.Equal(@"C:\Program Files\Tool\uninst.exe", UninstallFileName("\"C:\\Program Files\\Tool\\uninst.exe\" /S"));
            // Without quotes everything up to and including ".exe" is taken, and the arguments are
            // dropped.
            Assert.Equal(@"C:\Tool\uninst.exe", UninstallFileName(@"C:\Tool\uninst.exe /quiet"));
            // A command with no .exe gives an empty string, not null.
            Assert.Equal("", UninstallFileName("cmd /c del"));
        }
    }
}
