using System;
using System.IO;
using System.Linq;
using DuplicateFinder.FileSystem;
using DuplicateFinder.Model;
using Xunit;

namespace LorvoTia.Tests.DuplicateFinder
{
    public class DuplicateFinderTests
    {
        private const int Size = 300 * 1024;
        private readonly string root = TestEnvironment.NewFolder();

        private string CreateFile(string relativePath, byte[] content, DateTime? lastWrite = null)
        {
            string path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            File.SetLastWriteTime(path, lastWrite ?? DateTime.Now);
            return path;
        }

        private static byte[] Content(int seed, int size = Size)
        {
            byte[] content = new byte[size];
            new Random(seed).NextBytes(content);
            return content;
        }

        private global::DuplicateFinder.FileSystem.FileInfo[] List()
        {
            var creator = new FileListCreatorNotMft();
            creator.SetProgressTarget((value, text) => true);
            return creator.GetFileList(root).ToArray();
        }

        private DuplicateFinderAlgorithms Group()
        {
            var algorithms = new DuplicateFinderAlgorithms();
            algorithms.SetProgressTarget((value, text) => true);
            algorithms.GetGroupedByHashes(default, List());
            return algorithms;
        }

        [Fact]
        public void FileList_HoldsMediaFilesOver200KbWithTheirType()
        {
            CreateFile("photo.JPG", Content(1));
            CreateFile("small.png", Content(2, 100 * 1024));
            CreateFile("notes.txt", Content(3));
            CreateFile(Path.Combine("sub", "song.mp3"), Content(4));
            CreateFile(Path.Combine("sub", "deeper", "clip.mkv"), Content(5));

            var files = List().ToDictionary(file => file.Name, file => file.Type);

            Assert.Equal(3, files.Count);
            Assert.Equal(global::DuplicateFinder.FileSystem.FileInfo.FileType.Picture, files["photo.JPG"]);
            Assert.Equal(global::DuplicateFinder.FileSystem.FileInfo.FileType.Audio, files["song.mp3"]);
            Assert.Equal(global::DuplicateFinder.FileSystem.FileInfo.FileType.Video, files["clip.mkv"]);
        }

        [Fact]
        public void FileList_StopsWhenTheProgressTargetCancels()
        {
            CreateFile("photo.jpg", Content(1));
            var creator = new FileListCreatorNotMft();
            creator.SetProgressTarget((value, text) => false);

            Assert.Throws<OperationCanceledException>(() => creator.GetFileList(root));
        }

        [Fact]
        public void Grouping_KeepsOnlyTrueCopiesWithTheOldestAsOriginal()
        {
            CreateFile("same_size_1.jpg", Content(10));
            CreateFile("same_size_2.jpg", Content(11));
            byte[] tail1 = Content(20);
            byte[] tail2 = (byte[])tail1.Clone();
            tail2[Size - 1] ^= 0xFF;
            CreateFile("same_start_1.png", tail1);
            CreateFile("same_start_2.png", tail2);
            byte[] copy = Content(30);
            CreateFile("copy_new.mp4", copy, DateTime.Now.AddDays(-1));
            CreateFile(Path.Combine("sub", "copy_old.mp4"), copy, DateTime.Now.AddDays(-30));
            CreateFile("copy_newest.mp4", copy);
            var idle = new DuplicateFinderAlgorithms();
            Assert.False(idle.IsRunning || idle.IsCanceled); // no search started yet

            var duplicate = Assert.Single(Group().Duplicates);

            Assert.Equal("copy_old.mp4", duplicate.Original.Name);
            Assert.Equal(new[] { "copy_new.mp4", "copy_newest.mp4" }, duplicate.Duplicates.Select(file => file.Name).OrderBy(name => name));

            var canceled = new DuplicateFinderAlgorithms();
            canceled.SetProgressTarget((value, text) => { canceled.Cancel(); return true; }); // the user cancels while it hashes
            Assert.ThrowsAny<OperationCanceledException>(() => canceled.GetGroupedByHashesAsync(List()).GetAwaiter().GetResult());
            Assert.True(canceled.IsCanceled);
        }

        [Fact]
        public void Delete_SelectedCopiesGoAndTheListIsRebuilt()
        {
            byte[] copy = Content(30);
            string original = CreateFile("a.mp3", copy, DateTime.Now.AddDays(-2));
            CreateFile("b.mp3", copy, DateTime.Now.AddDays(-1));
            CreateFile("c.mp3", copy);
            byte[] other = Content(40);
            string keptOriginal = CreateFile("x.jpg", other, DateTime.Now.AddDays(-1));
            string keptCopy = CreateFile("y.jpg", other);
            var algorithms = Group();
            var audio = algorithms.Duplicates.Single(dup => dup.Original.Name == "a.mp3");

            audio.IsSelected = true;
            Assert.False(audio.Original.IsSelected);
            foreach (var file in algorithms.Duplicates.SelectMany(dup => dup.Elements).Where(file => file.IsSelected))
            {
                file.DeleteFile();
            }
            algorithms.DeleteFilesComplete(false);

            Assert.True(File.Exists(original));
            Assert.False(File.Exists(Path.Combine(root, "b.mp3")));
            Assert.False(File.Exists(Path.Combine(root, "c.mp3")));
            Assert.True(File.Exists(keptOriginal) && File.Exists(keptCopy));
            Assert.Equal("x.jpg", Assert.Single(algorithms.Duplicates).Original.Name);
        }
    }
}
