// Stand-in for the game's REST server: the listener on 127.0.0.1 and the routing of the paths the game requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Server
{
	public sealed partial class GameServer : IDisposable
	{
		// The hosts the game names: API (and its bundles and internet check), login, packs, the other
		// register; and the Facebook users' pictures (<id>/picture).
		public static readonly string[] Hosts = { "api.quizgame.example", "api.quiz-server.example", "api.trivia-packs.example", "dev.game-server.example", "graph.facebook.example" };

		// A Facebook user's picture: a small PNG.
		static readonly byte[] Picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAEUlEQVR42mNwSt/0H4QZYAwAT7YJaS9fkGcAAAAASUVORK5CYII=");

		static readonly string[] Areas = { "app", "user", "game", "shop", "dlc", "log", "loginCheck" };

		static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		readonly State state;
		readonly string statePath;
		HttpListener listener;
		Thread loop;

		public int Port { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port; } }

		// With a state file, the accounts are read from it and written back after each request.
		public GameServer(string contentPath = null, string statePath = null)
		{
			state = new State(contentPath ?? Path.Combine(AppContext.BaseDirectory, "content.json"));
			this.statePath = statePath;
			if (statePath != null) state.Load(statePath);
			state.AddPlayers();
		}

		public void Start(int port = 0)
		{
			for (int attempt = 0; ; attempt++)
			{
				int p = port;
				if (p == 0) { TcpListener t = new TcpListener(IPAddress.Loopback, 0); t.Start(); p = ((IPEndPoint)t.LocalEndpoint).Port; t.Stop(); }
				HttpListener l = new HttpListener();
				l.Prefixes.Add("http://127.0.0.1:" + p + "/");
				try { l.Start(); }
				catch (HttpListenerException) { l.Close(); if (port != 0 || attempt > 5) throw; continue; }
				listener = l; Port = p;
				break;
			}
			loop = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
			loop.Start();
		}

		public void Stop()
		{
			if (listener == null) return;
			try { listener.Close(); } catch (ObjectDisposedException) { }
			listener = null;
			loop.Join();  // a request under way is answered and saved before the server is gone
		}

		public void Dispose() { Stop(); }

		// One request at a time, so the state needs no locks.
		void Serve()
		{
			HttpListener l = listener;
			while (l != null && l.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = l.GetContext(); } catch (Exception) { return; }
				try { Answer(ctx); }
				catch (Exception e) { Console.Error.WriteLine("GameServer: " + e); try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { } }
			}
		}

		void Answer(HttpListenerContext ctx)
		{
			Req q = new Req(ctx.Request);
			object reply = Route(q);
			if (statePath != null) state.Save(statePath);
			HttpListenerResponse r = ctx.Response;
			byte[] body;
			if (reply is byte[] b) { body = b; r.ContentType = "application/octet-stream"; }
			else if (reply is JsonNode j) { body = Encoding.UTF8.GetBytes(j.ToJsonString(Json)); r.ContentType = "application/json; charset=utf-8"; }
			else { body = Encoding.UTF8.GetBytes("Not Found"); r.StatusCode = 404; }
			if (q.SetCookie != null) r.Headers.Add("Set-Cookie", q.SetCookie);
			r.ContentLength64 = body.Length;
			r.OutputStream.Write(body, 0, body.Length);
			r.Close();
		}

		// Routes by path only: the part after "index.php/" (less the app hash) or the whole path.
		object Route(Req q)
		{
			string[] p = q.Path;
			int ix = Array.IndexOf(p, "index.php");
			if (ix >= 0) p = p.Skip(ix + 1).ToArray();
			if (ix >= 0 && p.Length > 1 && !Areas.Contains(p[0])) p = p.Skip(1).ToArray();
			q.Path = p;
			string a = At(p, 0), b = At(p, 1);
			bool post = q.Method == "POST";
			switch (a)
			{
				case "loginCheck": return Login(q);
				case "internet": return new JsonObject { ["status"] = true, ["url"] = "http://" + Hosts[0] + "/" };
				case "packages": return Bundle(At(p, 1));
				case "app": return App(b);
				case "log": return Ok();
			}
			// Every user's picture is this same small PNG, whatever the id, where Facebook's Graph
			// API gives each user's own profile picture.
			if (b == "picture") return Picture;
			if (!Areas.Contains(a)) return null;
			if (a == "user" && b == "register") return Register(q);
			if (a == "user" && b == "hash") return HashOf(At(p, 3));
			if (a == "shop" && !post) return Offers(b);
			q.User = state.Session(q.Cookie);
			if (q.User == null) return Fail("login.required");
			switch (a)
			{
				case "user": return UserApi(q, b, post);
				case "game": return GameApi(q, b);
				case "shop": return Buy(q);
				case "dlc": return Dlc(q, b);
			}
			return null;
		}

		static string At(string[] p, int i) { return i < p.Length ? p[i] : ""; }

		static JsonObject Ok(string message = null)
		{
			JsonObject o = new JsonObject { ["status"] = true };
			if (message != null) { o["code"] = message; o["message"] = message; }
			return o;
		}

		static JsonObject Fail(string code) { return new JsonObject { ["status"] = false, ["code"] = code, ["message"] = code }; }
	}

	// One request: method, path segments, query, form fields (repeated names kept), session cookie.
	sealed class Req
	{
		public string Method;
		public string[] Path;
		public Dictionary<string, List<string>> Form = new Dictionary<string, List<string>>();
		public string Cookie;
		public Account User;
		public string SetCookie;

		public Req(HttpListenerRequest r)
		{
			Method = r.HttpMethod;
			Path = r.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Decode).ToArray();
			if (r.HasEntityBody) using (StreamReader sr = new StreamReader(r.InputStream, Encoding.UTF8)) Parse(sr.ReadToEnd());
			foreach (string c in (r.Headers["Cookie"] ?? "").Split(';'))
			{
				string[] kv = c.Trim().Split('=', 2);
				if (kv.Length == 2 && kv[0] == State.CookieName) Cookie = kv[1];
			}
		}

		static string Decode(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

		void Parse(string body)
		{
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Split('=', 2);
				string k = Decode(kv[0]);
				if (!Form.ContainsKey(k)) Form[k] = new List<string>();
				Form[k].Add(kv.Length > 1 ? Decode(kv[1]) : "");
			}
		}

		public string F(string k) { List<string> l; return Form.TryGetValue(k, out l) ? l[0] : ""; }
		public List<string> All(string k) { List<string> l; return Form.TryGetValue(k, out l) ? l : new List<string>(); }
	}
}
