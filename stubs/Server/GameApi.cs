// Stand-in for the game's REST server: level data, saved results, rewards, progress, friends' ranking and walls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
	public sealed partial class GameServer
	{
		JsonNode GameApi(Req q, string b)
		{
			Account a = q.User;
			string c = At(q.Path, 2), d = At(q.Path, 3);
			switch (b)
			{
				case "bonus":
					JsonArray bonus = new JsonArray();
					foreach (JsonNode item in state.Content["bonus"].AsArray())
						bonus.Add(new JsonObject { ["hash"] = (string)item["hash"], ["code"] = (string)item["code"], ["quantity"] = a.Bonus.GetValueOrDefault((string)item["hash"]) });
					return new JsonObject { ["status"] = true, ["bonus"] = bonus };
				case "datas":
					// datas/update/<local version> (nothing new when it is the current one), datas/dlc/<pack>, datas/<version>.
					if (c == "dlc")
					{
						JsonObject pack = state.Pack(d);
						return pack != null && a.Packs.Contains(d) ? LevelData(pack["steps"].AsArray()) : Fail("dlc.notOwned");
					}
					JsonArray steps = state.Content["steps"].AsArray();
					return LevelData(c == "update" && d == (string)state.Content["app"]["hash"] ? new JsonArray() : steps);
				case "save":
					return c == "reward" ? SaveReward(q, a) : Save(q, a);
				case "friends":
					return c == "progress" ? FriendsProgress(a) : Ranking(a, d);
				case "progress":
					Item last = LastStep(a, "0");
					return new JsonObject { ["status"] = true, ["progress"] = Progress(a, "0"),
						["step"] = last == null ? new JsonObject() : new JsonObject { ["hash"] = (string)last.Node["hash"], ["order"] = last.Order } };
				case "dlc":
					Item lastInPack = LastStep(a, d);
					return new JsonObject { ["status"] = true, ["code"] = "game.dlc.progress", ["progress"] = Progress(a, d),
						["stepHash"] = lastInPack == null ? null : (string)lastInPack.Node["hash"] };
				case "step":
					return UnlockStep(q, a);
			}
			return null;
		}

		static JsonObject LevelData(JsonArray steps) { return new JsonObject { ["status"] = true, ["code"] = "game.datas.success", ["steps"] = steps.DeepClone() }; }

		// game/save: stars from the time against the level's thresholds (ms), best time, bonuses
		// used, the 3-star gold reward once, and the share of other players beaten.
		JsonNode Save(Req q, Account a)
		{
			JsonNode data;
			try { data = JsonNode.Parse(q.F("datas")); } catch (System.Text.Json.JsonException) { return Fail("game.save.badData"); }
			Item lv;
			string hash = State.Text(data?["levelHash"]);
			if (!state.Levels.TryGetValue(hash, out lv)) return Fail("game.level.notFound");
			int time = State.Int(data["totalRealTime"]);
			bool won = State.Int(data["success"]) == 1 && State.Int(data["finished"]) == 1;
			JsonNode th = lv.Node["stars"];
			int stars = !won ? 0 : time < (int)th["3"] ? 3 : time < (int)th["2"] ? 2 : 1;

			foreach (JsonNode answer in data["answers"] as JsonArray ?? new JsonArray())
				foreach (JsonNode used in answer?["bonus"] as JsonArray ?? new JsonArray())
				{
					string h = State.Text(used);
					if (a.Bonus.ContainsKey(h)) a.Bonus[h] = Math.Max(0, a.Bonus[h] - 1);
				}

			List<int> others = state.Accounts.Where(x => x != a && x.Results.ContainsKey(hash) && x.Results[hash].BestTime != null).Select(x => x.Results[hash].BestTime.Value).ToList();
			float percent = won && others.Count > 0 ? others.Count(t => t > time) / (float)others.Count : 0f;
			Result r = a.Results.TryGetValue(hash, out r) ? r : a.Results[hash] = new Result();
			r.Stars = Math.Max(r.Stars, stars);
			if (won && (r.BestTime == null || time < r.BestTime)) r.BestTime = time;

			int reward = (int)lv.Node["reward_amount"];
			string rewardHash = "rw-" + hash;
			string status = reward <= 0 ? "game.level.nofind.reward" : stars < 3 ? "game.level.no.reward"
				: a.Rewards.Contains(rewardHash) ? "game.level.reward.already.obtained" : "game.level.reward.obtained";
			bool obtained = status == "game.level.reward.obtained";
			if (obtained) { a.Rewards.Add(rewardHash); a.Gold += reward; }
			JsonObject ok = Ok("game.save.success");
			ok["stars"] = stars;
			ok["stats"] = new JsonObject { ["percent"] = percent };
			ok["rewards"] = new JsonObject { ["status"] = status, ["rewardHash"] = rewardHash, ["amount"] = obtained ? reward : 0 };
			return ok;
		}

		// game/save/reward: a level's reward paid once more after a video, once.
		JsonNode SaveReward(Req q, Account a)
		{
			JsonNode data;
			try { data = JsonNode.Parse(q.F("datas")); } catch (System.Text.Json.JsonException) { return Fail("game.save.badData"); }
			string levelHash = State.Text(data?["levelHash"]), rewardHash = "rw-" + levelHash;
			Item lv;
			bool due = state.Levels.TryGetValue(levelHash, out lv) && State.Text(data["levelRewardsHash"]) == rewardHash
				&& a.Rewards.Contains(rewardHash) && a.VideoRewards.Add(rewardHash);
			int amount = due ? (int)lv.Node["reward_amount"] : 0;
			a.Gold += amount;
			JsonObject ok = Ok("game.save.video.success");
			ok["rewards"] = new JsonObject { ["status"] = due ? "game.level.reward.video.obtained" : "game.level.reward.video.refused", ["amount"] = amount };
			return ok;
		}

		// The levels of a pack ("0": the game) that the player has played, in order.
		JsonArray Progress(Account a, string pack)
		{
			JsonArray list = new JsonArray();
			foreach (var e in a.Results.Where(e => state.Levels[e.Key].Pack == pack).OrderBy(e => state.Levels[e.Key].Order))
				list.Add(new JsonObject { ["level"] = new JsonObject { ["order"] = state.Levels[e.Key].Order, ["hash"] = e.Key }, ["starsWon"] = e.Value.Stars });
			return list;
		}

		Item LastStep(Account a, string pack) { return a.Steps.Select(h => state.Steps[h]).Where(s => s.Pack == pack).OrderBy(s => s.Order).LastOrDefault(); }

		JsonNode FriendsProgress(Account a)
		{
			JsonArray list = new JsonArray();
			foreach (Account f in Friends(a))
			{
				int reached = f.Results.Where(e => e.Value.Stars > 0 && state.Levels[e.Key].Pack == "0").Select(e => state.Levels[e.Key].Order).DefaultIfEmpty(1).Max();
				list.Add(new JsonObject { ["facebookId"] = f.FacebookId, ["username"] = f.Username, ["level"] = new JsonObject { ["order"] = reached }, ["car"] = CarLabel(f) });
			}
			JsonObject ok = Ok(list.Count == 0 ? "user.friends.empty" : "user.friends.progress");
			ok["friends"] = list;
			return ok;
		}

		// game/friends/ranking/<level>: the player and friends with a best time there, fastest first.
		JsonNode Ranking(Account a, string level)
		{
			JsonArray list = new JsonArray();
			foreach (Account f in new[] { a }.Concat(Friends(a)).Where(f => f.Results.ContainsKey(level) && f.Results[level].BestTime != null).OrderBy(f => f.Results[level].BestTime))
				list.Add(new JsonObject { ["hash"] = f.Hash, ["email"] = f.Email, ["username"] = f.Username, ["facebookId"] = f.FacebookId,
					["best_time"] = f.Results[level].BestTime.Value, ["car"] = CarLabel(f) });
			JsonObject ok = Ok(Friends(a).Any() ? "user.friends.ranking" : "user.friends.empty");
			ok["ranking"] = list;
			return ok;
		}

		JsonObject CarLabel(Account f) { JsonObject car = state.Car(f.Car); return new JsonObject { ["label"] = car == null ? "" : (string)car["label"] }; }

		// game/step/unlock: a wall opened with gold, stars or Facebook invites; its reward is granted.
		JsonNode UnlockStep(Req q, Account a)
		{
			string hash = q.F("stepHash");
			Item s;
			if (!state.Steps.TryGetValue(hash, out s)) return Fail("game.unlockStep.notFound");
			if (a.Steps.Contains(hash)) return Ok("game.unlockStep.already");
			switch (q.F("source"))
			{
				case "gold":
					int price = (int)s.Node["price"];
					if (a.Gold < price) return Fail("game.unlockStep.notEnoughGold");
					a.Gold -= price;
					break;
				case "star":
					int first = s.Node["levels"].AsArray().Min(l => (int)l["order"]);
					int stars = a.Results.Where(e => state.Levels[e.Key].Pack == s.Pack && state.Levels[e.Key].Order < first).Sum(e => e.Value.Stars);
					if (stars < (int)s.Node["stars"]) return Fail("game.unlockStep.notEnoughStars");
					break;
				case "facebook":
					List<string> ids = State.Ids(q.F("value"));
					if (ids.Count == 0) return Fail("game.unlockStep.noFriends");
					if (ids.Any(a.StepInvited.Contains)) return Fail("game.unlockStep.friendsRequestAlready");
					a.StepInvited.UnionWith(ids);
					break;
				default:
					return Fail("game.unlockStep.unknownSource");
			}
			a.Steps.Add(hash);
			foreach (JsonNode r in s.Node["reward"].AsArray())
			{
				if ((string)r["type"] == "gold") a.Gold += int.Parse((string)r["value"]);
				else if ((string)r["type"] == "car") a.Cars.Add((string)r["value"]);
			}
			return Ok("game.unlockStep.success");
		}
	}
}
