/*
 * Tests the file-sorting rules: matching a file by extension list and name part, Execute moving
 * matches to a rule's destination, saving rule changes and the move history as .sgd files under
 * CleanHistory.Instance.SaveFolder, and DirectoryChecker refusing system and other users' folders.
 * Rules and history are process-wide singletons, so each test removes the rules it added.
 */
using System;
using System.IO;
using System.Linq;
using CleanKeeper;
using CleanKeeper.Helpers;
using Xunit;

namespace LorvoTia.Tests.CleanKeeper
{
    // The rules and the history are singletons saved below HOME: their tests run one after another.
    [Collection("CleanKeeper")]
    public class CleanKeeperTests
    {
        private readonly string source = TestEnvironment.NewFolder();
        private readonly string destination = TestEnvironment.NewFolder();

        /// <summary>
        /// The byte count sets the file size, which Execute compares with a same-named file in the
        /// destination.
        /// </summary>
        private static string CreateFile(string folder, string name, int size = 10)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        private static string[] SavedLines(string file)
        {
            string path = Path.Combine(CleanHistory.Instance.SaveFolder, file);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        [Fact]
        public void Rule_MatchesWholeExtensionsAndNamePartTogether()
        {
            // Extensions sit between dots; "a.PDF" matches ".pdf." regardless of case, but "b.txt"
            // does not match although "t" is part of "txt": only whole extensions count.
            var byExtension = new CleanKeeperRule("ext", destination, ".t.pdf.", "");
            Assert.Equal(1, byExtension.Count(CreateFile(source, "a.PDF")));
            Assert.Equal(0, byExtension.Count(CreateFile(source, "b.txt")));

            // With no extensions the name part alone decides; "Invoice" is found inside
            // "my_invoice_2.doc" regardless of case.
            var byName = new CleanKeeperRule("name", destination, "", "Invoice");
            Assert.Equal(1, byName.Count(CreateFile(source, "my_invoice_2.doc")));

            var both = new CleanKeeperRule("both", destination, ".pdf.", "invoice");
            Assert.Equal(1, both.Count(CreateFile(source, "invoice.pdf")));
            Assert.Equal(0, both.Count(CreateFile(source, "invoice.doc")));
            Assert.Equal(0, both.Count(CreateFile(source, "letter.pdf")));
        }

        [Fact]
        public void Execute_MovesMatchesAndDropsSameSizeCopies()
        {
            // Added to the shared rules and removed in finally so no other test meets it.
            var rule = new CleanKeeperRule("pdf", destination, ".pdf.", "");
            CleanKeeperRules.Instance.Add(rule);
            try
            {
                // a.pdf has no twin and is moved; b.pdf has a 20-byte twin and is dropped; c.pdf
                // (30 bytes) against a 31-byte twin stays put; d.zip stays.
                string moved = CreateFile(source, "a.pdf");
                string copy = CreateFile(source, "b.pdf", 20);
                CreateFile(destination, "b.pdf", 20);
                string otherSize = CreateFile(source, "c.pdf", 30);
                CreateFile(destination, "c.pdf", 31);
                string other = CreateFile(source, "d.zip");

                Assert.True(CleanKeeperRules.Instance.Execute(source));

                Assert.False(File.Exists(moved));
                Assert.True(File.Exists(Path.Combine(destination, "a.pdf")));
                Assert.False(File.Exists(copy));
                Assert.True(File.Exists(otherSize));
                Assert.True(File.Exists(other));
                // The entry keeps the full source path but only the destination folder.
                Assert.Contains(CleanHistory.Instance.Entries, entry => entry.Source == moved && entry.Dest == destination);
            }
            finally
            {
                CleanKeeperRules.Instance.Remove(rule);
            }
        }

        [Fact]
        public void Rules_AddReplaceMoveUpRemove_ArePersisted()
        {
            var rules = CleanKeeperRules.Instance;
            rules.Add(new CleanKeeperRule("first", destination, ".a.", ""));
            rules.Add(new CleanKeeperRule("second", destination, "", "b"));
            rules.RefreshRules();
            Assert.Equal(new[] { "first", "second" }, rules.Rules.Where(r => !r.IsBaseRule).Select(r => r.Name));
            Assert.Equal(4, rules.Rules.Count(r => r.IsBaseRule));

            // MoveUp puts second before first, and Replace keeps first's place, giving "second",
            // "edited".
            rules.MoveUp(rules.Rules.Single(r => r.Name == "second"));
            rules.Replace(rules.Rules.Single(r => r.Name == "first"), new CleanKeeperRule("edited", destination, ".c.", ""));
            rules.RefreshRules();
            Assert.Equal(new[] { "second", "edited" }, rules.Rules.Where(r => !r.IsBaseRule).Select(r => r.Name));
            Assert.Equal(".c.", rules.Rules.Single(r => r.Name == "edited").Exts);

            rules.Remove(rules.Rules.Single(r => r.Name == "second"));
            rules.Remove(rules.Rules.Single(r => r.Name == "edited"));
            rules.RefreshRules();
            Assert.DoesNotContain(rules.Rules, r => !r.IsBaseRule);
            Assert.Empty(SavedLines("rules.sgd"));
        }

        [Fact]
        public void History_IsSavedAndRevertMovesTheFileBack()
        {
            string file = CreateFile(source, "song.abc");
            string moved = Path.Combine(destination, "song.abc");
            File.Move(file, moved);
            CleanHistory.Instance.Add(file, moved);
            var entry = CleanHistory.Instance.Entries[0];
            // One line per entry: source path, "<|>", destination folder.
            Assert.Contains(file + "<|>" + destination, SavedLines("history.sgd"));

            // Revert moves the file back and takes its line out of history.sgd.
            entry.Revert();

            Assert.True(entry.Reverted);
            Assert.True(File.Exists(file));
            Assert.False(File.Exists(moved));
            Assert.DoesNotContain(file + "<|>" + destination, SavedLines("history.sgd"));

            // re-read or flushed, each entry stays once, and what is added after a flush keeps the earlier ones
            CleanHistory.Instance.Reload();
            // The revert is itself kept as an entry from the moved path back to the source folder,
            // and reloading must not duplicate it.
            Assert.Single(CleanHistory.Instance.Entries, e => e.Source == moved);
            CleanHistory.Instance.Flush();
            CleanHistory.Instance.Add(Path.Combine(source, "other.abc"), Path.Combine(destination, "other.abc"));
            // Adding after Flush must keep that line exactly once.
            Assert.Single(SavedLines("history.sgd"), line => line == moved + "<|>" + source);
        }

        [Fact]
        public void DirectoryChecker_RefusesSystemAppDataAndOtherUsersFolders()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            Assert.True(DirectoryChecker.IsDirectoryAllowed(source));
            Assert.False(DirectoryChecker.IsDirectoryAllowed(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)));
            // DoNotVerify returns the AppData path even if it does not exist; a vendor folder
            // below it is refused.
            Assert.False(DirectoryChecker.IsDirectoryAllowed(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Vendor")));
            // A sibling of the home folder, i.e. another user's profile.
            Assert.False(DirectoryChecker.IsDirectoryAllowed(Path.Combine(Path.GetDirectoryName(home), "SomeoneElse")));
            Assert.False(DirectoryChecker.IsDirectoryAllowed(Path.GetDirectoryName(home))); // the users folder itself holds the other users too
        }
    }
}
