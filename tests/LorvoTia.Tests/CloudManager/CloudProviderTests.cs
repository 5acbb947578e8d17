using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using CloudManager.Providers;
using CloudService;
using Microsoft.Identity.Client;
using Xunit;

namespace LorvoTia.Tests.CloudManager
{
    /// <summary>
    /// Each provider against the stand-in cloud service, with a token the test hands in.
    /// </summary>
    [Collection("AppSettings")] // both write ConfigurationManager.AppSettings, which is not safe for two writers
    public class CloudProviderTests : IDisposable
    {
        private const string Token = "test-token";
        private readonly CloudServiceStub stub = new CloudServiceStub(Token);
        private readonly string photos, year2024, pic, notes, song;

        public CloudProviderTests()
        {
            photos = stub.AddFolder(CloudServiceStub.RootId, "Photos");
            year2024 = stub.AddFolder(photos, "2024");
            pic = stub.AddFile(year2024, "beach.jpg", 4000, "h1");
            notes = stub.AddFile(CloudServiceStub.RootId, "notes.txt", 500, "h2");
            song = stub.AddFile(photos, "song.mp3", 300, "h3");
            stub.PageSize = 2;
        }

        public void Dispose() => stub.Dispose();

        private async Task<ICloudStorageProvider> Connect(string provider)
        {
            ConfigurationManager.AppSettings["CloudManager_OneDriveApiUrl"] = stub.Url + "onedrive";
            ConfigurationManager.AppSettings["CloudManager_DropboxApiUrl"] = stub.Url + "dropbox";
            ConfigurationManager.AppSettings["CloudManager_GoogleDriveApiUrl"] = stub.Url + "googledrive";
            // a fresh account each time, so no cached list of another test is used
            string account = Guid.NewGuid().ToString("N");
            if (provider == "onedrive")
                return new OneDriveProvider(new AuthenticationResult(Token, false, account, DateTimeOffset.UtcNow.AddHours(1),
                    DateTimeOffset.UtcNow.AddHours(1), "tenant", null, null, new[] { "Files.ReadWrite.All" }, Guid.NewGuid(), "Bearer"));

            OAuthSession.SaveToken(provider, new OAuthToken { AccessToken = Token, ExpiresAt = DateTime.UtcNow.AddHours(1), AccountId = account });
            ICloudStorageProvider cloud = provider == "dropbox" ? new DropboxProvider() : new GoogleDriveProvider();
            Assert.True(await cloud.TryAutoLoginAsync());
            return cloud;
        }

        private static string FullPath(CloudFile f) => f.Path.TrimEnd('/') + "/" + f.Name;

        private string IdOf(List<CloudFile> files, string name) => files.Single(f => f.Name == name).Id;

        [Theory]
        [InlineData("onedrive")]
        [InlineData("dropbox")]
        [InlineData("googledrive")]
        public async Task QuotaAndAllPagesOfTheFileList(string provider)
        {
            stub.OtherBytes = 1000;
            var cloud = await Connect(provider);
            Assert.True(cloud.IsAuthenticated);

            StorageQuota quota = await cloud.GetQuotaAsync();
            Assert.Equal(stub.TotalBytes, quota.TotalBytes);
            Assert.Equal(provider == "googledrive" ? 5800 : 4800, quota.UsedBytes);
            Assert.Equal(provider == "googledrive" ? 1000 : 0, quota.SystemBytes);

            var reported = new List<long>();
            var files = await cloud.GetFilesAsync("/", new SyncProgress(reported));

            Assert.Equal(new[] { "/Photos", "/Photos/2024", "/Photos/2024/beach.jpg", "/Photos/song.mp3", "/notes.txt" },
                files.Select(FullPath).OrderBy(p => p, StringComparer.Ordinal));
            var beach = files.Single(f => f.Name == "beach.jpg");
            Assert.Equal(4000, beach.Size);
            Assert.Equal("h1", beach.Hash);
            Assert.False(beach.IsFolder);
            Assert.True(files.Single(f => f.Name == "2024").IsFolder);
            Assert.Equal(4800, reported.Last());
        }

        [Theory]
        [InlineData("onedrive")]
        [InlineData("dropbox")]
        [InlineData("googledrive")]
        public async Task LaterRunsFetchOnlyTheChangesAndAllAgainOnceTheTokenExpired(string provider)
        {
            var cloud = await Connect(provider);
            await cloud.GetFilesAsync();

            string year = stub.AddFolder(photos, "2025");
            stub.AddFile(year, "party.mp4", 7000, "h4");
            stub.Remove(notes);
            int served = stub.ItemsServed;

            var files = await cloud.GetFilesAsync();

            Assert.Equal(3, stub.ItemsServed - served);
            Assert.Contains("/Photos/2025/party.mp4", files.Select(FullPath));
            Assert.Contains("/Photos/2024/beach.jpg", files.Select(FullPath));
            Assert.DoesNotContain(files, f => f.Name == "notes.txt");
            Assert.Equal(6, files.Count);

            stub.ExpireChangeTokens();
            stub.AddFile(photos, "new.png", 10);

            files = await cloud.GetFilesAsync();

            Assert.Equal(7, files.Count);
            Assert.Contains("/Photos/new.png", files.Select(FullPath));
        }

        [Theory]
        [InlineData("onedrive")]
        [InlineData("googledrive")]
        public async Task ARenamedFolderTakesItsUnchangedContentsAlong(string provider)
        {
            var cloud = await Connect(provider);
            await cloud.GetFilesAsync();

            stub.Rename(photos, "Pictures");
            stub.AddFile(year2024, "new.png", 10); // in a folder of the renamed one, listed before
            var files = await cloud.GetFilesAsync();

            Assert.Equal(new[] { "/Pictures", "/Pictures/2024", "/Pictures/2024/beach.jpg", "/Pictures/2024/new.png", "/Pictures/song.mp3", "/notes.txt" },
                files.Select(FullPath).OrderBy(p => p, StringComparer.Ordinal));
        }

        [Theory]
        [InlineData("onedrive")]
        [InlineData("dropbox")]
        [InlineData("googledrive")]
        public async Task DeleteRemovesTheFileAndItemUrlsOpenTheWebApp(string provider)
        {
            var cloud = await Connect(provider);
            var files = await cloud.GetFilesAsync();
            string id = IdOf(files, "beach.jpg");

            string url = await cloud.GetItemWebUrlAsync(id, "/Photos/2024");
            Assert.Contains("/Photos/2024", url);
            Assert.Contains("beach.jpg", url);

            Assert.True(await cloud.DeleteFileAsync(id));
            Assert.Equal(800, (await cloud.GetQuotaAsync()).UsedBytes);
            Assert.False(await cloud.DeleteFileAsync(id));
            Assert.Null(await cloud.GetItemWebUrlAsync(id));
        }

        [Fact]
        public async Task GoogleDriveListsOnlyTheFilesTheUserOwns()
        {
            stub.AddFile(photos, "shared.jpg", 9000, "h5", shared: true);
            var cloud = await Connect("googledrive");
            Assert.DoesNotContain(await cloud.GetFilesAsync(), f => f.Name == "shared.jpg");

            stub.AddFile(photos, "shared-later.jpg", 9000, "h6", shared: true);
            Assert.DoesNotContain(await cloud.GetFilesAsync(), f => f.Name == "shared-later.jpg");
        }

        private sealed class SyncProgress : IProgress<long>
        {
            private readonly List<long> values;
            public SyncProgress(List<long> values) { this.values = values; }
            public void Report(long value) => values.Add(value);
        }
    }
}
