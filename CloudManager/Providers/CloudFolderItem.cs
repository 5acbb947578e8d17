using System;
using System.Collections.Generic;
using System.Linq;

namespace CloudManager.Providers
{
	public class StorageQuota
	{
		public long TotalBytes { get; set; }
		public long UsedBytes { get; set; }
		/// <summary>
		/// This goes negative if UsedBytes exceeds TotalBytes, because nothing clamps it.
		/// </summary>
		public long FreeBytes { get { return TotalBytes - UsedBytes; } }
		/// <summary>
		/// Vom Provider als System-Belegung gemeldete Bytes.
		/// </summary>
		public long SystemBytes { get; set; }
	}

	public class CloudFolderItem
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Path { get; set; }
		public long Size { get; set; }
		public bool IsFolder { get; set; }
		public FileCategory Category { get; set; }
		public CloudFolderItem Parent { get; set; }
		public List<CloudFolderItem> Children { get; set; }

		public CloudFolderItem()
		{
			Children = new List<CloudFolderItem>();
			Category = FileCategory.Other;
		}

		/// <summary>
		/// Baut aus einer flachen List von CloudFile einen Tree.
		/// Jeder CloudFile hat Path (Verzeichnis) und Name (Dateiname), z.B.:
		/// - Path = "/", Name = "App.sln"  -> Root/App.sln  (IsFolder=false)
		/// - Path = "/picwith/cloudstorage", Name = "GridScrollCtrl.xaml" -> Root/picwith/cloudstorage/GridScrollCtrl.xaml (IsFolder=false)
		/// - Path = "/picwith/cloudstorage", Name = "Views" -> IsFolder=true (der Folder SELBST ist die Datei)
		///   Dann wird ein Folder-Knoten "/picwith/cloudstorage/Views" mit IsFolder=true angelegt
		/// </summary>
		public static CloudFolderItem BuildTree(List<CloudFile> files)
		{
			// Root-Knoten anlegen
			CloudFolderItem root = new CloudFolderItem
			{
				Name = "Root",
				Path = "/",
				IsFolder = true
			};

			// Alle Ordner erstellen
			Dictionary<string, CloudFolderItem> folderDict = new Dictionary<string, CloudFolderItem>(StringComparer.OrdinalIgnoreCase);
			// Keys compare case-insensitively, so "/Docs" and "/docs" end up as one folder node.
			folderDict["/"] = root;

			// CloudFiles die selbst Ordner sind, als Folder-Knoten registrieren
			foreach (CloudFile f in files.Where(f => f.IsFolder))
			{
				// Pfad des Folders selbst zusammensetzen
				string folderPath = (f.Path + "/" + f.Name).Replace("//", "/");
				// The Replace above turns a root entry into "/Views" instead of "//Views". If two
				// entries give the same path, the first one keeps its Id.
				if (!folderDict.ContainsKey(folderPath))
				{
					CloudFolderItem folder = new CloudFolderItem
					{
						Id = f.Id,
						Name = f.Name,
						Path = folderPath,
						IsFolder = true,
						// Normale Ordner zeigen ihre echte Ordnergroesse (rekursiv aus Kindern berechnet).
						Size = 0
					};
					folderDict[folderPath] = folder;
				}
			}

			// Alle Dateien einordnen
			foreach (CloudFile f in files.Where(f => !f.IsFolder))
			{
				// Pfad des Ordners (z.B. "/picwith/cloudstorage")
				string dirPath = f.Path ?? "/";

				// Ordner im Dictionary suchen/erstellen
				if (!folderDict.ContainsKey(dirPath))
				{
					// Rekursiv fehlende Ordner anlegen
					string[] parts = dirPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
					string currentPath = "/";
					foreach (string part in parts)
					{
						// Every prefix gets registered, e.g. "/a/b" adds "/a" and then "/a/b".
						// These nodes carry no Id.
						string nextPath = currentPath == "/" ? "/" + part : currentPath + "/" + part;
						if (!folderDict.ContainsKey(nextPath))
						{
							CloudFolderItem newFolder = new CloudFolderItem
							{
								Name = part,
								Path = nextPath,
								IsFolder = true
							};
							folderDict[nextPath] = newFolder;
						}
						currentPath = nextPath;
					}
				}

				CloudFolderItem fileNode = new CloudFolderItem
				{
					Id = f.Id,
					Name = f.Name,
					Path = dirPath + "/" + f.Name,
					IsFolder = false,
					Size = f.Size,
					Category = f.Category
				};

				// Zum Eltern-Ordner hinzufügen
				if (folderDict.ContainsKey(dirPath))
				{
					fileNode.Parent = folderDict[dirPath];
					folderDict[dirPath].Children.Add(fileNode);
				}
				else
				{
					// Fallback: direkt an Root
					fileNode.Parent = root;
					// This is reached only when dirPath is not in the "/a/b" form, e.g. "a/b" or
					// "/a/", since the loop above registers only that form.
					root.Children.Add(fileNode);
				}
			}

			// Alle Folder-Knoten die noch nicht in einem Parent hängen (z.B. aus CloudFiles.IsFolder = true)
			// in ihren richtigen Parent einhängen
			foreach (KeyValuePair<string, CloudFolderItem> kvp in folderDict.ToList())
			{
				// Skipping the root keeps it from being attached to itself.
				if (kvp.Key == "/") continue;
				CloudFolderItem folder = kvp.Value;
				// Folders are attached only here, so a null Parent means the folder is not placed
				// yet. Each folder is added exactly once.
				if (folder.Parent == null)
				{
					int idx = kvp.Key.LastIndexOf('/');
					// For example, "/a/b" gives "/a", while "/a" (idx 0) gives "/".
					string parentPath = (idx <= 0) ? "/" : kvp.Key.Substring(0, idx);
					if (folderDict.ContainsKey(parentPath))
					{
						folder.Parent = folderDict[parentPath];
						folderDict[parentPath].Children.Add(folder);
					}
					else
					{
						// Fallback: direkt an Root
						folder.Parent = root;
						root.Children.Add(folder);
					}
				}
			}

			// Gesamtgröße berechnen (von unten nach oben)
			CalculateFolderSize(root);

			// Sortieren: Ordner nach Größe absteigend + sortiert in jedem Folder
			SortChildren(root);

			return root;
		}

