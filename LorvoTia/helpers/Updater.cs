/*
 * Checks for, downloads and launches program updates through one lazily created shared instance.
 * IsUpdateAvailableCheckAsync asks the update server once per process and stores the parsed
 * version and download URI in CurrentUpdate; IsUpdateAvailable then just reads that result.
 * StartDownload saves the installer to a temp file with a WebClient built per download and
 * released after completion or cancel, forwarding progress and completion through the two events.
 * ExecuteUpdate starts the saved file if it exists.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using LorvoTia.Core.Helpers;

namespace LorvoTia.helpers
{
    internal class Updater
    {
        /// <summary>
        /// Lazy defaults to thread-safe creation, so concurrent first calls share one instance.
        /// </summary>
        private static readonly Lazy<Updater> instance = new Lazy<Updater>(() => new Updater());
        public static Updater Instance
        {
            get
            {
                return instance.Value;
            }
        }

        public event DownloadProgressChangedEventHandler ProgressChanged;
        public event AsyncCompletedEventHandler DownloadComplete;

        private WebClient _downloadClient;

        /// <summary>
        /// Newtonsoft matches property names case-insensitively, so "version" and "uri" fill these
        /// too.
        /// </summary>
        private class UpdateServerResponse
        {
            public string Version { get; set; }

            public string Uri { get; set; }
        }

        private UpdateServerResponse CurrentUpdate { get; set; }

        /// <summary>
        /// Temp folder, PatchID, running version and ".exe" joined, e.g. PatchID "P" and version
        /// "1.2.3" give "P1.2.3.exe" in the temp folder.
        /// </summary>
        private static string DownloadPath
        {
            get
            {
                return System.IO.Path.GetTempPath() + AppSettings.PatchID + Globals.MainExeVersion + ".exe";
            }
        }

        private bool UpdateAvailable { get; set; }

        private bool CheckedForUpdate { get; set; }

        private Updater()
        {
        }

        /// <summary>
        /// Starts the downloaded file with /NoCheckForUpdate and returns true; returns false when
        /// no file is at DownloadPath.
        /// </summary>
        public bool ExecuteUpdate()
        {
            if (System.IO.File.Exists(DownloadPath))
            {
                Process.Start(DownloadPath, @"/NoCheckForUpdate");
                return true;
            }

            return false;
        }

        private void InitWebClient()
        {
            _downloadClient = new WebClient();
            // Progress is re-raised with the Updater as sender, while completion keeps the
            // WebClient as sender.
            _downloadClient.DownloadProgressChanged += (me, e) =>
            {
                ProgressChanged?.Invoke(this, e);
            };
            _downloadClient.DownloadFileCompleted += DownloadCompleted;
        }

        private void DeInitWebClient()
        {
            _downloadClient?.Dispose();
            _downloadClient = null;
        }

        private string BuildRequestURL()
        {
            string url = AppSettings.UpdateURL;

            if (string.IsNullOrEmpty(url))
            {
                Logger.Instance.Error("No update url defined");
                // An empty result makes IsUpdateAvailableCheckAsync skip the request.
                return "";
            }

            // When the configured URL already has a query, the "?" becomes "&": "u?a=1" turns into
            // "u?a=1&program=P&program_version=V".
            string pattern = "{0}?program={1}&program_version={2}";
            if (url.Contains("?"))
            {
                pattern = pattern.Replace("?", "&");
            }

            string ret = string.Format(pattern, url, AppSettings.PatchID, Globals.MainExeVersion);
            Logger.Instance.Info("Check for update: " + ret);

            return ret;
        }

        /// <summary>
        /// Retrieves a value indicating whether an update is available, avoiding to query the server again if uncertain.
        /// </summary>
        /// <remarks>Call this after <see cref="Updater.IsUpdateAvailableCheckAsync"/>!</remarks>
        public bool IsUpdateAvailable
        {
            get
            {
                return (CurrentUpdate != null);
            }
        }

        /// <summary>
        /// Queries Patch-Server if an update is available.
        /// Only the initial query is blocking/awaited, all other calls return immediately. 
        /// </summary>
        /// <returns>Whether an update is available or not.</returns>
        public async Task<bool> IsUpdateAvailableCheckAsync()
        {
            // The flag is set before the await, so a call made while the first request is still
            // running returns false at once instead of querying again.
            if (!CheckedForUpdate)
            {
                Logger.Instance.Debug("Check for update online");

                CheckedForUpdate = true;

                string url = BuildRequestURL();
                if (!string.IsNullOrEmpty(url))
                {
                    HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(url);
                    try
                    {
                        using (var webRes = (HttpWebResponse)await webReq.GetResponseAsync())
                        using (var s = webRes.GetResponseStream())
                        using (var sr = new System.IO.StreamReader(s))
                        {
                            try
                            {
                                // A JSON null body gives null, meaning no update; parse errors are
                                // logged and also leave null.
                                CurrentUpdate = JsonConvert.DeserializeObject<UpdateServerResponse>(sr.ReadToEnd());
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.Exception(ex, "Updater", false, false);
                                CurrentUpdate = null;
                            }
                        }
                    }
                    catch (WebException webEx)
                    {
                        // Network and HTTP status failures arrive here and leave CurrentUpdate
                        // null.
                        Logger.Instance.Exception(webEx, "Updater webEx", false, false);
                    }
                }
            }

            return CurrentUpdate != null;
        }

        public Task StartDownload()
        {
            Logger.Instance.Info("Start update download");

            // A new client is made for each download unless one is still busy.
            if (_downloadClient?.IsBusy != true)
            {
                InitWebClient();
            }
            else
            {
                return Task.CompletedTask; // the running download goes on and reports through DownloadComplete
            }

            return _downloadClient?.DownloadFileTaskAsync(new Uri(CurrentUpdate.Uri), DownloadPath);
        }

        public void CancelDownload()
        {
            if (_downloadClient?.IsBusy == true)
            {
                Logger.Instance.Info("Update download canceled");

                _downloadClient.CancelAsync();
                DeInitWebClient();
            }
        }

        /// <summary>
        /// Subscribers are notified before the client is released.
        /// </summary>
        private void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadComplete?.Invoke(sender, e);
            DeInitWebClient();
        }
    }
}
