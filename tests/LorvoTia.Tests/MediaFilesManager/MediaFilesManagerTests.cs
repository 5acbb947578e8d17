using System;
using System.IO;
using System.Linq;
using System.Threading;
using MediaFilesManager;
using Xunit;

namespace LorvoTia.Tests.MediaFilesManager
{
    public class MediaFilesManagerTests : IDisposable
    {
        private const long MB = 1024 * 1024;
        private readonly string root = Path.Combine(Path.GetTempPath(), "mfm_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public MediaFilesManagerTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string CreateFile(string relativePath, long size)
        {
            string path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                stream.SetLength(size);
            }
            return path;
        }

        private MediaPartition Scan(bool cancel)
        {
            MediaPartition partition = new MediaPartition(new DriveInfo(root));
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                partition.StartCheck(() => done.Set(), () => cancel, (progress, path) => { });
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
            return partition;
        }

        [Fact]
        public void FromPath_TypeFromExtensionAndOnlyOverTenMegabytes()
        {
            Assert.Equal(MediaFile.MediaFileType.Video, MediaFile.FromPath(CreateFile("a.MP4", 11 * MB)).Type);
            Assert.Equal(MediaFile.MediaFileType.Audio, MediaFile.FromPath(CreateFile("a.wav", 11 * MB)).Type);
            Assert.Equal(MediaFile.MediaFileType.Image, MediaFile.FromPath(CreateFile("a.nef", 11 * MB)).Type);
            Assert.Equal(MediaFile.MediaFileType.Iso, MediaFile.FromPath(CreateFile("a.iso", 11 * MB)).Type);
            Assert.Null(MediaFile.FromPath(CreateFile("a.txt", 11 * MB)));
            Assert.Null(MediaFile.FromPath(CreateFile("b.mp4", 10 * MB)));
        }

        [Fact]
        public void DisplayPath_ShortensLongPathsKeepingRootAndFileName()
        {
            string shortPath = CreateFile("movie.mkv", 11 * MB);
            string tail = Path.Combine(new string('x', 40), new string('y', 40), "last", "movie.mkv");
            string longPath = CreateFile(tail, 11 * MB);

            Assert.Equal(shortPath, MediaFile.FromPath(shortPath).DisplayPath);
            Assert.Equal(Path.Combine(Path.GetPathRoot(longPath), "...", tail), MediaFile.FromPath(longPath).DisplayPath);
        }

        [Fact]
        public void Scan_FindsLargeMediaFilesAndSkipsRecycleBin()
        {
            CreateFile("video.mp4", 11 * MB);
            CreateFile("small.mp3", 1 * MB);
            CreateFile("notes.txt", 11 * MB);
            CreateFile(Path.Combine("sub", "deep", "photo.JPG"), 12 * MB);
            CreateFile(Path.Combine("$Recycle.Bin", "old.mp4"), 11 * MB);

            MediaPartition partition = Scan(false);

            Assert.True(partition.IsChecked);
            Assert.Equal(new[] { "photo.JPG", "video.mp4" }, partition.Files.Select(m => m.Name).OrderBy(m => m));
        }

        [Fact]
        public void Scan_Cancelled_LeavesNoFilesAndUnchecked()
        {
            CreateFile("video.mp4", 11 * MB);

            MediaPartition partition = Scan(true);

            Assert.False(partition.IsChecked);
            Assert.Empty(partition.Files);
        }
    }
}
