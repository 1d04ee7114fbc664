// Stand-in for Unity's WWW (UnityEngine), for running the game outside Unity: real HTTP through the host map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable, IHostWait
	{
		static readonly HttpClient http = new HttpClient(new SocketsHttpHandler { UseCookies = false, UseProxy = false, AllowAutoRedirect = false });

		readonly Task task;
		volatile bool done;
		long received, expected = -1;
		string err;
		byte[] data = new byte[0];
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		AssetBundle bundle;

		readonly string url;

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.HeaderDict()) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			task = Task.Run(() => Send(url, postData, headers, null));
		}

		WWW(string url, string cacheFile, bool cached)
		{
			this.url = url;
			if (cached) { data = File.ReadAllBytes(cacheFile); received = data.Length; done = true; task = Task.CompletedTask; }
			else task = Task.Run(() => Send(url, null, null, cacheFile));
		}

		// Gets the bundle from the cache of this data folder, or downloads it and keeps it there.
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string file = Caching.PathFor(url, version);
			return new WWW(url, file, File.Exists(file));
		}

		async Task Send(string u, byte[] post, Dictionary<string, string> hdr, string cacheFile)
		{
			try
			{
				string target = Host.MapUrl(u);
				// A host not registered through Host.MapHost fails here with this error, as if
				// offline, unlike Unity, which sends the request out to the network.
				if (target == null) { err = "Couldn't resolve host '" + HostOf(u) + "'"; return; }
				HttpRequestMessage req = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, target);
				if (post != null) { req.Content = new ByteArrayContent(post); req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded"); }
				if (hdr != null)
					foreach (KeyValuePair<string, string> h in hdr)
					{
						if (h.Value == null) continue;
						if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) { req.Content.Headers.Remove(h.Key); req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
						else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				HttpResponseMessage resp = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
				using (resp)
				{
					headers["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					foreach (var h in resp.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in resp.Content.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					IEnumerable<string> cookies;
					if (resp.Headers.TryGetValues("Set-Cookie", out cookies)) foreach (string c in cookies) headers["SET-COOKIE"] = c;
					expected = resp.Content.Headers.ContentLength ?? -1;
					MemoryStream ms = new MemoryStream();
					using (Stream s = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false))
					{
						byte[] buf = new byte[16384]; int n;
						while ((n = await s.ReadAsync(buf, 0, buf.Length).ConfigureAwait(false)) > 0) { ms.Write(buf, 0, n); received += n; }
					}
					data = ms.ToArray();
					if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					else if (cacheFile != null)
					{
						if (AssetBundle.Open(data) == null) err = "Failed to decompress data for the AssetBundle '" + url + "'.";
						else { Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)); File.WriteAllBytes(cacheFile, data); }
					}
				}
			}
			catch (Exception e) { err = e is HttpRequestException ? e.Message : e.GetType().Name + ": " + e.Message; }
			finally { done = true; }
		}

		static string HostOf(string u) { Uri x; return Uri.TryCreate(u, UriKind.Absolute, out x) ? x.Host : u; }

		// Outside real time (tests), game time stands still while a request is under way.
		bool Settle()
		{
			if (!done && !Host.RealTime) task.Wait(TimeSpan.FromSeconds(30));
			return done;
		}

		bool IHostWait.keepWaiting { get { return !Settle(); } }
		public float progress { get { return Settle() ? 1f : expected > 0 ? (float)received / expected : 0f; } }
		public string error { get { return Settle() ? err : null; } }
		public string text { get { return Settle() ? Encoding.UTF8.GetString(data) : ""; } }
		public Dictionary<string, string> responseHeaders { get { return Settle() ? headers : new Dictionary<string, string>(); } }

		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && Settle() && err == null) bundle = AssetBundle.Open(data);
				return bundle;
			}
		}

		public Texture2D texture
		{
			get { Texture2D t = new Texture2D(2, 2); if (Settle()) t.LoadImage(data); return t; }
		}

		public void LoadImageIntoTexture(Texture2D tex) { if (Settle()) tex.LoadImage(data); }

		public static string EscapeURL(string s) { return System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8); }

		/// <summary>
		/// Disposing does nothing in this stub: a request under way runs on to its end, unlike
		/// Unity, where Dispose stops the request and frees it.
		/// </summary>
		public void Dispose() { }
	}
}
