// Stand-in for the game's REST server: accounts, login, user data, fuel, friends, daily reward and garage.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
	public sealed partial class GameServer
	{
		// loginCheck: the account's hash and password; the session goes back in Set-Cookie.
		JsonNode Login(Req q)
		{
			Account a = state.Accounts.FirstOrDefault(x => x.Hash == q.F("_username") && x.Password == q.F("_password"));
			if (a == null) return Fail("login.failed");
			q.SetCookie = State.CookieName + "=" + state.OpenSession(a) + "; path=/; HttpOnly";
			return new JsonObject { ["status"] = true, ["user"] = new JsonObject { ["hash"] = a.Hash, ["username"] = a.Username, ["email"] = a.Email,
				["data"] = new JsonObject { ["lastRewardDate"] = a.LastFuelGain.ToString("u"), ["ads"] = (int)state.Content["newAccount"]["ads"] } } };
		}

		// Both registers: the API's (username, password, email; anonymous players share a name) and
		// the one by e-mail (email, password), whose caller reads status as a number.
		JsonNode Register(Req q)
		{
			string email = q.F("email"), password = q.F("password"), name = q.Form.ContainsKey("username") ? q.F("username") : email;
			if (name == "" || password == "" || (email != "" && state.Accounts.Any(x => x.Email == email)))
				return new JsonObject { ["status"] = 0, ["code"] = "user.register.failed" };
			Account a = state.NewAccount(name, password, email);
			return new JsonObject { ["status"] = 1, ["user"] = new JsonObject { ["hash"] = a.Hash, ["username"] = a.Username, ["email"] = a.Email } };
		}

		// user/hash/<ckey>/<name>: the newest account of that name.
		JsonNode HashOf(string name)
		{
			Account a = state.Accounts.LastOrDefault(x => x.Username == name);
			return a == null ? Fail("user.notFound") : new JsonObject { ["status"] = true, ["user"] = new JsonObject { ["hash"] = a.Hash } };
		}

		JsonNode UserApi(Req q, string b, bool post)
		{
			Account a = q.User;
			string c = At(q.Path, 2);
			switch (b)
			{
				case "data":
					if (post && c == "fuel") return FuelTransaction(q, a);
					if (post && c == "facebookId")
					{
						Account other = state.ByFacebookId(q.F("facebookId"));
						if (other != null && other != a) return Ok("user.facebookId.alreadyUsed");
						a.FacebookId = q.F("facebookId");
						return Ok("user.facebookId.updated");
					}
					return UserData(a, c);
				case "check":
					Account owner = state.ByFacebookId(At(q.Path, 3));
					return owner == null ? Ok("user.facebookId.available")
						: new JsonObject { ["status"] = true, ["message"] = "user.facebookId.used", ["user"] = new JsonObject { ["hash"] = owner.Hash } };
				case "updateAnonymous":
					a.Username = q.F("username"); a.Password = q.F("password"); a.Email = q.F("email");
					return Ok("user.updateAnonymous.success");
				case "facebook":
					return Ok();
				case "friends":
					if (post) { a.Friends = q.All("ids[]").ToHashSet(); return Ok(); }
					JsonArray list = new JsonArray();
					foreach (Account f in Friends(a)) list.Add(new JsonObject { ["hash"] = f.Hash, ["username"] = f.Username, ["facebookId"] = f.FacebookId });
					return new JsonObject { ["status"] = true, ["friends"] = list };
				case "dailyReward":
					if (a.LastDailyReward == DateTime.UtcNow.Date) return Fail("user.dailyReward.alreadyObtained");
					int amount = (int)state.Content["dailyReward"];
					a.LastDailyReward = DateTime.UtcNow.Date;
					a.Gold += amount;
					return new JsonObject { ["status"] = true, ["reward"] = new JsonObject { ["amount"] = amount, ["gold"] = a.Gold } };
				case "car":
					if (c == "garage")
					{
						JsonArray cars = new JsonArray();
						foreach (JsonNode car in state.Content["cars"].AsArray())
							cars.Add(new JsonObject { ["hash"] = (string)car["hash"], ["label"] = (string)car["label"], ["code"] = (string)car["code"], ["unlocked"] = a.Cars.Contains((string)car["hash"]) ? 1 : 0 });
						return new JsonObject { ["status"] = true, ["cars"] = cars };
					}
					if (!a.Cars.Contains(q.F("hash"))) return Fail("user.car.locked");
					a.Car = q.F("hash");
					return Ok("user.car.enabled");
			}
			return null;
		}

		// user/data/<key>: "all" under "datas", one key under "data".
		JsonNode UserData(Account a, string key)
		{
			JsonObject d = new JsonObject();
			bool all = key == "all";
			if (all || key == "gold") d["gold"] = a.Gold;
			if (all || key == "fuel") d["fuel"] = a.Fuel;
			if (all || key == "fuel_capacity") d["fuelCapacity"] = a.Capacity;
			if (all || key == "facebook_id") d["facebookId"] = a.FacebookId;
			if (all)
			{
				JsonObject car = state.Car(a.Car);
				d["username"] = a.Username; d["email"] = a.Email;
				d["car"] = car == null ? new JsonObject { ["hash"] = "null" } : new JsonObject { ["hash"] = (string)car["hash"], ["label"] = (string)car["label"], ["code"] = (string)car["code"] };
			}
			if (d.Count == 0) return Fail("user.data.unknown");
			return new JsonObject { ["status"] = true, [all ? "datas" : "data"] = d };
		}

		// Fuel codes: 201 loss on a wrong answer, 299 gain over time, 204 refill for Facebook invites, 205 video.
		JsonNode FuelTransaction(Req q, Account a)
		{
			int amount = State.Int(q.F("amount"));
			DateTime date;
			if (!DateTime.TryParse(q.F("transactionDate"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date)) date = DateTime.UtcNow;
			switch (q.F("code"))
			{
				case "201":
					a.Fuel = Math.Max(0, a.Fuel - Math.Abs(amount));
					break;
				case "299":
				case "205":
					a.Fuel = Math.Min(a.Capacity, a.Fuel + amount);
					a.LastFuelGain = date;
					break;
				case "204":
					var ids = State.Ids(q.F("facebook_ids"));
					if (ids.Count == 0) return Fail("user.updateFuel.noFriends");
					if (ids.Any(a.FuelInvited.Contains)) return Fail("user.updateFuel.friendsRequestAlready");
					a.FuelInvited.UnionWith(ids);
					a.Fuel = a.Capacity;
					a.LastFuelGain = date;
					break;
				default:
					return Fail("user.updateFuel.unknownCode");
			}
			JsonObject ok = Ok("user.updateFuel.success");
			ok["data"] = new JsonObject { ["fuel"] = a.Fuel };
			return ok;
		}

		// The accounts whose Facebook id is among the player's friends.
		System.Collections.Generic.IEnumerable<Account> Friends(Account a) { return state.Accounts.Where(f => f != a && f.FacebookId != "" && a.Friends.Contains(f.FacebookId)); }
	}
}
