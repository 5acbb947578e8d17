using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using LorvoTia.Core.Helpers;

namespace CloudManager.Providers
{
    /// <summary>
    /// OneDrive provider implementation using MSAL and Microsoft Graph API v1.0.
    /// Users customize the ClientId below with their own Azure App Registration.
    /// </summary>
    public class OneDriveProvider : ICloudStorageProvider
    {
        private const string ClientId = "YOUR_CLIENT_ID";
        /// <summary>
        /// The "consumers" authority accepts only personal Microsoft accounts.
        /// </summary>
        private const string Authority = "https://login.microsoftonline.com/consumers";
        /// <summary>
        /// Must not end with '/', because relative paths start with '/'. It must also match the
        /// base of the links Graph returns, since it is stripped from them by plain text
        /// replacement.
        /// </summary>
        private readonly string GraphBaseUrl = ConfigurationManager.AppSettings["CloudManager_OneDriveApiUrl"] ?? "https://graph.microsoft.com/v1.0";
        private static readonly string[] Scopes = { "Files.ReadWrite.All", "User.Read" };

        private IPublicClientApplication _msalClient;
        private AuthenticationResult _authResult;
        private static readonly HttpClient _httpClient = new HttpClient();
        private string _defaultBrowserProcess;
        private bool _sessionPreWarmed;

        public string ProviderName => "OneDrive";
        public eCloudProvider ProviderType => eCloudProvider.OneDrive;
        /// <summary>
        /// True until the exact expiry time, whereas EnsureTokenAsync already refreshes five
        /// minutes earlier.
        /// </summary>
        public bool IsAuthenticated => _authResult != null && _authResult.ExpiresOn > DateTimeOffset.UtcNow;
        public string WebUrl
        {
            get { return "https://onedrive.live.com"; }
        }
        /// <summary>
        /// Null until a token has been acquired. It keys the delta cache per account.
        /// </summary>
        private string CacheId => _authResult?.UniqueId;

        public OneDriveProvider()
        {
            // The loopback redirect URI is required for the system-browser sign-in used in
            // LoginAsync.
            _msalClient = PublicClientApplicationBuilder.Create(ClientId)
                .WithAuthority(Authority, true)
                .WithRedirectUri("http://127.0.0.1")
                .Build();

            EnableTokenCache();
        }

        /// <summary>
        /// Starts with a token acquired elsewhere (tests hand one in for the stand-in service).
        /// </summary>
        internal OneDriveProvider(AuthenticationResult authResult) : this()
        {
            _authResult = authResult;
        }

        /// <summary>
        /// Enables persistent token cache to survive app restarts.
        /// Without this, login is required every time the app restarts.
        /// </summary>
        private void EnableTokenCache()
        {
            // Same path as in LogoutAsync; keep the two in step.
            var cacheFilePath = Path.Combine(AppSettings.AppDataPath, "onedrive_token_cache.bin");

            // Register cache serialization callbacks
            _msalClient.UserTokenCache.SetBeforeAccess(args =>
            {
                try
                {
                    if (File.Exists(cacheFilePath))
                    {
                        byte[] data = File.ReadAllBytes(cacheFilePath);
                        // Merges the file into the in-memory cache rather than replacing it. A
                        // read error is only logged, and silent sign-in then finds no account.
                        args.TokenCache.DeserializeMsalV3(data, shouldClearExistingCache: false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error($"OneDrive token cache read error: {ex.Message}");
                }
            });

            _msalClient.UserTokenCache.SetAfterAccess(args =>
            {
                // Writes only when MSAL changed the cache, so plain reads never rewrite the file.
                if (args.HasStateChanged)
                {
                    try
                    {
                        byte[] data = args.TokenCache.SerializeMsalV3();
                        File.WriteAllBytes(cacheFilePath, data);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error($"OneDrive token cache write error: {ex.Message}");
                    }
                }
            });
        }

        #region Authentication

        /// <summary>
        /// Silently acquires a cached token from the persistent cache.
        /// Returns true if a valid cached account exists (no browser needed).
        /// Returns false if no cached account or silent acquisition fails.
        /// </summary>
        public async Task<bool> TryAutoLoginAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                var accounts = await _msalClient.GetAccountsAsync();
                // Only the first cached account is used; any further accounts are ignored.
                var firstAccount = accounts.FirstOrDefault();
                if (firstAccount == null)
                    return false;

                _authResult = await _msalClient
                    .AcquireTokenSilent(Scopes, firstAccount)
                    .ExecuteAsync(cancellationToken);

                return true;
            }
            catch (OperationCanceledException)
            {
                // Rethrown so that cancellation is not mistaken for "no saved sign-in".
                throw;
            }
            catch (Exception)
            {
                // Silent acquisition failed (token expired beyond refresh, user revoked, etc.)
                return false;
            }
        }

