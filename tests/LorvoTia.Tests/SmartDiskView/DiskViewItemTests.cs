/*
 * Tests DiskViewItem.GetItem, which turns a folder into a tree of items with summed sizes. xUnit
 * builds a new instance for each test, so every test gets its own temp root from the constructor,
 * and Dispose deletes it with all its content afterwards.
 */
using System;
using System.IO;
using System.Linq;
using SmartDiskView.FileSystem;
using Xunit;

namespace LorvoTia.Tests.SmartDiskView
{
    public class DiskViewItemTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "sdv_" + Guid.NewGuid().ToString("N"));

        public DiskViewItemTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private void CreateFile(string relativePath, int size)
        {
            string path = Path.Combine(root, relativePath);
            // Creates missing parent folders so a nested file takes one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
        }

        [Fact]
        public void GetItem_SumsSizesToRootAndSortsFoldersThenFilesBySize()
        {
            CreateFile("small.bin", 10);
            CreateFile("big.bin", 300);
            CreateFile(Path.Combine("a", "a1.bin"), 50);
            CreateFile(Path.Combine("b", "b1.bin"), 100);
            CreateFile(Path.Combine("b", "c", "c1.bin"), 200);
            double analyzed = 0;

            // The callback gets the size of each file it analyzes, so the running sum ends at the
            // same total as the root.
            DiskViewItem item = DiskViewItem.GetItem(root, (size, path) => analyzed += size);

            // 10 + 300 + 50 + 100 + 200 = 660, because the root holds every file below it.
            Assert.Equal(660, item.Size);
            Assert.Equal(660, analyzed);
            // Folders come before files, each group ordered by size, largest first. b (100 + 200 =
            // 300) comes before a (50), and big.bin (300) before small.bin (10).
            Assert.Equal(new[] { "b", "a", "big.bin", "small.bin" }, item.SubItems.Select(m => m.OwnPath));
            DiskViewItem b = item.SubItems[0];
            Assert.Equal(300, b.Size);
            Assert.Equal(new[] { "c", "b1.bin" }, b.SubItems.Select(m => m.OwnPath));
            // Children link back to their parent, and Path is the full path while OwnPath is only
            // the name.
            Assert.Same(b, b.SubItems[0].Parent);
            Assert.EndsWith(Path.Combine("b", "c"), b.SubItems[0].Path);
            // A file has no SubItems list at all, not an empty one.
            Assert.Null(item.SubItems[2].SubItems);
        }

        [Fact]
        public void GetItem_MissingFolder_ReturnsNull()
        {
            // A folder that does not exist gives null instead of an empty item.
            Assert.Null(DiskViewItem.GetItem(Path.Combine(root, "missing")));
        }
    }
}
