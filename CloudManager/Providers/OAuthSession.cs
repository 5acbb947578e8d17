using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorvoTia.Core.Helpers;
using CloudManager.Properties;

namespace CloudManager.Providers
{
	/// <summary>
	/// Gespeicherter OAuth-Token eines Providers (Dropbox, Google Drive).
	/// </summary>
	public class OAuthToken
	{
		public string AccessToken { get; set; }
		public string RefreshToken { get; set; }
		public DateTime ExpiresAt { get; set; }   // UTC
		public string AccountId { get; set; }
	}

	/// <summary>
	/// Sign-in of Dropbox and Google Drive: OAuth 2.0 authorization code flow with PKCE in the system browser,
	/// redirected to a loopback port of this machine; the token is kept in a file in AppDataPath and refreshed
	/// when it runs out. Sends the authenticated API requests of both providers.
	/// </summary>
	internal class OAuthSession
	{
		/// <summary>
		/// One client is shared by every session. It holds no per-session headers; the bearer token
		/// is set on each request instead.
		/// </summary>
		private static readonly HttpClient _httpClient = new HttpClient();
		private readonly string _name;
		private readonly string _authorizeUrl;
		private readonly string _tokenUrl;
		private readonly string _clientId;
		private readonly string _clientSecret;
		/// <summary>
		/// Appended unescaped after the state parameter, so it must start with '&amp;' and already
		/// be URL-encoded.
		/// </summary>
		private readonly string _extraAuthorizeParams;

		public OAuthToken Token { get; private set; }

		public OAuthSession(string name, string authorizeUrl, string tokenUrl, string clientId, string clientSecret, string extraAuthorizeParams)
		{
			_name = name;
			_authorizeUrl = authorizeUrl;
			_tokenUrl = tokenUrl;
			_clientId = clientId;
			_clientSecret = clientSecret;
			_extraAuthorizeParams = extraAuthorizeParams;
		}

		private static string GetTokenPath(string name)
		{
			return Path.Combine(AppSettings.AppDataPath, name + "_token.json");
		}

		/// <summary>
		/// Overwrites any earlier file. Saving a null token writes "null", which TryAutoLoginAsync
		/// reads back as no token.
		/// </summary>
		internal static void SaveToken(string name, OAuthToken token)
		{
			File.WriteAllText(GetTokenPath(name), JsonConvert.SerializeObject(token));
		}

		/// <summary>
		/// Loads the saved token and refreshes it if needed. False if there is none or it cannot be refreshed.
		/// </summary>
		public async Task<bool> TryAutoLoginAsync()
		{
			try
			{
				string path = GetTokenPath(_name);
				if (!File.Exists(path)) return false;
				Token = JsonConvert.DeserializeObject<OAuthToken>(File.ReadAllText(path));
				if (Token == null) return false;
				// A failed refresh throws here, and the catch then clears Token so a stale token
				// never stays loaded.
				await EnsureTokenAsync();
				return true;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error($"[{_name}] TryAutoLoginAsync ERROR: {ex.Message}");
				Token = null;
				return false;
			}
		}

		/// <summary>
		/// Saved token first (no UI); else opens the provider's sign-in page in the system browser
		/// and waits for its redirect to 127.0.0.1.
		/// </summary>
		public async Task<bool> LoginAsync(CancellationToken cancellationToken)
		{
			if (await TryAutoLoginAsync())
				return true;

			// 32 random bytes give a 43-character verifier. Its SHA-256 (32 bytes) gives a
			// 43-character challenge, and the 16-byte state gives 22 characters.
			string verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
			string challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
			string state = Base64Url(RandomNumberGenerator.GetBytes(16));

			// Port 0 lets the OS choose a free loopback port. The resulting redirect URI must be
			// sent unchanged again in the code exchange.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				string redirectUri = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
				Globals.OpenUrl(_authorizeUrl + "?response_type=code&client_id=" + Uri.EscapeDataString(_clientId)
					+ "&redirect_uri=" + Uri.EscapeDataString(redirectUri) + "&code_challenge=" + challenge
					+ "&code_challenge_method=S256&state=" + state + _extraAuthorizeParams);

				System.Collections.Specialized.NameValueCollection query;
				// Only the first connection is accepted and only its request line is read. A
				// missing line becomes an empty query, which the state check rejects.
				using (TcpClient client = await listener.AcceptTcpClientAsync(cancellationToken))
				using (NetworkStream stream = client.GetStream())
				{
					// "GET /?code=...&state=... HTTP/1.1"
					string requestLine = await new StreamReader(stream).ReadLineAsync(cancellationToken) ?? "";
					string[] parts = requestLine.Split(' ');
					// Example: "GET /?code=abc&state=xyz HTTP/1.1" gives parts[1] =
					// "/?code=abc&state=xyz", and the part from '?' on is parsed.
					query = HttpUtility.ParseQueryString(parts.Length > 1 && parts[1].Contains('?') ? parts[1].Substring(parts[1].IndexOf('?')) : "");
					byte[] page = Encoding.UTF8.GetBytes("<html><body style=\"font-family:sans-serif;text-align:center\"><h2>" + Resources.LoginDoneHeadline
						+ "</h2><p>" + Resources.LoginDoneCloseBrowser + "</p></body></html>");
					// Content-Length counts UTF-8 bytes, not characters, because the resource
					// texts may contain non-ASCII letters.
					byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n");
					await stream.WriteAsync(header, cancellationToken);
					await stream.WriteAsync(page, cancellationToken);
				}

				// A state that differs from this attempt's value means the redirect did not come
				// from this sign-in. On refusal the provider sends "error" instead of "code".
				if (query["state"] != state || string.IsNullOrEmpty(query["code"]))
				{
					Logger.Instance.Error($"[{_name}] LoginAsync refused: {query["error"]}");
					return false;
				}

				Token = await RequestTokenAsync(new Dictionary<string, string>
				{
					{ "grant_type", "authorization_code" },
					{ "code", query["code"] },
					{ "redirect_uri", redirectUri },
					{ "code_verifier", verifier }
				});
				if (Token == null)
					return false;
				Save();
				return true;
			}
			finally
			{
				// Runs on every path, including cancellation while waiting for the redirect, so
				// the port is always released.
				listener.Stop();
			}
		}