        public async Task<bool> LoginAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Try cached token first (no UI)
                var accounts = await _msalClient.GetAccountsAsync();
                var firstAccount = accounts.FirstOrDefault();
                if (firstAccount != null)
                {
                    try
                    {
                        _authResult = await _msalClient
                            .AcquireTokenSilent(Scopes, firstAccount)
                            .ExecuteAsync(cancellationToken);
                        return true;
                    }
                    catch (MsalUiRequiredException)
                    {
                        // Token expired, need interactive login — fall through
                    }
                }

                // Interactive login (opens system browser) — runs on top of splash
                _authResult = await _msalClient
                    .AcquireTokenInteractive(Scopes)
                    .WithUseEmbeddedWebView(false)
                    .ExecuteAsync(cancellationToken);

                return true;
            }
            catch (MsalException ex)
            {
                Logger.Instance.Error($"[OneDrive] LoginAsync MsalException: {ex.ErrorCode} - {ex.Message}");
                return false;
            }
            catch (OperationCanceledException)
            {
                throw; // User cancelled
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[OneDrive] LoginAsync ERROR: {ex.GetType().Name} - {ex.Message}");
                return false;
            }
        }

        public async Task LogoutAsync()
        {
            try
            {
                var accounts = await _msalClient.GetAccountsAsync();
                foreach (var account in accounts)
                {
                    // Each removal changes the cache, so the after-access callback rewrites the
                    // file. The file is therefore deleted only after all removals.
                    await _msalClient.RemoveAsync(account);
                }
                _authResult = null;
                // Cleared so that the next browser open warms a session for the new sign-in.
                _sessionPreWarmed = false;

                // Delete cached token file
                var cacheFilePath = Path.Combine(AppSettings.AppDataPath, "onedrive_token_cache.bin");
                if (File.Exists(cacheFilePath))
                    File.Delete(cacheFilePath);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"OneDrive logout error: {ex.Message}");
            }
        }

        #endregion

        #region Storage Quota

        public async Task<StorageQuota> GetQuotaAsync()
        {
            try
            {
                var response = await GraphGetAsync("/me/drive");
                var quota = response["quota"];

                return new StorageQuota
                {
                    TotalBytes = quota?["total"]?.Value<long>() ?? 0,
                    UsedBytes = quota?["used"]?.Value<long>() ?? 0
                };
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[OneDrive] GetQuotaAsync ERROR: {ex.GetType().Name} - {ex.Message}");
                return new StorageQuota();
            }
        }

        #endregion

        #region File Listing

        /// <summary>
        /// Root method: checks cache first (delta sync), falls back to full sync.
        /// First run: Full enumeration via /delta, save delta link.
        /// Next runs: Delta sync from cached link → only changed items.
        /// Invalid token: auto-clears cache, falls back to full sync.
        /// </summary>
        public async Task<List<CloudFile>> GetFilesAsync(
            string path = "/",
            IProgress<long> progress = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var totalSw = Stopwatch.StartNew();

            // Cancellation keeps the cache. Any other delta failure clears it and falls back to a
            // full enumeration.
            var cache = CloudCache.Load("onedrive", CacheId);
            if (cache != null)
            {
                try
                {
                    var delta = await DeltaSyncAsync(cache, progress, cancellationToken);
                    totalSw.Stop();
                    return delta;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                    // Delta sync failed (expired token, network error) → full sync
                    CloudCache.Clear("onedrive", CacheId);
                }
            }

            // First run or cache cleared → full enumeration
            var fullSync = await FullSyncAsync(progress, cancellationToken);
            totalSw.Stop();
            return fullSync;
        }

        /// <summary>
        /// First run: Full delta enumeration from /me/drive/root/delta.
        /// Saves the @odata.deltaLink for future incremental syncs.
        /// </summary>
        private async Task<List<CloudFile>> FullSyncAsync(
            IProgress<long> progress, CancellationToken cancellationToken)
        {
            var allFiles = new List<CloudFile>();
            long totalBytes = 0;
            var folderCount = 0;
            var fileCount = 0;
            string deltaLink = null;
            var totalSw = Stopwatch.StartNew();
            var folderPaths = new Dictionary<string, string>();

            try
            {
                // ONE call to /delta gets ALL items tree-wide!
                var nextUrl = "/me/drive/root/delta?$select=id,name,size,file,folder,parentReference,lastModifiedDateTime&$top=1000";

                int pageCount = 0;
                while (!string.IsNullOrEmpty(nextUrl))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    pageCount++;

                    var pageSw = Stopwatch.StartNew();
                    var response = await GraphGetAsync(nextUrl, cancellationToken);
                    pageSw.Stop();

                    var items = response["value"] as JArray;
                    if (items == null) break;

                    int pageFolders = 0, pageFiles = 0, pageDeleted = 0;
                    long pageBytes = 0;

                    foreach (var item in items)
                    {
                        // Skip deleted items
                        if (item["deleted"] != null) { pageDeleted++; continue; }

                        // Skip root item
                        if (item["root"] != null) continue;

                        var isFolder = item["folder"] != null;
                        var size = item["size"]?.Value<long>() ?? 0;
                        // Needs the parent folder to appear earlier in the pages; a child whose
                        // folder has not been seen yet gets "/".
                        var parentPath = ResolveParentPath(item, folderPaths);

                        allFiles.Add(new CloudFile
                        {
                            Id = item["id"]?.ToString(),
                            Name = item["name"]?.ToString(),
                            Path = parentPath,
                            ParentId = item["parentReference"]?["id"]?.ToString(),
                            Size = size,
                            IsFolder = isFolder,
                            Hash = item["file"]?["hashes"]?["sha1Hash"]?.ToString(),
                            ModifiedAt = item["lastModifiedDateTime"]?.Value<DateTime>() ?? DateTime.MinValue
                        });

                        if (!isFolder)
                        {
                            totalBytes += size;
                            pageBytes += size;
                            pageFiles++;
                            fileCount++;
                        }
                        else
                        {
                            pageFolders++;
                            folderCount++;
                        }
                    }

                    // Reports the running total of file bytes once per page, not per item.
                    progress?.Report(totalBytes);

                    // Check for next page or delta link
                    nextUrl = response["@odata.nextLink"]?.ToString();
                    if (!string.IsNullOrEmpty(nextUrl))
                    {
                        // nextLink is absolute. Stripping the base lets GraphGetAsync add it back,
                        // and an absolute link that does not match is used as is.
                        nextUrl = nextUrl.Replace(GraphBaseUrl, "");
                    }
                    else
                    {
                        // Last page — get the delta link for future syncs
                        deltaLink = response["@odata.deltaLink"]?.ToString();
                        break;
                    }
                }

                totalSw.Stop();

                // Save cache with delta link
                if (!string.IsNullOrEmpty(deltaLink))
                {
                    CloudCache.Save("onedrive", CacheId, deltaLink, allFiles);
                }

            }
            catch (OperationCanceledException)
            {
                totalSw.Stop();
                throw;
            }
            catch (Exception ex)
            {
                totalSw.Stop();
                Logger.Instance.Error($"[OneDrive] FullSync ERROR after {totalSw.ElapsedMilliseconds}ms: {ex.GetType().Name} - {ex.Message}");
                Logger.Instance.Error($"[OneDrive] StackTrace: {ex.StackTrace}");
                throw;
            }

            return allFiles;
        }

        /// <summary>
        /// Subsequent runs: Delta sync from cached link.
        /// Returns only changed files (added/modified/deleted) + unchanged cached files.
        /// Typically covers &lt; 100 items — much faster than full enumeration.
        /// </summary>
        private async Task<List<CloudFile>> DeltaSyncAsync(
            CloudCacheData cache, IProgress<long> progress, CancellationToken cancellationToken)
        {
            var totalSw = Stopwatch.StartNew();

            // Start with cached files as a Dictionary for efficient merge
            var fileMap = new Dictionary<string, CloudFile>(StringComparer.OrdinalIgnoreCase);
            var folderPaths = new Dictionary<string, string>();
            long totalBytes = 0;

            var loopCount = 0;
            foreach (var f in cache.Files)
            {
                fileMap[f.Id] = f;
                // Folder paths are rebuilt from Path and Name. Example: Path "/" and Name "Docs"
                // give "/Docs"; Path "/Docs" and Name "Work" give "/Docs/Work".
                if (f.IsFolder) folderPaths[f.Id] = f.Path.TrimEnd('/') + "/" + f.Name;
                if (!f.IsFolder) totalBytes += f.Size;

                loopCount++;
                // Reports progress every 500 cached items so large caches show movement while
                // loading.
                if (loopCount % 500 == 0) progress?.Report(totalBytes);
            }

            progress?.Report(totalBytes);

            var deltaToken = cache.DeltaToken;
            // Imported old cache: normalize full URL → path to avoid double-base-URL
            if (deltaToken.StartsWith("http"))
                deltaToken = deltaToken.Replace(GraphBaseUrl, "");

            int added = 0, modified = 0, deleted = 0;
            string deltaLink = null;

            int pageCount = 0;
            while (!string.IsNullOrEmpty(deltaToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                pageCount++;

                var response = await GraphGetAsync(deltaToken, cancellationToken);
                var items = response["value"] as JArray;

                if (items != null)
                {
                    foreach (var item in items)
                    {
                        var id = item["id"]?.ToString();
                        if (string.IsNullOrEmpty(id)) continue;

                        // Handle deletions
                        if (item["deleted"] != null)
                        {
                            // Counts only items that were actually in the cache. Descendants stay
                            // in the map unless the delta lists them too.
                            if (fileMap.Remove(id)) { deleted++; }
                            continue;
                        }

                        // Skip root
                        if (item["root"] != null) continue;

                        var isFolder = item["folder"] != null;
                        var size = item["size"]?.Value<long>() ?? 0;
                        var parentPath = ResolveParentPath(item, folderPaths);

                        var file = new CloudFile
                        {
                            Id = id,
                            Name = item["name"]?.ToString(),
                            Path = parentPath,
                            ParentId = item["parentReference"]?["id"]?.ToString(),
                            Size = size,
                            IsFolder = isFolder,
                            Hash = item["file"]?["hashes"]?["sha1Hash"]?.ToString(),
                            ModifiedAt = item["lastModifiedDateTime"]?.Value<DateTime>() ?? DateTime.MinValue
                        };

                        // Upsert into map
                        if (fileMap.ContainsKey(id)) { modified++; }
                        else { added++; }

                        fileMap[id] = file;
                    }
                }

                // Recompute byte count from the merged map
                totalBytes = fileMap.Values.Where(f => !f.IsFolder).Sum(f => f.Size);
                progress?.Report(totalBytes);

                // Check for more pages or final delta link
                deltaToken = response["@odata.nextLink"]?.ToString();
                if (!string.IsNullOrEmpty(deltaToken))
                {
                    deltaToken = deltaToken.Replace(GraphBaseUrl, "");
                }
                else
                {
                    deltaLink = response["@odata.deltaLink"]?.ToString();
                    break;
                }
            }

            // A renamed or moved folder comes alone: its unchanged contents are placed again below it by their parent ids
            string FolderPath(string folderId) => folderId != null && fileMap.TryGetValue(folderId, out var folder)
                ? FolderPath(folder.ParentId).TrimEnd('/') + "/" + folder.Name : "/";
            // Items whose parent id is not in the map, such as children of the skipped root, get
            // "/". Example: B inside A inside the root gives "/A".
            foreach (var f in fileMap.Values.Where(f => f.ParentId != null))
                f.Path = FolderPath(f.ParentId);

            var result = fileMap.Values.ToList();

            totalSw.Stop();

            // Save updated cache with new delta link
            if (!string.IsNullOrEmpty(deltaLink))
            {
                CloudCache.Save("onedrive", CacheId, deltaLink, result);
            }

            return result;
        }


        /// <summary>
        /// Parent path from parentReference.id (delta results carry no parentReference.path).
        /// Folders register their own path for their children; unknown parents (the root) give "/".
        /// </summary>
        private static string ResolveParentPath(JToken item, Dictionary<string, string> folderPaths)
        {
            var parentId = item["parentReference"]?["id"]?.ToString();
            // Parents outside the map, including the drive root, give "/".
            if (parentId == null || !folderPaths.TryGetValue(parentId, out var parentPath))
                parentPath = "/";
            if (item["folder"] != null)
                folderPaths[item["id"].ToString()] = parentPath.TrimEnd('/') + "/" + item["name"];
            return parentPath;
        }

        #endregion

        #region Graph API Helper

        /// <summary>
        /// Makes authenticated GET request to Microsoft Graph API.
        /// </summary>
        private async Task<JObject> GraphGetAsync(string relativeUrl, CancellationToken cancellationToken = default(CancellationToken))
        {
            await EnsureTokenAsync();

            // Absolute URLs from nextLink or deltaLink pass through unchanged.
            var url = relativeUrl.StartsWith("http") ? relativeUrl : GraphBaseUrl + relativeUrl;

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authResult.AccessToken);

            var response = await _httpClient.SendAsync(request, cancellationToken);

            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Logger.Instance.Error($"[OneDrive] GraphGetAsync FAILED: {response.StatusCode} - {content.Substring(0, Math.Min(500, content.Length))}");
                throw new HttpRequestException($"Graph API {response.StatusCode}: {content}");
            }

            return JObject.Parse(content);
        }

        /// <summary>
        /// Deletes an item from OneDrive by its ID.
        /// </summary>
        public async Task<bool> DeleteFileAsync(string fileId)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                await EnsureTokenAsync();
                
                // DELETE /me/drive/items/{item-id}
                // Note: The full URL is built here because GraphGetAsync is for GET queries
                var url = $"{GraphBaseUrl}/me/drive/items/{fileId}";
                
                var request = new HttpRequestMessage(HttpMethod.Delete, url);
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _authResult.AccessToken);

                var response = await _httpClient.SendAsync(request);
                sw.Stop();

                // Any 2xx status counts as deleted. Other statuses return false without logging.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                sw.Stop();
                Logger.Instance.Error($"[OneDrive] DeleteFileAsync ERROR in {sw.ElapsedMilliseconds}ms: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Fetches the exact download URL or web URL for a specific OneDrive item ID (file or folder).
        /// Handles the instant-fetch requirement for attachments in the Results Window.
        /// </summary>
        public async Task<string> GetItemWebUrlAsync(string itemId, string itemPath = null)
        {
            // Returns null without a request for an empty id, and on any failure.
            if (string.IsNullOrEmpty(itemId)) return null;
            try
            {
                // GET /me/drive/items/{item-id}?$select=@microsoft.graph.downloadUrl,webUrl
                var url = "/me/drive/items/" + itemId + "?$select=@microsoft.graph.downloadUrl,webUrl";
                var response = await GraphGetAsync(url);
                // The webUrl opens the item in the OneDrive web app (not the download URL)
                return response["webUrl"]?.ToString();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[OneDrive] GetItemWebUrlAsync ERROR: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Opens a URL in the user's PREFERRED browser (not system default).
        /// Pre-warms a new session for the preferred browser on first use, then opens URL.
        /// Subsequent calls skip pre-warming since the session is already logged in.
        /// </summary>
        public async Task OpenInBrowserAsync(string url)
        {
            if (string.IsNullOrEmpty(url)) return;

            // If we already pre-warmed this session AND preferred browser is running, just open URL directly
            if (_sessionPreWarmed && IsBrowserRunning())
            {
                Globals.OpenUrl(url);
                return;
            }

            // First call: pre-warm session by opening OneDrive homepage
            // This ensures SSO/cookies are loaded before opening the actual file/folder
            Globals.OpenUrl(WebUrl);
            // The fixed three-second wait gives the home page time to sign in before the item URL
            // opens in the same browser.
            await Task.Delay(3000);
            _sessionPreWarmed = true;

            Globals.OpenUrl(url);
        }

        /// <summary>
        /// Checks if the user's default browser is currently running.
        /// </summary>
        private bool IsBrowserRunning()
        {
            if (_defaultBrowserProcess == null)
                _defaultBrowserProcess = DetectDefaultBrowser() ?? "";

            if (string.IsNullOrEmpty(_defaultBrowserProcess))
                return Process.GetProcessesByName("chrome").Length > 0 
                    || Process.GetProcessesByName("msedge").Length > 0
                    || Process.GetProcessesByName("firefox").Length > 0;

            return Process.GetProcessesByName(_defaultBrowserProcess).Length > 0;
        }

        /// <summary>
        /// Detects the user's actual default (system) browser from Windows registry.
        /// </summary>
        private string DetectDefaultBrowser()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\https\UserChoice"))
                {
                    var progId = key?.GetValue("ProgId")?.ToString();
                    if (progId != null)
                    {
                        // The first match wins. The returned names are process names without
                        // ".exe", as GetProcessesByName expects.
                        if (progId.Contains("Chrome")) return "chrome";
                        if (progId.Contains("Firefox")) return "firefox";
                        if (progId.Contains("Edge") || progId.Contains("MSEdge")) return "msedge";
                        if (progId.Contains("Brave")) return "brave";
                        if (progId.Contains("Opera")) return "opera";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[OneDrive] DetectDefaultBrowser ERROR: {ex.Message}");
            }

            return null; // null = not detected, IsBrowserRunning will check all major browsers
        }

        /// <summary>
        /// Ensures access token is valid. Silent refresh if needed.
        /// </summary>
        private async Task EnsureTokenAsync()
        {
            // Same five-minute margin as OAuthSession.
            if (_authResult != null && _authResult.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(5))
                return;

            var accounts = await _msalClient.GetAccountsAsync();
            var account = accounts.FirstOrDefault();

            if (account != null)
            {
                // A failed silent refresh throws to the caller. In GetFilesAsync that clears the
                // delta cache before the full sync is attempted.
                _authResult = await _msalClient
                    .AcquireTokenSilent(Scopes, account)
                    .ExecuteAsync();
            }
            else
            {
                throw new InvalidOperationException("No cached account. Login required.");
            }
        }

        #endregion
    }
}
