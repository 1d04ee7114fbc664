/*
 * Calls the game's API classes over loopback HTTP and checks what their replies leave in the
 * game's statics, in the local SQLite tables and on the server. The constructor runs before every
 * test and leaves the game online with no account. Register creates an anonymous account, and most
 * tests then log in with its hash and the password pw. Every request is asynchronous, so each step
 * is followed by Wait until a callback or a static flag shows the reply. Some tests stop Server
 * partway through to reach the failure events and the local queues.
 */
using System;
using SimpleJSON;
using UnityEngine;
using Xunit;

// The game's own API classes against the server stand-in on loopback.
public class ServerTests : PlayerTest
{
	/// <summary>
	/// The order is required: the API scene and the database come first, then the connection check.
	/// internetReachable is asserted only after connectionHasBeenChecked, so the assert reads the
	/// check's outcome.
	/// </summary>
	public ServerTests()
	{
		Scenes.Api();
		StartDatabase();
		SQ.API.Network.CheckInternet();
		Wait(() => SQ.API.Infos.connectionHasBeenChecked);
		Assert.True(SQ.API.Infos.internetReachable);
	}

	/// <summary>
	/// Fails the test if done is still false when the limit of 30 runs out, so a reply that never
	/// comes ends the test instead of hanging it.
	/// </summary>
	static void Wait(Func<bool> done) { Assert.True(Host.RunUntil(done, 30)); }

	/// <summary>
	/// The hash becomes non-empty only when the registration reply arrives; the tests then use it
	/// as the login name.
	/// </summary>
	static string Register()
	{
		SQ.API.USER.Register("anonymous", "pw");
		Wait(() => !string.IsNullOrEmpty(SQ.API.Infos.User_hash));
		return SQ.API.Infos.User_hash;
	}

	/// <summary>
	/// The listener is removed after the reply so that listeners from earlier calls do not pile up
	/// on the event.
	/// </summary>
	static void UserDatas(string key)
	{
		bool got = false;
		SQ_API_USER.OnGetUserDatasDelegate done = n => got = true;
		SQ.API.USER.OnGetUserDatasFinished += done;
		SQ.API.USER.GetUserDatas(key);
		Wait(() => got);
		SQ.API.USER.OnGetUserDatasFinished -= done;
	}

	static int Count(string table, string where) { return DatabaseHandler.database.CountLinesFromTable(table, "rowid", where); }

	static string Cell(string table, string column, string where) { return DatabaseHandler.database.SelectItemFromTable(table, column, where)[0][column].AsString; }

	[Fact]
	public void RegisterLoginAndUserDatasGiveTheAccountAndLevelsUpdateFillsTheTables()
	{
		// Set to -1 so that the asserts below can pass only if the user data reply wrote these
		// values.
		GameStatus.gold = GameStatus.fuel = GameStatus.maxFuel = -1;
		string hash = Register();
		SQ.API.USER.Login(hash, "pw", false);
		Wait(() => SQ.API.Infos.Login_cookie != "");
		Assert.False(SQ.API.Infos.failLogin);
		Assert.StartsWith("SESSION=", SQ.API.Infos.Login_cookie);
		UserDatas("all");
		Assert.Equal(100, GameStatus.gold);
		Assert.Equal(10, GameStatus.fuel);
		Assert.Equal(10, GameStatus.maxFuel);
		Assert.Equal("VOITURE BASQUETTE", CarGarageHandler.currentCar.carName);

		// As GeneralLoading does: the version first, then the update that it listens to.
		bool version = false;
		SQ.API.APP.OnGetVersionFinished += n => version = true;
		SQ.API.APP.GetVersion();
		Wait(() => version);
		Assert.False(SQ.API.Infos.UpToDate);
		GeneralLoading loading = new GameObject("GeneralLoading").AddComponent<GeneralLoading>();
		loading.levelLoaded = true;
		// One frame lets the new component start and subscribe before the update is requested.
		// LDUpdated is cleared after that frame so that only this update can set it.
		Host.Frame();
		GeneralLoading.LDUpdated = false;
		SQ.API.GAME.GetLevelsUpdate("0");
		Wait(() => GeneralLoading.LDUpdated);

		Assert.Equal(8, Count("Levels", "DLCHash = '0'"));
		Assert.Equal(8, Count("Themes", "DLCHash = '0'"));
		Assert.Equal(24, Count("Questions", "DLCHash = '0'"));
		Assert.Equal(5, Count("Perturbateurs", "1"));
		Assert.Equal(3, Count("Wall", "DLCHash = '0'"));
		Assert.Equal("true", Cell("Levels", "unlocked", "numLevel = 1 AND DLCHash = '0'"));
		// The wall with endStep 1 (before level 5) starts the second world.
		Assert.Equal("0", Cell("Levels", "decorID", "numLevel = 4"));
		Assert.Equal("1", Cell("Levels", "decorID", "numLevel = 5"));
		Assert.Equal("car", Cell("Wall", "rewardType", "nextLevel = 5"));
		// The local data now has the server's version.
		Assert.Equal("12", Cell("Parametres", "value", "key = 'distantID'"));

		// A theme's disruptor whose hash the server changed: the old row goes, the new one comes in.
		string theme = Cell("Perturbateurs", "themeID", "1 LIMIT 1"), disruptor = Cell("Perturbateurs", "hash", "themeID = " + theme);
		// The stored hash is changed to old so that the next update finds this theme's disruptor
		// different from the server's.
		DatabaseHandler.database.UpdateTable("Perturbateurs", new System.Collections.Generic.List<SQLiteAPIData> { new SQLiteAPIData("hash", "old") }, "themeID = " + theme);
		GeneralLoading.LDUpdated = false;
		SQ.API.GAME.GetLevelsUpdate("1");
		Wait(() => GeneralLoading.LDUpdated);
		// A single row holding the server's hash shows that the old row was removed, not kept
		// beside the new one.
		Assert.Equal(1, Count("Perturbateurs", "themeID = " + theme));
		Assert.Equal(disruptor, Cell("Perturbateurs", "hash", "themeID = " + theme));
	}

