// Stand-in for the game's REST server: its accounts and sessions (the accounts kept in a file when given one), and the content file it serves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
	sealed class Account
	{
		public string Hash, Username, Password, Email, FacebookId = "", Car;
		public int Gold, Fuel, Capacity;
		public DateTime LastFuelGain = DateTime.UtcNow;
		public DateTime? LastDailyReward;
		public HashSet<string> Cars = new HashSet<string>(), Steps = new HashSet<string>(), Packs = new HashSet<string>(),
			Friends = new HashSet<string>(), FuelInvited = new HashSet<string>(), StepInvited = new HashSet<string>(),
			Rewards = new HashSet<string>(), VideoRewards = new HashSet<string>();
		public Dictionary<string, int> Bonus = new Dictionary<string, int>();       // by bonus item hash
		public Dictionary<string, Result> Results = new Dictionary<string, Result>(); // by level hash
	}

	sealed class Result { public int Stars; public int? BestTime; }

	// A level or a step of the content, with the pack it belongs to ("0" for the game itself).
	sealed class Item { public JsonObject Node; public string Pack; public int Order; }

	sealed class State
	{
		public const string CookieName = "SESSION";
		public readonly JsonObject Content;
		public readonly List<Account> Accounts = new List<Account>();
		readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
		public readonly Dictionary<string, Item> Levels = new Dictionary<string, Item>(), Steps = new Dictionary<string, Item>();

		public State(string path)
		{
			Content = JsonNode.Parse(File.ReadAllText(path)).AsObject();
			Index(Content["steps"].AsArray(), "0");
			foreach (JsonNode pack in Content["packs"].AsArray()) Index(pack["steps"].AsArray(), (string)pack["hash"]);
		}

		void Index(JsonArray steps, string pack)
		{
			foreach (JsonNode s in steps)
			{
				Steps[(string)s["hash"]] = new Item { Node = s.AsObject(), Pack = pack, Order = (int)s["order"] };
				foreach (JsonNode l in s["levels"].AsArray()) Levels[(string)l["hash"]] = new Item { Node = l.AsObject(), Pack = pack, Order = (int)l["order"] };
			}
		}

		static readonly JsonSerializerOptions Saved = new JsonSerializerOptions { IncludeFields = true };

		public void Load(string file) { if (File.Exists(file)) Accounts.AddRange(JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(file), Saved)); }

		public void Save(string file) { File.WriteAllText(file, JsonSerializer.Serialize(Accounts, Saved)); }

		public Account NewAccount(string username, string password, string email)
		{
			JsonNode d = Content["newAccount"];
			Account a = new Account { Hash = Guid.NewGuid().ToString("N"), Username = username, Password = password, Email = email,
				Gold = (int)d["gold"], Fuel = (int)d["fuel"], Capacity = (int)d["fuelCapacity"], Car = (string)d["car"] };
			foreach (JsonNode c in Content["cars"].AsArray()) if ((bool)c["unlocked"]) a.Cars.Add((string)c["hash"]);
			Accounts.Add(a);
			return a;
		}

		// The content's other players (the Facebook stand-in's friends who play), unless already there.
		public void AddPlayers()
		{
			foreach (JsonNode p in Content["players"].AsArray())
			{
				if (ByFacebookId((string)p["facebookId"]) != null) continue;
				Account a = NewAccount((string)p["username"], Guid.NewGuid().ToString("N"), "");
				a.FacebookId = (string)p["facebookId"];
				a.Car = (string)p["car"];
				foreach (var r in p["results"].AsObject()) a.Results[r.Key] = new Result { Stars = (int)r.Value["stars"], BestTime = (int)r.Value["time"] };
			}
		}

		public string OpenSession(Account a)
		{
			string token = Guid.NewGuid().ToString("N");
			sessions[token] = a;
			return token;
		}

		public Account Session(string token) { Account a; return token != null && sessions.TryGetValue(token, out a) ? a : null; }

		public Account ByFacebookId(string id) { return string.IsNullOrEmpty(id) ? null : Accounts.FirstOrDefault(a => a.FacebookId == id); }

		public JsonObject Car(string hash) { return Content["cars"].AsArray().Select(c => c.AsObject()).FirstOrDefault(c => (string)c["hash"] == hash); }

		public JsonObject Pack(string hash) { return Content["packs"].AsArray().Select(c => c.AsObject()).FirstOrDefault(c => (string)c["hash"] == hash); }

		// A bonus, fuel or gold offer by its hash, with the item that holds it.
		public (JsonObject item, JsonObject offer) Offer(string kind, string offerHash)
		{
			foreach (JsonNode item in Content[kind].AsArray())
			{
				JsonArray offers = item["offers"] as JsonArray ?? new JsonArray(item["offer"].DeepClone());
				foreach (JsonNode o in offers) if ((string)o["hash"] == offerHash) return (item.AsObject(), o.AsObject());
			}
			return (null, null);
		}

		// The price of an offer, its promotion's while the promotion runs.
		public static int Price(JsonObject offer)
		{
			JsonNode p = offer["promo"];
			DateTime from, to, now = DateTime.UtcNow;
			if (p != null && DateTime.TryParse((string)p["startDate"]["date"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out from)
				&& DateTime.TryParse((string)p["endDate"]["date"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out to) && now > from && now < to)
				return (int)Math.Round((double)p["price"]);
			return (int)Math.Round((double)offer["price"]);
		}

		// A field of the JSON the game sends, whether written as text or as a number.
		public static string Text(JsonNode n) { return n == null ? "" : n is JsonValue ? n.ToString() : n.ToJsonString(); }
		public static int Int(JsonNode n) { int i; return int.TryParse(Text(n), out i) ? i : 0; }

		// Ids the game sends as a JSON array of ids (or a plain list), e.g. Facebook ids.
		public static List<string> Ids(string text)
		{
			try { if (JsonNode.Parse(text) is JsonArray arr) return arr.Select(Text).Where(s => s != "").ToList(); }
			catch (System.Text.Json.JsonException) { }
			return text.Split(new[] { '[', ']', ',', '"', '\'', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}
	}
}
