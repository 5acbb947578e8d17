/*
 * Connects the cloud manager to a Dropbox account through an OAuthSession that holds the token and
 * sends each API call. GetFilesAsync hands CloudCache a delegate. SyncAsync either starts a
 * recursive listing or continues from a cached cursor, applies each page to a map keyed by
 * lower-cased path, and saves the map together with the last cursor. CacheId comes from the
 * token's account id, so the cache is kept per account and is null until a token exists. Quota,
 * delete and link lookups catch their exceptions, log them and return an empty quota, false or
 * null.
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
    /// Dropbox provider implementation against the Dropbox HTTP API v2 (sign-in with OAuth 2.0 PKCE in the system browser).
    /// Users customize the AppKey below with their own Dropbox app.
    /// </summary>
    public class DropboxProvider : ICloudStorageProvider
    {
        private const string AppKey = "YOUR_APP_KEY";
        private const string AuthorizeUrl = "https://www.dropbox.com/oauth2/authorize";
        private const string TokenUrl = "https://api.dropboxapi.com/oauth2/token";
        /// <summary>
        /// The app setting CloudManager_DropboxApiUrl replaces the API base URL when present.
        /// </summary>
        private readonly string ApiBaseUrl = ConfigurationManager.AppSettings["CloudManager_DropboxApiUrl"] ?? "https://api.dropboxapi.com/2";

        /// <summary>
        /// The session gets the key "dropbox", no client secret, and an extra authorize parameter
        /// requesting offline access.
        /// </summary>
        private readonly OAuthSession _session = new OAuthSession("dropbox", AuthorizeUrl, TokenUrl, AppKey, null, "&token_access_type=offline");

        public string ProviderName => "Dropbox";
        public eCloudProvider ProviderType => eCloudProvider.Dropbox;
        /// <summary>
        /// Signed in only while a token exists and its ExpiresAt lies in the future in UTC.
        /// </summary>
        public bool IsAuthenticated => _session.Token != null && _session.Token.ExpiresAt > DateTime.UtcNow;
        public string WebUrl => "https://www.dropbox.com/home";
        private string CacheId => _session.Token?.AccountId;

        #region Authentication

        public Task<bool> TryAutoLoginAsync(CancellationToken cancellationToken = default(CancellationToken))
            => _session.TryAutoLoginAsync();

        public Task<bool> LoginAsync(CancellationToken cancellationToken = default(CancellationToken))
            => _session.LoginAsync(cancellationToken);

        public Task LogoutAsync()
        {
            _session.Logout();
            return Task.CompletedTask;
        }

        #endregion

        #region Storage Quota

        public async Task<StorageQuota> GetQuotaAsync()
        {
            try
            {
                // The endpoint takes no arguments, so the body is a JSON null.
                var response = await _session.SendAsync(HttpMethod.Post, ApiBaseUrl + "/users/get_space_usage", JValue.CreateNull());
                // Missing fields become 0 rather than failing.
                return new StorageQuota
                {
                    TotalBytes = response["allocation"]?["allocated"]?.Value<long>() ?? 0,
                    UsedBytes = response["used"]?.Value<long>() ?? 0
                };
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[Dropbox] GetQuotaAsync ERROR: {ex.GetType().Name} - {ex.Message}");
                // On failure the caller gets a quota with default values.
                return new StorageQuota();
            }
        }

        #endregion

        #region File Listing

        /// <summary>
        /// First run: recursive list_folder over all pages; its last cursor is saved with the list.
        /// Next runs: list_folder/continue from the cached cursor → only changed entries.
        /// Invalid cursor: clears the cache and lists everything again.
        /// </summary>
        public async Task<List<CloudFile>> GetFilesAsync(
            string path = "/",
            IProgress<long> progress = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await CloudCache.SyncAsync("dropbox", CacheId, cache => SyncAsync(cache, progress, cancellationToken));
        }

        /// <summary>
        /// Merges all pages from a cursor (cache) or from a new listing (no cache) into the file list and saves it.
        /// </summary>
        private async Task<List<CloudFile>> SyncAsync(CloudCacheData cache, IProgress<long> progress, CancellationToken cancellationToken)
        {
            // Key: lower-cased full path (deleted entries carry no id)
            var fileMap = new Dictionary<string, CloudFile>();
            // Cached entries are re-keyed like path_lower: Path "/" and Name "A.txt" give
            // "/a.txt", Path "/Docs" gives "/docs/a.txt".
            foreach (var f in cache?.Files ?? new List<CloudFile>())
                fileMap[(f.Path.TrimEnd('/') + "/" + f.Name).ToLowerInvariant()] = f;

            // Without a cache the whole account is listed recursively from the root ("" path) in
            // pages of up to 2000 entries; with a cache only the changes since the saved cursor
            // are requested.
            var response = cache == null
                ? await _session.SendAsync(HttpMethod.Post, ApiBaseUrl + "/files/list_folder",
                    new JObject { ["path"] = "", ["recursive"] = true, ["limit"] = 2000 }, cancellationToken)
                : await _session.SendAsync(HttpMethod.Post, ApiBaseUrl + "/files/list_folder/continue",
                    new JObject { ["cursor"] = cache.DeltaToken }, cancellationToken);

            while (true)
            {
                // Entries are applied in order, so a later entry for the same path replaces an
                // earlier one.
                foreach (var entry in response["entries"])
                {
                    var pathLower = entry["path_lower"].ToString();
                    var tag = entry[".tag"].ToString();
                    // Deletion matches by path: removing "/docs" also drops "/docs/a.txt" but not
                    // "/docs2", because of the appended "/".
                    if (tag == "deleted")
                    {
                        // A deleted folder takes its contents with it
                        foreach (var key in fileMap.Keys.Where(k => k == pathLower || k.StartsWith(pathLower + "/")).ToList())
                            fileMap.Remove(key);
                        continue;
                    }

                    var display = entry["path_display"].ToString();
                    // Path is the display path up to its last slash: "/Docs/A.txt" gives "/Docs",
                    // while "/A.txt" (slash at 0) gives "/".
                    var slash = display.LastIndexOf('/');
                    fileMap[pathLower] = new CloudFile
                    {
                        Id = entry["id"]?.ToString(),
                        Name = entry["name"]?.ToString(),
                        Path = slash <= 0 ? "/" : display.Substring(0, slash),
                        Size = entry["size"]?.Value<long>() ?? 0,
                        IsFolder = tag == "folder",
                        Hash = entry["content_hash"]?.ToString(),
                        ModifiedAt = entry["server_modified"]?.Value<DateTime>() ?? DateTime.MinValue
                    };
                }

                // After each page the bytes of all files known so far are reported, folders
                // excluded.
                progress?.Report(fileMap.Values.Where(f => !f.IsFolder).Sum(f => f.Size));

                // A missing has_more counts as the last page.
                if (response["has_more"]?.Value<bool>() != true)
                    break;
                // Cancellation is checked only between pages and throws before anything is saved,
                // so the cache keeps its previous cursor and list.
                cancellationToken.ThrowIfCancellationRequested();
                response = await _session.SendAsync(HttpMethod.Post, ApiBaseUrl + "/files/list_folder/continue",
                    new JObject { ["cursor"] = response["cursor"] }, cancellationToken);
            }

            var result = fileMap.Values.ToList();
            // The cursor of the final page is stored, so the next run continues from exactly this
            // point.
            CloudCache.Save("dropbox", CacheId, response["cursor"]?.ToString(), result);
            return result;
        }

        #endregion

        #region Items

        /// <summary>
        /// Deletes a file or folder (by its "id:..." path).
        /// </summary>
        public async Task<bool> DeleteFileAsync(string fileId)
        {
            try
            {
                await _session.SendAsync(HttpMethod.Post, ApiBaseUrl + "/files/delete_v2", new JObject { ["path"] = fileId });
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[Dropbox] DeleteFileAsync ERROR: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Looks up the item's current path and returns its page in the Dropbox web app
        /// (the folder itself, or the file's folder with the file previewed).
        /// </summary>
        public async Task<string> GetItemWebUrlAsync(string itemId, string itemPath = null)
        {
            // The id is preferred; the path is used only when no id is given.
            string lookup = string.IsNullOrEmpty(itemId) ? itemPath : itemId;
            // No item or the root leads to the home page.
            if (string.IsNullOrEmpty(lookup) || lookup == "/") return WebUrl;
            try
            {
                var response = await _session.SendAsync(HttpMethod.Post, ApiBaseUrl + "/files/get_metadata", new JObject { ["path"] = lookup });
                var display = response["path_display"].ToString();
                if (response[".tag"]?.ToString() == "folder")
                    return WebUrl + EscapePath(display);
                var slash = display.LastIndexOf('/');
                // E.g. "/My Docs/a b.pdf" gives home + "/My%20Docs?preview=a%20b.pdf"; a root file
                // "/a.pdf" gives home + "?preview=a.pdf".
                return WebUrl + EscapePath(display.Substring(0, slash)) + "?preview=" + Uri.EscapeDataString(display.Substring(slash + 1));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[Dropbox] GetItemWebUrlAsync ERROR: {ex.Message}");
                return null;
            }
        }

        private static string EscapePath(string path)
        {
            // Each segment is escaped but the slashes are kept: "/My Docs" becomes "/My%20Docs".
            return Uri.EscapeDataString(path).Replace("%2F", "/");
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