		public void Logout()
		{
			Token = null;
			string path = GetTokenPath(_name);
			if (File.Exists(path))
				File.Delete(path);
		}

		/// <summary>
		/// Saves the current token (after sign-in, refresh or when the account id is known).
		/// </summary>
		public void Save()
		{
			SaveToken(_name, Token);
		}

		/// <summary>
		/// Ensures access token is valid. Refreshes it with the refresh token if needed.
		/// </summary>
		private async Task EnsureTokenAsync()
		{
			if (Token == null)
				throw new InvalidOperationException("No token. Login required.");
			// Refreshes when less than five minutes remain. Example: a token expiring at 12:03 is
			// refreshed at 12:00 and reused at 11:50.
			if (Token.ExpiresAt > DateTime.UtcNow.AddMinutes(5))
				return;

			OAuthToken refreshed = await RequestTokenAsync(new Dictionary<string, string>
			{
				{ "grant_type", "refresh_token" },
				{ "refresh_token", Token.RefreshToken }
			});
			if (refreshed == null)
				throw new InvalidOperationException("Token refresh failed. Login required.");
			Token = refreshed;
			Save();
		}

		private async Task<OAuthToken> RequestTokenAsync(Dictionary<string, string> form)
		{
			// Mutates the caller's dictionary. client_secret is sent only when one was configured;
			// PKCE alone is used otherwise.
			form["client_id"] = _clientId;
			if (_clientSecret != null) form["client_secret"] = _clientSecret;
			var response = await _httpClient.PostAsync(_tokenUrl, new FormUrlEncodedContent(form));
			string content = await response.Content.ReadAsStringAsync();
			if (!response.IsSuccessStatusCode)
			{
				Logger.Instance.Error($"[{_name}] Token request FAILED: {response.StatusCode} - {content}");
				return null;
			}
			JObject json = JObject.Parse(content);
			return new OAuthToken
			{
				AccessToken = json["access_token"]?.ToString(),
				RefreshToken = json["refresh_token"]?.ToString() ?? Token?.RefreshToken,
				ExpiresAt = DateTime.UtcNow.AddSeconds(json["expires_in"]?.Value<int>() ?? 3600),
				AccountId = json["account_id"]?.ToString() ?? Token?.AccountId
			};
		}

		/// <summary>
		/// Makes an authenticated request (JSON body if given) and returns the JSON answer (empty for no content).
		/// </summary>
		public async Task<JObject> SendAsync(HttpMethod method, string url, JToken body = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			await EnsureTokenAsync();

			var request = new HttpRequestMessage(method, url);
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token.AccessToken);
			if (body != null)
				request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");

			var response = await _httpClient.SendAsync(request, cancellationToken);
			string content = await response.Content.ReadAsStringAsync();
			if (!response.IsSuccessStatusCode)
			{
				Logger.Instance.Error($"[{_name}] {method} {url} FAILED: {response.StatusCode} - {content.Substring(0, Math.Min(500, content.Length))}");
				throw new HttpRequestException($"{_name} API {response.StatusCode}: {content}");
			}
			// An empty body, as with 204 No Content, yields an empty object. A body that is not a
			// JSON object throws.
			return string.IsNullOrEmpty(content) ? new JObject() : JObject.Parse(content);
		}

		private static string Base64Url(byte[] data)
		{
			// URL-safe Base64 without padding. Example: bytes FB FF give "+/8=", which becomes
			// "-_8".
			return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}
	}
}