	[Fact]
	public void TwoUserDatasRequestsInOneFrameEachApplyTheirOwnReply()
	{
		SQ.API.USER.Login(Register(), "pw", false);
		Wait(() => SQ.API.Infos.Login_cookie != "");
		GameStatus.gold = GameStatus.fuel = -1;
		int got = 0;
		SQ.API.USER.OnGetUserDatasFinished += n => got++;
		// Both requests go out in the same frame and one listener counts both replies. If a reply
		// were applied with the other request's key, gold or fuel would stay at -1.
		SQ.API.USER.GetUserDatas("fuel");
		SQ.API.USER.GetUserDatas("gold");
		Wait(() => got == 2);
		Assert.Equal((100, 10), (GameStatus.gold, GameStatus.fuel));
	}

	[Fact]
	public void AGoldOfferReadFromTheLocalDatabaseIsBoughtWithItsOfferHash()
	{
		SQ.API.USER.Login(Register(), "pw", false);
		Wait(() => SQ.API.Infos.Login_cookie != "");
		SQ.API.SHOP.OnGetGoldOffersFinished += n => { for (int i = 0; i < n.Count; i++) new SQ_API_ITEM_Gold(n[i]); }; // stored as ShopHandler does
		SQ.API.SHOP.GetGoldOffers();
		Wait(() => SQ.API.SHOP.goldDownloaded);
		// The offer is rebuilt from the first stored row, so its hash and sku come from the
		// database rather than from the reply.
		SQ_API_ITEM_Gold offer = new SQ_API_ITEM_Gold(DatabaseHandler.database.SelectAllFromTable("GoldOffers")[0]);
		bool bought = false;
		SQ.API.SHOP.OnBuyGoldFinished += () => bought = true;
		GoldHandler.BuyGold(offer, "order-1", offer.sku);
		Wait(() => bought);
		Assert.Equal(100 + offer.gold, (int)Ask("user/data/gold")["data"]["gold"]);
	}

	// Without a login the server answers status false: each update fails and reaches no listener.
	[Fact]
	public void AFalseStatusFailsTheLevelsAndPackUpdatesAndThePackProgress()
	{
		Register();
		var failed = new System.Collections.Generic.List<string>();
		int got = 0;
		SQ.API.EventManager.OnRequestFailed += (type, message) => failed.Add(type);
		SQ.API.GAME.OnGetLevelsUpdateFinished += n => got++;
		SQ.API.GAME.OnGetDLCUpdateFinished += (n, h) => got++;
		SQ.API.GAME.OnGetDLCProgressFinished += (n, h) => got++;
		foreach (Func<Coroutine> update in new Func<Coroutine>[] { () => SQ.API.GAME.GetLevelsUpdate("1"), () => SQ.API.GAME.GetDLCUpdate("pack-decouverte"), () => SQ.API.GAME.GetDLCProgress("pack-decouverte") })
		{
			// Either a failure or a listener call ends the wait, so an update that reached a
			// listener shows up in got instead of hanging the test.
			int before = failed.Count + got;
			SQ.API.Infos.internetReachable = true; // a false status with login.required makes the game go offline
			update();
			Wait(() => failed.Count + got > before);
		}
		Assert.Equal(0, got);
		// One failure per update, in the order the updates were requested.
		Assert.Equal(new[] { "LevelsUpdate", "DLCUpdate", "DLCProgress" }, failed);
	}

