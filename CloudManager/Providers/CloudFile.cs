using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CloudManager.Providers
{
	/// <summary>
	/// Eine Datei oder ein Ordner in der Cloud. Path ist der Eltern-Ordner ("/" fuer Root, sonst "/a/b").
	/// </summary>
	public class CloudFile
	{
		// Category file extensions
		internal static readonly HashSet<string> PhotoExtensions = new(StringComparer.OrdinalIgnoreCase)
		{ ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tiff", ".tif", ".webp", ".heic", ".heif", ".raw", ".svg", ".ico" };
		internal static readonly HashSet<string> VideoExtensions = new(StringComparer.OrdinalIgnoreCase)
		{ ".mp4", ".avi", ".mkv", ".mov", ".wmv", ".flv", ".webm", ".m4v", ".mpg", ".mpeg", ".3gp", ".ts" };
		internal static readonly HashSet<string> DocumentExtensions = new(StringComparer.OrdinalIgnoreCase)
		{ ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt", ".rtf", ".odt", ".ods", ".odp", ".csv", ".epub" };
		internal static readonly HashSet<string> MusicExtensions = new(StringComparer.OrdinalIgnoreCase)
		{ ".mp3", ".wav", ".flac", ".aac", ".ogg", ".wma", ".m4a", ".opus", ".aiff", ".alac" };

		public string Id { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// The full path is Path without its trailing "/", then "/", then Name. Path "/a" with Name
		/// "b.txt" gives "/a/b.txt", and Path "/" gives "/b.txt".
		/// </summary>
		public string Path { get; set; }
		public string ParentId { get; set; }   // id of the parent folder (OneDrive, Google Drive): a renamed folder comes alone in the changes
		public long Size { get; set; }
		public bool IsFolder { get; set; }
		public string Hash { get; set; }
		public DateTime ModifiedAt { get; set; }
		public string WebUrl { get; set; }

		/// <summary>
		/// This is derived from Name on each read and left out of the cache file, so editing the
		/// extension sets reclassifies cached entries too.
		/// </summary>
		[JsonIgnore]
		public FileCategory Category
		{
			get
			{
				string ext = CloudFileNameHelper.GetExtensionSafe(Name);
				// The sets ignore case, so ".JPG" is a photo. An extension found in none of them
				// is Other.
				if (PhotoExtensions.Contains(ext)) return FileCategory.Photos;
				if (VideoExtensions.Contains(ext)) return FileCategory.Videos;
				if (DocumentExtensions.Contains(ext)) return FileCategory.Documents;
				if (MusicExtensions.Contains(ext)) return FileCategory.Music;
				return FileCategory.Other;
			}
		}
	}
}
