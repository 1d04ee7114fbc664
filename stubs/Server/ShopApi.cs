// Stand-in for the game's REST server: app version and alert, shop offers and purchases, quiz packs and their bundles.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
	public sealed partial class GameServer
	{
		JsonNode App(string b)
		{
			JsonNode app = state.Content["app"], alert = state.Content["alert"];
			switch (b)
			{
				case "version": return new JsonObject { ["status"] = true, ["version"] = new JsonObject { ["label"] = (string)app["version"], ["hash"] = (string)app["hash"] } };
				case "alert": return alert == null ? Fail("app.alert.none") : new JsonObject { ["status"] = true, ["alert"] = alert.DeepClone() };
				case "ping": return Ok();
			}
			return null;
		}

		// GET shop/bonus, shop/fuel, shop/gold: the offers of the content file.
		JsonNode Offers(string kind)
		{
			if (kind != "bonus" && kind != "fuel" && kind != "gold") return null;
			return new JsonObject { ["status"] = true, [kind == "bonus" ? "bonus" : "offers"] = state.Content[kind].DeepClone() };
		}

		// POST shop/bonus, shop/unlock/bonus (a video's free bonus), shop/fuel (a bigger tank, paid in gold), shop/gold.
		JsonNode Buy(Req q)
		{
			Account a = q.User;
			string kind = At(q.Path, 1) == "unlock" ? "bonus" : At(q.Path, 1);
			var (item, offer) = kind == "bonus" || kind == "fuel" || kind == "gold" ? state.Offer(kind, q.F("offerHash")) : (null, null);
			if (offer == null) return Fail("shop.offer.notFound");
			int price = kind == "gold" || At(q.Path, 1) == "unlock" ? 0 : State.Price(offer);
			if (a.Gold < price) return Fail("shop.gold.notEnough");
			a.Gold -= price;
			if (kind == "bonus") a.Bonus[(string)item["hash"]] = a.Bonus.GetValueOrDefault((string)item["hash"]) + (int)offer["quantity"];
			if (kind == "fuel") a.Fuel = a.Capacity += (int)item["capacity"];
			if (kind == "gold") a.Gold += (int)item["gold"];
			return Ok("shop.buy.success");
		}

		JsonNode Dlc(Req q, string b)
		{
			Account a = q.User;
			switch (b)
			{
				case "list":
					JsonArray list = new JsonArray();
					foreach (JsonNode p in state.Content["packs"].AsArray())
						list.Add(new JsonObject { ["hash"] = (string)p["hash"], ["label"] = (string)p["label"], ["sku"] = (string)p["sku"], ["description"] = (string)p["description"],
							["price"] = (double)p["price"], ["enabled"] = a.Packs.Contains((string)p["hash"]) ? 1 : 0, ["package"] = p["package"].DeepClone() });
					return new JsonObject { ["status"] = true, ["dlcs"] = list };
				case "check":
					return a.Packs.Contains(At(q.Path, 2)) ? Ok("dlc.owned") : Fail("dlc.notOwned");
				case "buy":
					if (state.Pack(q.F("dlcHash")) == null) return Fail("dlc.notFound");
					a.Packs.Add(q.F("dlcHash"));
					return Ok("dlc.buy.success");
			}
			return null;
		}

		// packages/<name>: the pack's bundle, a zip of the entries listed in the content file.
		byte[] Bundle(string name)
		{
			JsonNode pack = state.Content["packs"].AsArray().FirstOrDefault(p => (string)p["package"]["name_android"] == name || (string)p["package"]["name_ios"] == name);
			if (pack == null) return null;
			MemoryStream ms = new MemoryStream();
			using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
				foreach (var e in pack["bundle"].AsObject())
					using (Stream s = zip.CreateEntry(e.Key).Open()) { byte[] b = Encoding.UTF8.GetBytes((string)e.Value); s.Write(b, 0, b.Length); }
			return ms.ToArray();
		}
	}
}
