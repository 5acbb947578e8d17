using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LorvoTia.Core.Helpers;

namespace CloudManager.Providers
{
	/// <summary>
	/// Persistenter Cache der kompletten Cloud-Datei-Liste pro Drive-Identifier,
	/// zusammen mit dem Delta-Token und dem Zeitpunkt des letzten Syncs.
	/// </summary>
	public class CloudCacheData
	{
		public string DeltaToken { get; set; }   // Drive-spezifischer Delta-Token
		public DateTime LastSync { get; set; }   // UTC Zeitstempel des letzten Syncs
		public List<CloudFile> Files { get; set; }
	}

	/// <summary>
	/// Stores one JSON file per provider and drive id under the app data folder.
	/// </summary>
	public static class CloudCache
	{
		/// <summary>
		/// Macht aus einem Drive-Id-String (z.B. "s1-", "Drive:0AAA...", "personal_!XYZ")
		/// einen dateisystemsicheren Schlüssel. Nicht-alphanumerische Zeichen -> "_".
		/// </summary>
		private static string SanitizeId(string id)
		{
			// A null id gives an empty key. Every character outside ASCII letters, digits, "_" and
			// "-" becomes "_", so "Drive:0AAA" yields "Drive_0AAA".
			return Regex.Replace(id ?? "", @"[^a-zA-Z0-9_\-]", "_");
		}

		private static string GetCachePath(string provider, string driveId)
		{
			// The provider is lower-cased, so "Dropbox" and "dropbox" share one file, e.g.
			// "cloudcache_dropbox_Drive_0AAA.json".
			string file = "cloudcache_" + provider.ToLower() + "_" + SanitizeId(driveId) + ".json";
			return Path.Combine(AppSettings.AppDataPath, file);
		}

		/// <summary>
		/// Liest den Cache von der Platte. Gibt null zurück wenn nicht vorhanden oder ungültig.
		/// </summary>
		public static CloudCacheData Load(string provider, string driveId)
		{
			if (string.IsNullOrEmpty(driveId)) return null;
			try
			{
				string path = GetCachePath(provider, driveId);
				if (!File.Exists(path)) return null;
				string json = File.ReadAllText(path);
				CloudCacheData cache = JsonConvert.DeserializeObject<CloudCacheData>(json);
				// A change sync cannot start without a token, so such a file counts as absent and
				// the caller lists everything.
				if (cache == null || cache.Files == null || string.IsNullOrEmpty(cache.DeltaToken)) return null;
				return cache;
			}
			catch (Exception ex)
			{
				// A read or parse error also counts as no cache.
				Logger.Instance.Error("[CloudCache] Load " + provider + " ERROR: " + ex.Message);
				return null;
			}
		}

		public static void Save(string provider, string driveId, string deltaToken, List<CloudFile> files)
		{
			if (string.IsNullOrEmpty(driveId)) return;
			try
			{
				CloudCacheData data = new CloudCacheData();
				data.DeltaToken = deltaToken;
				data.LastSync = DateTime.UtcNow;
				data.Files = files;
				string json = JsonConvert.SerializeObject(data);
				File.WriteAllText(GetCachePath(provider, driveId), json);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error("[CloudCache] Save " + provider + " ERROR: " + ex.Message);
			}
		}

		/// <summary>
		/// Syncs from the cached list and its change token if there is one (sync gets the cache),
		/// else lists everything (sync gets null). A failed change sync clears the cache and lists everything.
		/// </summary>
		public static async Task<List<CloudFile>> SyncAsync(string provider, string driveId, Func<CloudCacheData, Task<List<CloudFile>>> sync)
		{
			CloudCacheData cache = Load(provider, driveId);
			if (cache != null)
			{
				try
				{
					return await sync(cache);
				}
				catch (OperationCanceledException)
				{
					// Cancellation passes through, so a cancelled change sync neither clears the
					// cache nor starts a full listing.
					throw;
				}
				catch (Exception ex)
				{
					Logger.Instance.Error("[CloudCache] Change sync " + provider + " failed, full sync: " + ex.Message);
					// Clearing first means that if the full listing also fails, the next run does
					// not retry the rejected token.
					Clear(provider, driveId);
				}
			}
			// Errors from the full listing reach the caller.
			return await sync(null);
		}

		public static void Clear(string provider, string driveId)
		{
			if (string.IsNullOrEmpty(driveId)) return;
			try
			{
				string path = GetCachePath(provider, driveId);
				if (File.Exists(path)) File.Delete(path);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error("[CloudCache] Clear " + provider + " ERROR: " + ex.Message);
			}
		}
	}
}