		/// <summary>
		/// Entfernt die uebergebenen geloeschten Files aus dem bestehenden Tree, ohne den ganzen
		/// Tree neu zu bauen. Ordner selbst bleiben erhalten - nur diese Dateien werden entfernt
		/// und ihre Groesse wird von allen uebergeordneten Ordnern abgezogen.
		/// </summary>
		public static void RemoveFiles(CloudFolderItem root, List<CloudFile> deletedFiles)
		{
			if (root == null || deletedFiles == null || deletedFiles.Count == 0) return;
			// Only files are matched. Folder entries in deletedFiles are ignored.
			HashSet<string> deletedPaths = new HashSet<string>(
				deletedFiles.Where(f => !f.IsFolder).Select(f => (f.Path ?? "/") + "/" + f.Name),
				StringComparer.OrdinalIgnoreCase);
			RemoveFromSubtree(root, deletedPaths);
		}

		private static void RemoveFromSubtree(CloudFolderItem folder, HashSet<string> deletedPaths)
		{
			if (folder.Children == null) return;
			// Walking backwards keeps RemoveAt from shifting children that have not been visited
			// yet.
			for (int i = folder.Children.Count - 1; i >= 0; i--)
			{
				CloudFolderItem child = folder.Children[i];
				if (!child.IsFolder && deletedPaths.Contains(child.Path))
				{
					long removedSize = child.Size;
					// The size is taken off every ancestor up to the root, so totals stay correct
					// without recomputing. The sort order is not refreshed.
					folder.Children.RemoveAt(i);
					// Groesse von diesem Ordner aufwaerts zum Root abziehen
					for (CloudFolderItem p = folder; p != null; p = p.Parent)
						p.Size -= removedSize;
				}
				else if (child.IsFolder)
				{
					// Folders themselves are never removed, even when they become empty.
					RemoveFromSubtree(child, deletedPaths);
				}
			}
		}

		private static long CalculateFolderSize(CloudFolderItem folder)
		{
			if (!folder.IsFolder) return folder.Size;
			long total = 0;
			foreach (CloudFolderItem child in folder.Children)
			{
				total += CalculateFolderSize(child);
			}
			// This overwrites any earlier Size, so a folder's size is always the sum of its
			// subtree.
			folder.Size = total;
			return total;
		}

		private static void SortChildren(CloudFolderItem folder)
		{
			if (!folder.IsFolder) return;

			// This runs after CalculateFolderSize, so folders compare by their totals. Files and
			// folders are mixed together, largest first.
			folder.Children.Sort((a, b) => b.Size.CompareTo(a.Size));

			foreach (CloudFolderItem child in folder.Children)
			{
				SortChildren(child);
			}
		}
	}
}