	[Fact]
	public void ALevelsRequestAnsweredByAGatewaysErrorPageFails()
	{
		SQ.API.USER.Login(Register(), "pw", false);
		Wait(() => SQ.API.Infos.Login_cookie != "");
		bool failed = false;
		SQ.API.EventManager.OnRequestFailed += (type, message) => failed |= type == "LEVELS";
		SQ.API.GAME.GetLevels();
		Assert.Null(SQ.API.Network.WWWsDico["Ping"].error); // the ping has its answer; then a gateway answers instead of the server
		// The ping was answered by the real server. From here on, a plain HttpListener on the same
		// URL answers every request.
		Server.Stop();
		using (var gateway = new System.Net.HttpListener())
		{
			gateway.Prefixes.Add(Server.Url + "/");
			gateway.Start();
			// The loop answers every request with a 502 and an HTML body. Disposing the listener
			// at the end of the using makes GetContext throw, which ends the background thread.
			new System.Threading.Thread(() => { try { while (true) { var c = gateway.GetContext(); c.Response.StatusCode = 502; c.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes("<html>Bad Gateway</html>")); c.Response.Close(); } } catch (Exception) { } }) { IsBackground = true }.Start();
			Wait(() => failed);
		}
	}

	[Fact]
	public void AStepUnlockLostInTransportIsQueuedOnce()
	{
		SQ.API.USER.Login(Register(), "pw", false);
		Wait(() => SQ.API.Infos.Login_cookie != "");
		bool failed = false;
		SQ.API.EventManager.OnRequestFailed += (type, message) => failed |= type == "StepUnlock";
		Server.Stop();
		SQ.API.GAME.StepUnlockRaw("step-1", "stars");
		Wait(() => failed);
		// One row for step-1 in StepUnlock means the unlock was queued once, not once per attempt.
		Assert.Equal(1, DatabaseHandler.database.CountLinesFromTable("StepUnlock", "hash", "hash = 'step-1'"));
	}

	[Fact]
	public void WithoutTheLoginCookieTheServerAsksForALoginAndTheGameGoesOffline()
	{
		GameStatus.gold = -1;
		Register();
		// Registered but not logged in, the request carries no cookie: the server asks for a
		// login, the game goes offline, and gold stays at -1 because no data was applied.
		SQ.API.USER.GetUserDatas("all");
		Wait(() => !SQ.API.Infos.internetReachable);
		Assert.Equal(-1, GameStatus.gold);
	}

	[Fact]
	public void AWrongPasswordFailsTheLoginAndGivesNoCookie()
	{
		string hash = Register();
		SQ.API.USER.Login(hash, "other", false);
		Wait(() => SQ.API.Infos.failLogin);
		Assert.Equal("", SQ.API.Infos.Login_cookie);
		Assert.False(SQ.API.Infos.internetReachable);
	}

	[Fact]
	public void AThreeStarSaveEarnsTheLevelRewardOnce()
	{
		SQ.API.USER.Login(Register(), "pw", false);
		Wait(() => SQ.API.Infos.Login_cookie != "");
		JSONNode reply = null;
		SQ.API.GAME.OnSaveFinishedNode += (n, level) => reply = n;
		string result = "{levelHash: lv-1, playDate: \"2024-1-2 10:00:00\", success: 1, finished: 1, totalRealTime: 20000, answers: []}";
		SQ.API.GAME.Save(JSON.Parse(result));
		Wait(() => reply != null);
		Assert.Equal("game.save.success", reply["message"].Value);
		Assert.Equal("game.level.reward.obtained", reply["rewards"]["status"].Value);
		Assert.Equal(10, reply["rewards"]["amount"].AsInt);
		reply = null;
		SQ.API.GAME.Save(JSON.Parse(result));
		Wait(() => reply != null);
		Assert.Equal("game.level.reward.already.obtained", reply["rewards"]["status"].Value);
		UserDatas("gold");
		// 110 is the new account's 100 plus the single reward of 10.
		Assert.Equal(110, GameStatus.gold);
	}
}
