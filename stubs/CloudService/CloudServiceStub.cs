// Stand-in for the cloud services CloudManager talks to: Microsoft Graph (OneDrive), the Dropbox API v2 and
// the Google Drive API v3, which cannot be reached here. One small HTTP server on 127.0.0.1 that holds files in
// memory and answers the quota, listing (paged, with change tokens), item URL and delete requests of the three
// providers, under /onedrive, /dropbox and /googledrive. Every request needs "Authorization: Bearer <token>".
// Sign-in (MSAL, the browser flows) is not part of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CloudService
{
	public class CloudServiceStub : IDisposable
	{
		private class Item
		{
			public string Id, Name, ParentId, Hash;
			public bool IsFolder, Deleted, Shared;
			public long Size, Seq;
			public DateTime Modified;
		}

		public const string RootId = "root";
		private readonly List<Item> _items = new List<Item>();
		private readonly HttpListener _listener = new HttpListener();
		private readonly string _token;
		private long _seq;
		private long _validSince;

		/// <summary>Base address, e.g. "http://127.0.0.1:1234/".</summary>
		public string Url { get; }
		/// <summary>Most items one listing page returns.</summary>
		public int PageSize { get; set; } = 1000;
		public long TotalBytes { get; set; } = 5L * 1024 * 1024 * 1024;
		/// <summary>Account usage outside the drive (Google: Gmail, Photos).</summary>
		public long OtherBytes { get; set; }
		/// <summary>Listed items (entries, changes) served so far.</summary>
		public int ItemsServed { get; private set; }
		public long UsedBytes { get { lock (_items) return _items.Where(i => !i.Deleted && !i.Shared).Sum(i => i.Size); } }

		public CloudServiceStub(string token)
		{
			_token = token;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add(Url);
			_listener.Start();
			_listener.BeginGetContext(OnRequest, null);
		}

		public string AddFolder(string parentId, string name) => Add(parentId, name, true, 0, null);
		/// <param name="shared">owned by another user, shared with this one (Google Drive lists it unless asked for the owner's files)</param>
		public string AddFile(string parentId, string name, long size, string hash = null, bool shared = false) => Add(parentId, name, false, size, hash, shared);

		private string Add(string parentId, string name, bool isFolder, long size, string hash, bool shared = false)
		{
			lock (_items)
			{
				var item = new Item { Id = "f" + (_items.Count + 1), Name = name, ParentId = parentId, IsFolder = isFolder, Size = size, Hash = hash, Shared = shared, Modified = DateTime.UtcNow, Seq = ++_seq };
				_items.Add(item);
				return item.Id;
			}
		}

		/// <summary>Deletes an item (a folder with its contents); false if there is no such item.</summary>
		public bool Remove(string id)
		{
			lock (_items)
			{
				Item item = Find(id);
				if (item == null) return false;
				item.Deleted = true;
				item.Seq = ++_seq;
				foreach (Item child in _items.Where(i => i.ParentId == id && !i.Deleted).ToList())
					Remove(child.Id);
				return true;
			}
		}

		/// <summary>Renames an item; the changes list the item alone, not its contents (as Microsoft Graph and Google Drive do).</summary>
		public void Rename(string id, string name)
		{
			// For Dropbox the changes show the renamed item alone under its new path. The real
			// list_folder/continue also reports a deleted entry for the old path and, in a
			// recursive listing, the moved contents.
			lock (_items)
			{
				Item item = Find(id);
				item.Name = name;
				item.Seq = ++_seq;
			}
		}

		/// <summary>Change tokens handed out so far stop working (as the services do after a while): 410.</summary>
		public void ExpireChangeTokens()
		{
			lock (_items) _validSince = _seq + 1;
		}

		private Item Find(string id) => _items.FirstOrDefault(i => i.Id == id && !i.Deleted);

		private string FullPath(Item item)
		{
			Item parent = _items.FirstOrDefault(i => i.Id == item.ParentId);
			return (parent == null ? "" : FullPath(parent)) + "/" + item.Name;
		}

		/// <summary>
		/// One page of the items changed after "since" (all live items for since 0), up to the sequence number the
		/// listing started at. Cursor: "since:offset:end". Returns the next page's cursor, or null and the change
		/// token (the cursor for the changes after this listing) when this is the last page.
		/// </summary>
		private List<Item> Page(string cursor, out string next, out string changeToken)
		{
			long[] c = (string.IsNullOrEmpty(cursor) ? "0:0:0" : cursor).Split(':').Select(long.Parse).ToArray();
			long since = c[0], offset = c[1], end = c[2] == 0 ? _seq : c[2];
			// An expired cursor gives 410 for all three providers; the real Dropbox
			// list_folder/continue reports it as a 409 with a reset error instead.
			if (since > 0 && since < _validSince)
				throw new TimeoutException("change token expired");
			List<Item> all = _items.Where(i => i.Seq > since && i.Seq <= end && (since > 0 || !i.Deleted)).OrderBy(i => i.Seq).ToList();
			List<Item> page = all.Skip((int)offset).Take(PageSize).ToList();
			ItemsServed += page.Count;
			bool more = offset + page.Count < all.Count;
			next = more ? since + ":" + (offset + page.Count) + ":" + end : null;
			changeToken = end + ":0:0";
			return page;
		}

		private void OnRequest(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = _listener.EndGetContext(result);
				_listener.BeginGetContext(OnRequest, null);
			}
			catch (Exception)
			{
				return; // stopped
			}

			int status = 200;
			JToken answer;
			try
			{
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
				lock (_items)
				{
					if (context.Request.Headers["Authorization"] != "Bearer " + _token)
						(status, answer) = (401, new JObject { ["error"] = "invalid_token" });
					else
						(status, answer) = path[0] switch
						{
							"onedrive" => OneDrive(context.Request.HttpMethod, path, context.Request.QueryString["token"]),
							"dropbox" => Dropbox(string.Join("/", path.Skip(1)), body.Length > 0 && body != "null" ? JObject.Parse(body) : new JObject()),
							"googledrive" => GoogleDrive(context.Request.HttpMethod, path, context.Request.QueryString["pageToken"], context.Request.QueryString["q"] ?? ""),
							_ => (404, null)
						};
				}
			}
			catch (Exception ex)
			{
				(status, answer) = (ex is TimeoutException ? 410 : 500, new JObject { ["error"] = ex.Message });
			}

			context.Response.StatusCode = status;
			if (answer != null)
			{
				byte[] data = Encoding.UTF8.GetBytes(answer.ToString());
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(data, 0, data.Length);
			}
			context.Response.Close();
		}

		#region OneDrive (Microsoft Graph v1.0)
		private (int, JToken) OneDrive(string method, string[] path, string token)
		{
			string route = string.Join("/", path.Skip(1));
			if (route == "me/drive")
				return (200, new JObject { ["id"] = "drive1", ["quota"] = new JObject { ["total"] = TotalBytes, ["used"] = UsedBytes, ["remaining"] = TotalBytes - UsedBytes } });
			if (route == "me/drive/root/delta")
			{
				var value = new JArray(Page(token, out string next, out string changeToken).Select(i => i.Deleted
					? new JObject { ["id"] = i.Id, ["deleted"] = new JObject { ["state"] = "deleted" } }
					: new JObject
					{
						["id"] = i.Id, ["name"] = i.Name, ["size"] = i.Size, ["lastModifiedDateTime"] = i.Modified,
						["parentReference"] = new JObject { ["id"] = i.ParentId },
						[i.IsFolder ? "folder" : "file"] = i.IsFolder ? new JObject() : new JObject { ["hashes"] = new JObject { ["sha1Hash"] = i.Hash } }
					}));
				if (string.IsNullOrEmpty(token))
					value.Insert(0, new JObject { ["id"] = RootId, ["name"] = "root", ["root"] = new JObject(), ["folder"] = new JObject() });
				string link = Url + "onedrive/me/drive/root/delta?token=";
				return (200, next != null
					? new JObject { ["value"] = value, ["@odata.nextLink"] = link + next }
					: new JObject { ["value"] = value, ["@odata.deltaLink"] = link + changeToken });
			}
			if (path.Length == 5 && route.StartsWith("me/drive/items/"))
			{
				Item item = Find(path[4]);
				if (item == null) return (404, new JObject { ["error"] = new JObject { ["code"] = "itemNotFound" } });
				if (method == "DELETE") { Remove(item.Id); return (204, null); }
				// The webUrl points at this server, not at a OneDrive web page as the real
				// service's does.
				return (200, new JObject { ["id"] = item.Id, ["webUrl"] = Url + "web" + FullPath(item) });
			}
			return (404, null);
		}
		#endregion

		#region Dropbox (API v2, RPC endpoints take and answer JSON)
		private JObject DropboxEntry(Item i)
		{
			string full = FullPath(i);
			var entry = new JObject { [".tag"] = i.Deleted ? "deleted" : i.IsFolder ? "folder" : "file", ["name"] = i.Name, ["path_lower"] = full.ToLowerInvariant(), ["path_display"] = full };
			if (!i.Deleted) entry["id"] = "id:" + i.Id;
			if (!i.Deleted && !i.IsFolder) { entry["size"] = i.Size; entry["content_hash"] = i.Hash; entry["server_modified"] = i.Modified.ToString("yyyy-MM-ddTHH:mm:ssZ"); }
			return entry;
		}

		private (int, JToken) Dropbox(string route, JObject args)
		{
			switch (route)
			{
				case "users/get_space_usage":
					return (200, new JObject { ["used"] = UsedBytes, ["allocation"] = new JObject { [".tag"] = "individual", ["allocated"] = TotalBytes } });
				case "files/list_folder":
				case "files/list_folder/continue":
					// The path and recursive arguments are ignored and every item of the account
					// is listed; the real list_folder lists only the given folder, and its
					// subfolders only when recursive is true.
					var entries = new JArray(Page(args["cursor"]?.ToString(), out string next, out string changeToken).Select(DropboxEntry));
					return (200, new JObject { ["entries"] = entries, ["cursor"] = next ?? changeToken, ["has_more"] = next != null });
				case "files/get_metadata":
				case "files/delete_v2":
					string p = args["path"]?.ToString() ?? "";
					Item item = p.StartsWith("id:") ? Find(p.Substring(3)) : _items.FirstOrDefault(i => !i.Deleted && FullPath(i).Equals(p, StringComparison.OrdinalIgnoreCase));
					if (item == null) return (409, new JObject { ["error_summary"] = "path_lookup/not_found/" });
					JObject metadata = DropboxEntry(item);
					if (route == "files/get_metadata") return (200, metadata);
					Remove(item.Id);
					return (200, new JObject { ["metadata"] = metadata });
			}
			return (404, null);
		}
		#endregion

		#region Google Drive (API v3)
		private JObject GoogleFile(Item i)
		{
			var file = new JObject
			{
				["id"] = i.Id, ["name"] = i.Name, ["mimeType"] = i.IsFolder ? "application/vnd.google-apps.folder" : "application/octet-stream",
				["parents"] = new JArray(i.ParentId), ["modifiedTime"] = i.Modified, ["ownedByMe"] = !i.Shared, ["webViewLink"] = Url + "web" + FullPath(i)
			};
			if (!i.IsFolder) { file["size"] = i.Size.ToString(); file["md5Checksum"] = i.Hash; }
			return file;
		}

		private (int, JToken) GoogleDrive(string method, string[] path, string pageToken, string query)
		{
			string route = string.Join("/", path.Skip(1));
			switch (route)
			{
				case "about":
					return (200, new JObject
					{
						["user"] = new JObject { ["permissionId"] = "user1" },
						["storageQuota"] = new JObject { ["limit"] = TotalBytes.ToString(), ["usage"] = (UsedBytes + OtherBytes).ToString(), ["usageInDrive"] = UsedBytes.ToString() }
					});
				case "changes/startPageToken":
					return (200, new JObject { ["startPageToken"] = _seq + ":0:0" });
				case "files":
				{
					// Of the q query only the text 'me' in owners has an effect; the real
					// files.list applies the whole query, e.g. trashed = false or a parent folder.
					var files = new JArray(Page(pageToken, out string next, out _).Where(i => !(i.Shared && query.Contains("'me' in owners"))).Select(GoogleFile));
					var answer = new JObject { ["files"] = files };
					if (next != null) answer["nextPageToken"] = next;
					return (200, answer);
				}
				case "changes":
				{
					var changes = new JArray(Page(pageToken, out string next, out string changeToken).Select(i => i.Deleted
						? new JObject { ["fileId"] = i.Id, ["removed"] = true }
						: new JObject { ["fileId"] = i.Id, ["removed"] = false, ["file"] = GoogleFile(i) }));
					var answer = new JObject { ["changes"] = changes };
					answer[next != null ? "nextPageToken" : "newStartPageToken"] = next ?? changeToken;
					return (200, answer);
				}
			}
			if (path.Length == 3 && path[1] == "files")
			{
				Item item = Find(path[2]);
				if (item == null) return (404, new JObject { ["error"] = new JObject { ["code"] = 404 } });
				if (method == "DELETE") { Remove(item.Id); return (204, null); }
				return (200, GoogleFile(item));
			}
			return (404, null);
		}
		#endregion

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
