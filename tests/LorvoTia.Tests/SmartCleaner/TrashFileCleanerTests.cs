/*
 * Tests TrashFileCleaner end to end on two temp folders. Check finds the files each category
 * covers, counts them and sums their sizes, and Solve then deletes them and reports how many are
 * left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorvoTia.Core.Helpers;
using SmartCleaner.TrashFiles;
using Xunit;

namespace LorvoTia.Tests.SmartCleaner
{
    public class TrashFileCleanerTests
    {
        [Fact]
        public void CheckAndSolve_FindTheFilesOfEachCategoryAndDeleteThem()
        {
            string temp = TestEnvironment.NewFolder();
            string logs = TestEnvironment.NewFolder();
            File.WriteAllBytes(Path.Combine(temp, "a.tmp"), new byte[100]);
            // b.tmp sits two folders deep to show the search goes into subfolders.
            Directory.CreateDirectory(Path.Combine(temp, "sub", "deeper"));
            File.WriteAllBytes(Path.Combine(temp, "sub", "deeper", "b.tmp"), new byte[50]);
            // desktop.ini shares the folder with a.tmp but must be neither counted nor deleted.
            File.WriteAllBytes(Path.Combine(temp, "desktop.ini"), new byte[10]);
            File.WriteAllBytes(Path.Combine(logs, "c.log"), new byte[5]);
            // The second folder of this category does not exist, and Check must still succeed.
            var tempCategory = new TrashFileCategory("UserTemp", temp, Path.Combine(temp, "missing"));
            var cleaner = new TrashFileCleaner(new List<TrashFileCategory> { tempCategory, new TrashFileCategory("ErrorReports", logs) });

            Assert.Equal(3, cleaner.Check());
            // a.tmp, b.tmp and c.log give 100 + 50 + 5 = 155 bytes, and the 10 bytes of
            // desktop.ini are left out.
            Assert.Equal(155, cleaner.Size);
            Assert.Equal(2, tempCategory.TotalTrashFilesCount);
            Assert.Equal(new[] { "a.tmp", "b.tmp" }, tempCategory.TrashFiles.Select(t => Path.GetFileName(t.Path)).OrderBy(n => n));

            // Each run uses a report with a unique name. Solve returns 0 once every found file is
            // gone.
            Assert.Equal(0, cleaner.Solve(Report.GetReport("TrashFileCleanerTests" + Guid.NewGuid().ToString("N"))));
            // Only files are listed, so this checks that desktop.ini is the one file left,
            // whatever happens to the emptied subfolders.
            Assert.Equal(new[] { Path.Combine(temp, "desktop.ini") }, Directory.GetFiles(temp, "*", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFiles(logs));
        }
    }
}
