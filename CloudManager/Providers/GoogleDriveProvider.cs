/*
 * Connects the cloud manager to a Google Drive account through an OAuthSession that holds the
 * token and sends each API call. Drive returns items by id with parent ids, not paths, so
 * SyncAsync keeps a map keyed by id, applies a full listing or the change pages, and then rebuilds
 * each item's Path from the chain of parent folders. The list is saved with the next change token
 * through CloudCache under the account id. Login also fills in that id when the token answer lacks
 * it, so caching depends on LoginAsync completing. Quota, delete and link lookups log their
 * exceptions and return an empty quota, false or null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using LorvoTia.Core.Helpers;

namespace CloudManager.Providers
{
    /// <summary>
    /// Google Drive provider implementation against the Drive API v3 (sign-in with OAuth 2.0 PKCE in the system browser).
    /// Users customize the ClientId/ClientSecret below with their own Google Cloud "Desktop app" client.
    /// </summary>
    public class GoogleDriveProvider : ICloudStorageProvider
    {
        private const string ClientId = "YOUR_CLIENT_ID";
        private const string ClientSecret = "YOUR_CLIENT_SECRET";
        private const string AuthorizeUrl = "https://accounts.google.com/o/oauth2/v2/auth";
        private const string TokenUrl = "https://oauth2.googleapis.com/token";
        private const string Scope = "https://www.googleapis.com/auth/drive";
        private const string FolderMimeType = "application/vnd.google-apps.folder";
        private const string FileFields = "id,name,size,mimeType,parents,md5Checksum,modifiedTime,trashed,webViewLink,ownedByMe";
        /// <summary>
        /// The app setting CloudManager_GoogleDriveApiUrl replaces the API base URL when present.
        /// </summary>
        private readonly string ApiBaseUrl = ConfigurationManager.AppSettings["CloudManager_GoogleDriveApiUrl"] ?? "https://www.googleapis.com/drive/v3";

        /// <summary>
        /// The authorize request asks for offline access, forces the consent screen and requests
        /// the full Drive scope, escaped for the query string.
        /// </summary>
        private readonly OAuthSession _session = new OAuthSession("googledrive", AuthorizeUrl, TokenUrl, ClientId, ClientSecret,
            "&access_type=offline&prompt=consent&scope=" + Uri.EscapeDataString(Scope));

        public string ProviderName => "Google Drive";
        public eCloudProvider ProviderType => eCloudProvider.GoogleDrive;
        /// <summary>
        /// Signed in only while a token exists and its ExpiresAt lies in the future in UTC.
        /// </summary>
        public bool IsAuthenticated => _session.Token != null && _session.Token.ExpiresAt > DateTime.UtcNow;
        public string WebUrl => "https://drive.google.com/drive/my-drive";
        private string CacheId => _session.Token?.AccountId;

        #region Authentication

        public Task<bool> TryAutoLoginAsync(CancellationToken cancellationToken = default(CancellationToken))
            => _session.TryAutoLoginAsync();

        public async Task<bool> LoginAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!await _session.LoginAsync(cancellationToken))
                return false;
            // An account id that came with the token is kept as it is.
            if (_session.Token.AccountId != null)
                return true;

            // The token answer names no account: the cache key is the user's permission id
            var about = await _session.SendAsync(HttpMethod.Get, ApiBaseUrl + "/about?fields=user(permissionId)", null, cancellationToken);
            _session.Token.AccountId = about["user"]?["permissionId"]?.ToString();
            // The token is saved again so the account id, which CacheId reads, is still there
            // after an automatic login.
            _session.Save();
            return true;
        }

        public Task LogoutAsync()
        {
            _session.Logout();
            return Task.CompletedTask;
        }

        #endregion

        #region Storage Quota

        /// <summary>
        /// Quota of the whole Google account; what Gmail and Google Photos use is reported as system bytes.
        /// </summary>
        public async Task<StorageQuota> GetQuotaAsync()
        {
            try
            {
                // Only the storageQuota fields are requested.
                var response = await _session.SendAsync(HttpMethod.Get, ApiBaseUrl + "/about?fields=storageQuota");
                var quota = response["storageQuota"];
                long usage = quota?["usage"]?.Value<long>() ?? 0;
                return new StorageQuota
                {
                    TotalBytes = quota?["limit"]?.Value<long>() ?? 0,
                    UsedBytes = usage,
                    SystemBytes = usage - (quota?["usageInDrive"]?.Value<long>() ?? usage)
                };
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[GoogleDrive] GetQuotaAsync ERROR: {ex.GetType().Name} - {ex.Message}");
                // On failure the caller gets a quota with default values.
                return new StorageQuota();
            }
        }

        #endregion

        #region File Listing

        /// <summary>
        /// First run: changes start token, then files.list over all pages.
        /// Next runs: changes.list from the cached token → only changed files.
        /// Invalid token: clears the cache and lists everything again.
        /// </summary>
        public async Task<List<CloudFile>> GetFilesAsync(
            string path = "/",
            IProgress<long> progress = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await CloudCache.SyncAsync("googledrive", CacheId, cache => SyncAsync(cache, progress, cancellationToken));
        }

        /// <summary>
        /// Merges all pages of a new listing (no cache) or of the changes since the cached token into the file list,
        /// rebuilds the paths from the parent ids and saves the list with the next change token.
        /// </summary>
        private async Task<List<CloudFile>> SyncAsync(CloudCacheData cache, IProgress<long> progress, CancellationToken cancellationToken)
        {
            var fileMap = new Dictionary<string, CloudFile>();
            var folderPaths = new Dictionary<string, string>();
            var parents = new Dictionary<string, string>();   // parent id of every item: the paths are built anew below
            // Cached items with a ParentId go back into parents so their path can be rebuilt; a
            // cached folder without one keeps its stored full path as a known folder path.
            foreach (var f in cache?.Files ?? new List<CloudFile>())
            {
                fileMap[f.Id] = f;
                if (f.ParentId != null) parents[f.Id] = f.ParentId;
                else if (f.IsFolder) folderPaths[f.Id] = f.Path.TrimEnd('/') + "/" + f.Name;
            }

            // Without a cache the start token is fetched before the full listing, so the next
            // run's changes begin no later than the listing did.
            string changeToken = cache?.DeltaToken
                ?? (await _session.SendAsync(HttpMethod.Get, ApiBaseUrl + "/changes/startPageToken", null, cancellationToken))["startPageToken"].ToString();
            // The full listing asks only for untrashed files owned by the user, 1000 per page; the
            // change listing asks for changes with their file and the new start token.
            string pageUrl = cache == null
                ? ApiBaseUrl + "/files?q=trashed%3Dfalse%20and%20%27me%27%20in%20owners&pageSize=1000&fields=nextPageToken,files(" + FileFields + ")&pageToken="
                : ApiBaseUrl + "/changes?pageSize=1000&fields=nextPageToken,newStartPageToken,changes(fileId,removed,file(" + FileFields + "))&pageToken=";
            // The full listing starts with an empty page token; the change listing starts at the
            // cached token.
            string pageToken = cache == null ? "" : changeToken;

            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var response = await _session.SendAsync(HttpMethod.Get, pageUrl + Uri.EscapeDataString(pageToken), null, cancellationToken);

                // A full-listing page carries "files" and a change page carries "changes", so one
                // loop handles both.
                foreach (var item in response["files"] ?? response["changes"])
                {
                    var file = cache == null ? item : item["file"];
                    var id = cache == null ? item["id"].ToString() : item["fileId"].ToString();
                    // Removed changes may carry no file, hence the null checks; trashed items and
                    // items not owned by the user also leave the map.
                    if (item["removed"]?.Value<bool>() == true || file?["trashed"]?.Value<bool>() == true || file?["ownedByMe"]?.Value<bool>() == false)
                    {
                        fileMap.Remove(id);
                        continue;
                    }

                    fileMap[id] = new CloudFile
                    {
                        Id = id,
                        Name = file["name"]?.ToString(),
                        Size = file["size"]?.Value<long>() ?? 0,
                        IsFolder = file["mimeType"]?.ToString() == FolderMimeType,
                        Hash = file["md5Checksum"]?.ToString(),
                        ModifiedAt = file["modifiedTime"]?.Value<DateTime>() ?? DateTime.MinValue,
                        WebUrl = file["webViewLink"]?.ToString(),
                        ParentId = file["parents"]?.First?.ToString()
                    };
                    // A null parent is stored too and later resolves to the root.
                    parents[id] = file["parents"]?.First?.ToString();
                    // The cached path of a listed folder is dropped, so a renamed or moved folder
                    // gets its path rebuilt.
                    folderPaths.Remove(id);
                }

                progress?.Report(fileMap.Values.Where(f => !f.IsFolder).Sum(f => f.Size));

                // A missing or empty nextPageToken ends the loop.
                pageToken = response["nextPageToken"]?.ToString();
                if (string.IsNullOrEmpty(pageToken))
                {
                    // Only the last change page carries newStartPageToken; a full listing has none
                    // and keeps the token fetched before it.
                    changeToken = response["newStartPageToken"]?.ToString() ?? changeToken;
                    break;
                }
            }

            // Full path of a folder; the root and folders outside the listing (shared) are "/"
            string FolderPath(string folderId)
            {
                if (folderId == null) return "/";
                if (folderPaths.TryGetValue(folderId, out var known)) return known;
                // A folder that was not listed (for example the root or a shared parent), or one
                // without a known parent, resolves to "/".
                if (!parents.TryGetValue(folderId, out var parentId) || !fileMap.TryGetValue(folderId, out var folder)) return "/";
                // Each path is stored as it is computed: if folder B's parent is A and A's parent
                // is not listed, A becomes "/A" and B "/A/B".
                return folderPaths[folderId] = FolderPath(parentId).TrimEnd('/') + "/" + folder.Name;
            }
            // Parent entries of items no longer in the map are skipped; every remaining item gets
            // the path of its parent folder.
            foreach (var pair in parents.Where(p => fileMap.ContainsKey(p.Key)))
                fileMap[pair.Key].Path = FolderPath(pair.Value);

            var result = fileMap.Values.ToList();
            // The list is saved with the token at which the next run's change listing will start.
            CloudCache.Save("googledrive", CacheId, changeToken, result);
            return result;
        }

        #endregion

        #region Items

        public async Task<bool> DeleteFileAsync(string fileId)
        {
            try
            {
                // The id is escaped into the URL path; any exception is logged and reported as
                // false.
                await _session.SendAsync(HttpMethod.Delete, ApiBaseUrl + "/files/" + Uri.EscapeDataString(fileId));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[GoogleDrive] DeleteFileAsync ERROR: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// The item's page in the Drive web app (webViewLink).
        /// </summary>
        public async Task<string> GetItemWebUrlAsync(string itemId, string itemPath = null)
        {
            // Without an id there is nothing to look up; the path argument is not used here.
            if (string.IsNullOrEmpty(itemId)) return null;
            try
            {
                var response = await _session.SendAsync(HttpMethod.Get, ApiBaseUrl + "/files/" + Uri.EscapeDataString(itemId) + "?fields=webViewLink");
                // Only webViewLink is requested, and it is null when the answer has none.
                return response["webViewLink"]?.ToString();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[GoogleDrive] GetItemWebUrlAsync ERROR: {ex.Message}");
                return null;
            }
        }

        public Task OpenInBrowserAsync(string url)
        {
            // An empty or null URL, such as a failed link lookup returns, opens nothing.
            if (!string.IsNullOrEmpty(url))
                Globals.OpenUrl(url);
            return Task.CompletedTask;
        }

        #endregion
    }
}
