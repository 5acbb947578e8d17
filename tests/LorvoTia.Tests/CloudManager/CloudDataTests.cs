using System;
using System.Collections.Generic;
using System.Linq;
using CloudManager.Controls;
using CloudManager.Providers;
using Xunit;

namespace LorvoTia.Tests.CloudManager
{
    public class CloudDataTests
    {
        private static CloudFile File(string path, string name, long size, string hash = null, bool folder = false)
            => new CloudFile { Id = path + "/" + name, Path = path, Name = name, Size = size, Hash = hash, IsFolder = folder };

        [Fact]
        public void DuplicatesGroupByHashElseByNameAndSize()
        {
            var files = new List<CloudFile>
            {
                File("/a", "x.jpg", 100, "H"), File("/b", "renamed.jpg", 100, "H"),      // same content
                File("/a", "doc.pdf", 900), File("/c", "doc.pdf", 900),                 // no hash: name + size
                File("/d", "doc.pdf", 901), File("/e", "single.txt", 5, "S")
            };

            var groups = DuplicateGroup.ComputeGroups(files);

            Assert.Equal(2, groups.Count);
            Assert.Equal("doc.pdf", groups[0].FileName);                                  // largest first
            Assert.Equal(new[] { "a/doc.pdf", "c/doc.pdf" }, groups[0].Copies.Select(c => c.DisplayPath));
            Assert.Equal(new[] { "/a/x.jpg", "/b/renamed.jpg" }, groups[1].Copies.Select(c => c.FileId));
        }

        [Fact]
        public void CategoriesFollowTheExtension()
        {
            var files = new List<CloudFile>
            {
                File("/", "IMG_1.JPG", 10), File("/", "clip.mkv", 20), File("/", "report.docx", 30),
                File("/", "track.flac", 40), File("/", "archive.zip", 50), File("/", "Makefile", 60), File("/", "name.", 70)
            };

            var sizes = files.GroupBy(f => f.Category).ToDictionary(g => g.Key, g => g.Sum(f => f.Size));

            Assert.Equal(10, sizes[FileCategory.Photos]);
            Assert.Equal(20, sizes[FileCategory.Videos]);
            Assert.Equal(30, sizes[FileCategory.Documents]);
            Assert.Equal(40, sizes[FileCategory.Music]);
            Assert.Equal(180, sizes[FileCategory.Other]);
        }

        [Fact]
        public void FolderTreeSumsSizesAndDropsDeletedFiles()
        {
            var files = new List<CloudFile>
            {
                File("/", "Photos", 0, folder: true), File("/", "Empty", 0, folder: true),
                File("/Photos/2024", "a.jpg", 300), File("/Photos", "b.png", 100), File("/", "c.txt", 50)
            };

            var root = CloudFolderItem.BuildTree(files);

            Assert.Equal(450, root.Size);
            Assert.Equal(new[] { "Photos", "c.txt", "Empty" }, root.Children.Select(c => c.Name));
            var photos = root.Children[0];
            Assert.Equal(400, photos.Size);
            Assert.Equal("/Photos/2024", photos.Children[0].Path);
            Assert.Equal(FileCategory.Photos, photos.Children[0].Children[0].Category);

            CloudFolderItem.RemoveFiles(root, new List<CloudFile> { files[2] });

            Assert.Equal(150, root.Size);
            Assert.Equal(100, photos.Size);
            Assert.Empty(photos.Children[0].Children);
        }

        [Fact]
        public void CacheRoundTripsPerAccount()
        {
            string account = "acc!" + Guid.NewGuid().ToString("N");
            var files = new List<CloudFile> { File("/Photos", "a.jpg", 300, "H"), File("/", "Photos", 0, folder: true) };

            CloudCache.Save("dropbox", account, "cursor-1", files);
            var cache = CloudCache.Load("dropbox", account);

            Assert.Equal("cursor-1", cache.DeltaToken);
            Assert.Equal(new[] { "/Photos|a.jpg", "/|Photos" }, cache.Files.Select(f => f.Path + "|" + f.Name));
            Assert.Equal("H", cache.Files[0].Hash);
            Assert.True(cache.Files[1].IsFolder);
            Assert.Null(CloudCache.Load("googledrive", account));

            CloudCache.Save("dropbox", account, null, files);       // no change token: nothing to continue from
            Assert.Null(CloudCache.Load("dropbox", account));
            CloudCache.Save("dropbox", account, "cursor-2", files);
            CloudCache.Clear("dropbox", account);
            Assert.Null(CloudCache.Load("dropbox", account));
        }
    }
}
