/*
 * Tests StartUpEntry and StartUpBoosterCore on copies of the test's own assembly placed under temp
 * folders. The static constructor writes an encrypted StartUpDb mapping the ids of four file names
 * to categories. It then points StartUpEntry.DatabaseFile at it, so FromFile can give each copy
 * its category by file name. Program makes those copies, and the core tests sort, boost and solve
 * the resulting entries. Solving moves active bad files into StartUpEntry.BackUpPath.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LorvoTia.Core;
using StartUpBooster;
using Xunit;

namespace LorvoTia.Tests.StartUpBooster
{
    // StartUpEntry loads its StartUpDb once: every test here uses the one written below.
    public class StartUpBoosterTests
    {
        // FromFile lowercases the path it reads, so the files live in a lowercase folder
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "startupboostertests-" + Guid.NewGuid().ToString("N"));

        static StartUpBoosterTests()
        {
            Directory.CreateDirectory(Folder);
            string db = Path.Combine(Folder, "StartUpDb");
            // Maps ids to category names. worse.exe is Bad as well, so the tests can have a second
            // bad entry that is disabled or cannot be moved.
            File.WriteAllText(db, Crypt.Encrypt("{\"" + Id("bad.exe") + "\":\"Bad\",\"" + Id("worse.exe") + "\":\"Bad\",\""
                + Id("hidden.exe") + "\":\"Hidden\",\"" + Id("important.exe") + "\":\"Important\"}"));
            // Set before any entry is created, so the one database load reads this file.
            StartUpEntry.DatabaseFile = db;
        }

        // the id of a copy of this managed assembly: "<file> (<product>)_<company>", MD5 in hex
        private static string Id(string fileName)
        {
            string product = typeof(StartUpEntry).Assembly.GetName().Name;
            // The assembly name stands for both product and company. The hash is written as
            // lowercase hex, two digits per byte.
            return string.Concat(MD5.HashData(Encoding.ASCII.GetBytes(fileName + " (" + product + ")_" + product)).Select(b => b.ToString("x2")));
        }

        private static string Program(string fileName, string folder = null)
        {
            string path = Path.Combine(folder ?? Folder, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The copy carries the product and company that Id expects. Overwriting lets several
            // tests reuse the same names.
            File.Copy(typeof(StartUpEntry).Assembly.Location, path, true);
            return path;
        }

        [Fact]
        public void ProgramPath_FindsTheProgramOfARunValue()
        {
            string program = Program(Path.Combine("program files", "tool.exe"));
            // Lets a run value written with %STARTUPBOOSTERTESTS% be expanded back to the test
            // folder.
            Environment.SetEnvironmentVariable("STARTUPBOOSTERTESTS", Folder);

            Assert.Equal(program, StartUpEntry.ProgramPath("\"" + program + "\" /autostart"));
            Assert.Equal(program, StartUpEntry.ProgramPath(program + " -minimized"));
            // Quotes, trailing arguments and an expanded variable with forward slashes all lead to
            // the same file.
            Assert.Equal(program, StartUpEntry.ProgramPath("%STARTUPBOOSTERTESTS%/program files/tool.exe"));

            string upper = Program("TOOL.EXE");
            // An upper case file name is returned as given.
            Assert.Equal(upper, StartUpEntry.ProgramPath(upper));

            string text = Path.Combine(Folder, "readme.txt");
            File.WriteAllText(text, "");
            // An existing file that is not an .exe gives null, as does a value with no extension.
            Assert.Null(StartUpEntry.ProgramPath(text));
            Assert.Null(StartUpEntry.ProgramPath("noextension"));
        }

        [Fact]
        public void FromFile_TakesTheCategoryFromTheStartUpDb()
        {
            Assert.Equal(StartUpEntry.eStartUpCategory.Bad, StartUpEntry.FromFile(Program("bad.exe")).Category);
            Assert.Equal(StartUpEntry.eStartUpCategory.Important, StartUpEntry.FromFile(Program("important.exe")).Category);
            // A copy whose id is not in the database is Unknown.
            Assert.Equal(StartUpEntry.eStartUpCategory.Unknown, StartUpEntry.FromFile(Program("other.exe")).Category);
            // A path with no file behind it gives null.
            Assert.Null(StartUpEntry.FromFile(Path.Combine(Folder, "missing.exe")));
        }

        [Fact]
        public void SortItems_GroupsByCategoryAndCountsActiveBadEntries()
        {
            StartUpBoosterCore core = new StartUpBoosterCore();
            // This entry's file lies in BackUpPath, so it counts as switched off.
            StartUpEntry disabledBad = StartUpEntry.FromFile(Program("worse.exe", StartUpEntry.BackUpPath));
            core.Items.AddRange(new[] { "important.exe", "other.exe", "bad.exe", "hidden.exe", "worse.exe" }.Select(n => StartUpEntry.FromFile(Program(n))));
            core.Items.Add(disabledBad);

            Assert.False(disabledBad.IsActive);
            // Returns the active bad entries, bad.exe and worse.exe in the test folder. The
            // disabled worse.exe is not counted.
            Assert.Equal(2, core.SortItems());
            // Groups run Bad, Hidden, Unknown, Important.
            Assert.Equal(new[] { StartUpEntry.eStartUpCategory.Bad, StartUpEntry.eStartUpCategory.Bad, StartUpEntry.eStartUpCategory.Bad,
                StartUpEntry.eStartUpCategory.Hidden, StartUpEntry.eStartUpCategory.Unknown, StartUpEntry.eStartUpCategory.Important },
                core.Items.Select(e => e.Category));
            // DisplaySeparator is set on the first entry of every group after the first.
            Assert.Equal(new[] { false, false, false, true, true, true }, core.Items.Select(e => e.DisplaySeparator));

            // a boost closes the active entries that are neither important nor hidden
            Assert.Equal(new[] { "bad.exe", "worse.exe", "other.exe" }, core.BoostCandidates.Select(e => Path.GetFileName(e.TargetPath)));
        }

        [Fact]
        public void Solve_MovesActiveBadFilesToTheBackupAndCountsWhatIsLeft()
        {
            // A folder of its own keeps these copies apart from the ones other tests make.
            string folder = Path.Combine(Folder, Guid.NewGuid().ToString("N"));
            StartUpBoosterCore core = new StartUpBoosterCore();
            core.Items.AddRange(new[] { "bad.exe", "worse.exe", "other.exe" }.Select(n => StartUpEntry.FromFile(Program(n, folder))));
            core.SortItems();
            // One bad entry is now left that Solve cannot move.
            File.Delete(Path.Combine(folder, "worse.exe")); // cannot be moved any more

            // Solve returns what is left, and with the cancel callback returning true it is still
            // both bad entries.
            Assert.Equal(2, core.Solve(() => true, p => { })); // canceled: nothing is switched off
            Assert.True(File.Exists(Path.Combine(folder, "bad.exe")));
            // bad.exe is moved, and the unmovable worse.exe remains, so 1.
            Assert.Equal(1, core.Solve(() => false, p => { }));

            StartUpEntry bad = core.Items.First(e => e.OriginPath.EndsWith("bad.exe"));
            Assert.False(bad.IsActive);
            // OriginPath now points into the backup folder, and the file exists there.
            Assert.StartsWith(StartUpEntry.BackUpPath, bad.OriginPath);
            Assert.True(File.Exists(bad.OriginPath));
            // other.exe is Unknown, not Bad, so Solve leaves it in place.
            Assert.True(File.Exists(Path.Combine(folder, "other.exe")));

            // switching it off again leaves it off
            bad.IsActive = false;
            Assert.False(bad.IsActive);
            Assert.True(File.Exists(bad.OriginPath));

            // switching it on fails once its backup is gone: it stays off and the report says nothing of it
            File.Delete(bad.OriginPath);
            bad.IsActive = true;
            Assert.False(bad.IsActive);
            // The report is checked for any line that starts with "Activate: ".
            Assert.DoesNotContain(TestEnvironment.ReportLines(bad.Report), line => line.StartsWith("Activate: "));
        }
    }
}
