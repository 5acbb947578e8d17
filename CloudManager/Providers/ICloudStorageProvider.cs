/*
 * Declares what each cloud backend provides: sign-in, quota, file listing with byte progress,
 * deletion and opening items in a browser. It also holds the provider and file category enums that
 * callers use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CloudManager.Providers
{
	public enum eCloudProvider
	{
		None,
		OneDrive,
		Dropbox,
		GoogleDrive
	}

	public enum FileCategory
	{
		Photos,
		Videos,
		Documents,
		Music,
		Other
	}

	public interface ICloudStorageProvider
	{
		// Provider identification
		string ProviderName { get; }
		eCloudProvider ProviderType { get; }

		// Authentication
		bool IsAuthenticated { get; }
		Task<bool> LoginAsync(CancellationToken cancellationToken = default);
		Task<bool> TryAutoLoginAsync(CancellationToken cancellationToken = default);
		Task LogoutAsync();

		// Quota
		Task<StorageQuota> GetQuotaAsync();

		// Files
		Task<List<CloudFile>> GetFilesAsync(
			string path = "/",
			IProgress<long> progress = null,
			CancellationToken cancellationToken = default);

		Task<bool> DeleteFileAsync(string fileId);

		// Web URLs
		string WebUrl { get; }
		/// <summary>
		/// Takes an item id and an optional path. CloudSmartView passes both and skips the call
		/// only when both are empty.
		/// </summary>
		Task<string> GetItemWebUrlAsync(string itemId, string itemPath = null);
		Task OpenInBrowserAsync(string url);
	}
}
