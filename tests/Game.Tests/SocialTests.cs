/*
 * Plays the game's online and social paths through its own scenes. Most tests go back to the map
 * and many log in with Facebook; they then drive taps and Host.Run. Results are checked in the
 * scene's labels and objects found by path, in the local database, and in the server's data read
 * with Ask. Restart clears the engine but keeps the data folder, so a second start reads what the
 * first stored. Some tests stop the server or run a second one on the game's hosts to reach
 * offline queues and alerts; others count static event listeners by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The online and social jobs through the player's scenes and the server stand-in, driven by taps.
public class SocialTests : PlayerTest
{
	const string Menu = "UI Root (2D)/Camera/Anchor/MenuPanel/";
	const string Facebook = "HUD/Camera/Anchor/Top/Facebook";
	const string Entry = "DLC/Camera/Anchor/Window/Grid/DLCEntry(Clone)";

	/// <summary>
	/// Host.Run(5f) lets the start scene finish loading before a test taps.
	/// </summary>
	void Start() { Startup(); Host.Run(5f); }

	// A new player starts on the first level's menu; back from it is the map.
	void ToMap() { Start(); Tap(Menu + "Back", 3f); }

	/// <summary>
	/// Host.Reset clears the engine but not the data folder, so this start reads the database,
	/// account and PlayerPrefs that the earlier start left.
	/// </summary>
	void Restart() { Host.Reset(); Start(); }

	/// <summary>
	/// Finds the level's handler by number and returns its scene path, so Tap reaches the level in
	/// whichever world it was built.
	/// </summary>
	static string Level(int num) { return Program.Path(GameStatus.GetLevelHandler(num).transform); }

	[Fact]
	public void FacebookLoginOnTheMapLinksTheAccountAndShowsTheFriendsAndThePictureAtOnce()
	{
		ToMap();
		// Kept from before the login: the server must link Facebook to this account rather than
		// make a new one.
		string hash = SQ.API.Infos.User_hash;
		Assert.Equal("CONNEXION FACEBOOK", Text(Facebook + "/Label"));
		Tap(Facebook, 10f);
		Assert.True(FB.IsLoggedIn);
		JsonNode owner = Ask("user/check/facebookId/" + FB.UserId);
		Assert.Equal("user.facebookId.used", (string)owner["message"]);
		Assert.Equal(hash, (string)owner["user"]["hash"]);
		Assert.Equal("Camille Martin", (string)Ask("user/data/all")["datas"]["username"]);
		Assert.Equal(FB.UserId, DatabaseHandler.database.SelectItemFromTable("Players", "facebookID", "1")[0]["facebookID"].AsString);
		Assert.Equal("CONNECTÉE À FACEBOOK", Text(Facebook + "/Label"));
		// The friends' cars stand on the map right after the login, without a restart.
		Assert.Equal(new[] { "EMMA PETIT", "LUCAS BERNARD" }, UnityEngine.Object.FindObjectsOfType<FriendCarMap>().Select(c => c.userName).OrderBy(n => n));
		Assert.Equal(2, GameStatus.carHandler.FBpp.GetComponent<UITexture>().mainTexture.width); // the server's picture
		Assert.All(FacebookHandler.facebookFriends, f => Assert.StartsWith("https://graph.facebook.example/" + f.id + "/picture", f.profilePictureURL));
	}

	[Fact]
	public void TheNewCarPopupsShareButtonPublishes()
	{
		ToMap();
		Tap(Facebook, 10f);
		bool published = false;
		// Kept in a local so that finally can remove it from the static event, which would
		// otherwise outlive the test.
		FacebookActions.OnPublishDelegate onPublish = ok => published = ok;
		FacebookActions.OnPublish += onPublish;
		try
		{
			PartialLevelBuilder plb = UnityEngine.Object.FindObjectOfType<PartialLevelBuilder>();
			plb.sizeOnePopup.PopChoosenPopup(plb.unlockedCar, true); // as a wall giving a car does
			Tap("UIPopup/Camera/Anchor/PopupSizeOne/UnlockedCar/Share", 2f);
			Assert.True(published);
			Assert.Equal("Camille Martin a débloqué une nouvelle voiture ! | Rejoins moi dans cette course folle ! | www.racegame.example", Assert.Single(FB.posts));
		}
		finally { FacebookActions.OnPublish -= onPublish; }
	}

	[Fact]
	public void FriendsStandOnTheMapAtTheirLevelsAndRaceTheirBestTimes()
	{
		ToMap();
		Tap(Facebook, 10f);
		PlayerPrefs.SetInt("firstLaunch", 1); // a player who has finished a level: the map at once
		Restart();
		Assert.Equal("CONNECTÉE À FACEBOOK", Text(Facebook + "/Label"));
		var cars = UnityEngine.Object.FindObjectsOfType<FriendCarMap>().OrderBy(c => c.userName);
		// Each friend stands at the level the server gives for them.
		Assert.Equal(new[] { ("EMMA PETIT", 1), ("LUCAS BERNARD", 2) }, cars.Select(c => (c.userName, c.levelReached)));
		// Each car stands at its level's x position or at most 0.5 to the left of it.
		foreach (FriendCarMap car in cars) Assert.InRange(GameStatus.GetLevelHandler(car.levelReached).transform.position.x - car.transform.position.x, 0f, 0.5f);

		Tap(Level(1), 5f);
		string race = Menu + "PregameCars/Cars/Car";
		// The pregame race lists the friends by best time, fastest first. Each entry's last label
		// gives the name, and Info/Time gives the time.
		Assert.Equal(new[] { "LUCAS 21:00", "EMMA 52:00" }, new[] { 0, 1 }.Select(i => Program.Find(race + i).GetComponentsInChildren<UILabel>().Last().text + " " + Text(race + i + "/Info/Time")));
	}

	// Friends as the server lists them, on levels and with best times.
	static SimpleJSON.JSONNode Friends(params (int level, int time)[] friends)
	{
		// Each friend i gets a facebookId, an email and a name built from i, plus the given level
		// and best_time. For example, Friends((2, 0)) is one friend, AMI 0, on level 2 with a best
		// time of 0.
		return SimpleJSON.JSON.Parse("[" + string.Join(",", friends.Select((f, i) => "{\"facebookId\":\"9" + i + "\",\"email\":\"ami" + i + "@mail.example\",\"username\":\"AMI " + i + "\",\"car\":{\"label\":\"VOITURE BONBON\"},\"level\":{\"order\":" + f.level + "},\"best_time\":" + f.time + "}")) + "]");
	}

	[Fact]
	public void TheMapShowsNoMoreFriendsThanItHasCarsAndOnlyThoseOfTheLastProgress()
	{
		ToMap();
		Tap(Facebook, 10f);
		FriendCarMapHandler map = UnityEngine.Object.FindObjectOfType<FriendCarMapHandler>();
		// Four friends but only three cars, so one friend is left off.
		map.testFriendProgress(SimpleJSON.JSON.Parse("{\"friends\":" + Friends((1, 0), (1, 0), (2, 0), (3, 0)).ToString() + "}"));
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<FriendCarMap>().Length);
		map.testFriendProgress(SimpleJSON.JSON.Parse("{\"friends\":" + Friends((2, 0)).ToString() + "}"));
		map.SetFriendCarMapOnPosition(); // as a world built next does
		// Only the later progress's single friend is left on the map.
		Assert.Equal(new[] { "AMI 0" }, UnityEngine.Object.FindObjectsOfType<FriendCarMap>().Select(c => c.userName));
	}

	[Fact]
	public void TheResultsRaceKeepsTheLocalBestTimeAndMakesRoomForThePlayer()
	{
		ToMap();
		Tap(Facebook, 10f);
		FriendCarHandler stats = GameStatus.gameNav.statCarsHandler;
		DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData> { new SQLiteAPIData("bestTime", 30000) }, "version = 'lv-1'");
		stats.LoadData(SimpleJSON.JSON.Parse("[]")); // no friend has a time on the level
		// An empty friend list leaves the local best time as it was.
		Assert.Equal(30000, DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "version = 'lv-1'")[0]["bestTime"].AsInt);
		// As many friends as cars, the player not among them.
		stats.LoadData(Friends((1, 21000), (1, 22000), (1, 23000), (1, 24000)));
		// The player's 25000 is slower than every friend's time, yet the player still gets a car
		// among them, inactive cars included.
		stats.LoadLastData(25000);
		Assert.Contains(stats.carsNode.GetComponentsInChildren<FriendCar>(true), c => c.FBID == FB.UserId && c.time_int == 25000);
	}

	[Fact]
	public void InvitingAFriendFillsTheTankOnceAndTheSameFriendIsRefused()
	{
		ToMap();
		Tap(Facebook, 10f);
		ChartboostSDK.Chartboost.adsAvailable = false; // no video to offer: the fuel alert offers the invitation
		try
		{
			string fuel = "UIPopup/Camera/Anchor/PopupTaille1/PanelAlertFuel/Invite", alert = "UIPopup/Camera/Anchor/PopupAlert/";
			// Two litres is low enough that tapping a level opens the fuel alert.
			FuelHandler.SetFuel(2);
			Tap(Level(1), 3f);
			Tap(fuel, 3f);
			Assert.Contains("label " + alert + "ContinueFacebook/Text = LE PLEIN EST FAIT !", Program.Screen());
			Assert.Equal(10, GameStatus.fuel);
			Assert.Equal(10, (int)Ask("user/data/fuel")["data"]["fuel"]);

			Tap(alert + "ContinueFacebook/Play", 3f);
			Tap(Menu + "Back", 3f);
			// The same low fuel and the same invitation again: this time the game offers to try
			// again and adds no fuel.
			FuelHandler.SetFuel(2);
			Tap(Level(1), 3f);
			Tap(fuel, 3f);
			Assert.NotNull(Program.Find(alert + "TryFBAgain"));
			Assert.Equal(2, GameStatus.fuel);
		}
		finally { ChartboostSDK.Chartboost.adsAvailable = true; }
	}

	[Fact]
	public void AResultSavedOfflineIsSentOnceTheGameIsOnlineAgain()
	{
		Start();
		Tap(Menu + "Play", 6f);
		// The server stops during the level, so the result saved on quitting stays in DatasParties
		// unsent.
		Server.Stop();
		Tap("UI Root (2D)/Camera/Anchor/GamePlay/Quit", 3f);
		Assert.Equal(1, DatabaseHandler.database.CountLinesFromTable("DatasParties", "sended", "sended = 'false'"));

		// Started again on the same port, so the hosts already mapped to it reach it again.
		Server.Start(Server.Port);
		Restart();
		// The restart sent the row and removed it: the table is empty and the server's progress
		// holds lv-1.
		Assert.Equal(0, DatabaseHandler.database.CountLinesFromTable("DatasParties", "sended", string.Empty));
		Assert.Equal("lv-1", (string)Ask("game/progress")["progress"][0]["level"]["hash"]);
	}

	[Fact]
	public void TheServersAlertPopsAndTheStartupGoesOnOnceClosed()
	{
		JsonNode content = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content.json")));
		// The alert is added to a copy of the content, written to the data folder and served by a
		// second server mapped to the game's hosts.
		content["alert"] = new JsonObject { ["title"] = "INFO", ["content"] = "MAINTENANCE CE SOIR", ["link"] = "http://www.racegame.example/info", ["level"] = 0 };
		Directory.CreateDirectory(DataDir);
		File.WriteAllText(Path.Combine(DataDir, "content.json"), content.ToJsonString());
		global::Server.GameServer alerting = new global::Server.GameServer(Path.Combine(DataDir, "content.json"));
		alerting.Start();
		try
		{
			foreach (string host in global::Server.GameServer.Hosts) Host.MapHost(host, alerting.Url);
			// Reset so that the false assert below shows the map is not built while the alert is
			// open.
			PartialLevelBuilder.LDbuilded = false;
			Application.LoadLevel(Scenes.Start);
			Host.Run(5f);
			Assert.Equal("MAINTENANCE CE SOIR", Text("UIPopupLoading/Popup/Alert/Text"));
			Assert.Equal("http://www.racegame.example/info", Program.Find("UIPopupLoading/Popup/Alert/Link").GetComponent<WebRedirector>().myURL);
			Assert.False(PartialLevelBuilder.LDbuilded);
			Tap("UIPopupLoading/Popup/Alert/X", 1f);
			Assert.True(Host.RunUntil(() => PartialLevelBuilder.LDbuilded, 60f));
		}
		finally { alerting.Stop(); }
	}

	// A restart destroys the pack window, and its purchase handlers go with it: only the new
	// window's hear the server's answers.
	[Fact]
	public void AfterARestartOnlyTheNewPackWindowHearsThePurchaseResults()
	{
		Start();
		Restart();
		// Each event's non-public static field holds exactly one handler, the new window's. A
		// handler of the destroyed window left on it would make two.
		foreach (string e in new[] { "OnServerValidatedDLCPurchase", "OnServerRejectedDLCPurchase" })
			Assert.Single(((Delegate)typeof(DLCManager).GetField(e, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).GetInvocationList());
	}

	// The fuel invite panel fills its three friends from a longer list, and an invitation of two
	// friends books the fuel it gives.
	[Fact]
	public void TheFuelInvitePanelShowsThreeFriendsAndAnInvitationBooksTheFuelItGives()
	{
		ToMap();
		Tap(Facebook, 10f);
		GameObject panel = new GameObject("InviteFuel");
		// The panel stays inactive while its fields are set, so the component only wakes, and
		// reads them, once all of them are in place.
		panel.SetActive(false);
		FacebookInviteFuel invite = panel.AddComponent<FacebookInviteFuel>();
		invite.inviteButton = new GameObject("Invite");
		invite.material = Resources.Load<Material>("Friend");
		invite.friends = new[] { 1, 2, 3 }.Select(i => new GameObject("Friend" + i)).ToArray();
		foreach (GameObject f in invite.friends) { f.AddComponent<FacebookFriendHandler>(); f.AddComponent<UITexture>(); f.AddComponent<UILabel>(); }
		panel.SetActive(true);
		// Four friends for three slots: the first three fill them.
		FacebookHandler.facebookFriends = new[] { 1, 2, 3, 4 }.Select(i => new FacebookFriend("10000000000000" + i, "Ami " + i, "https://graph.facebook.example/10000000000000" + i + "/picture")).ToList();
		FacebookHandler.requestDone = true;
		// Console.Error is captured while the panel fills so that any logged exception can be
		// found; finally restores it.
		TextWriter err = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try { Host.Run(3f); }
		finally { Console.SetError(err); }
		Assert.Equal(new[] { "Ami 1", "Ami 2", "Ami 3" }, invite.friends.Select(f => f.GetComponent<UILabel>().text));
		Assert.DoesNotContain("[Exception]", log.ToString());

		int fuel = GameStatus.fuel;
		// CallbackInvite is private and is called by reflection with an invite result naming two
		// friends. The 20 litres it adds are booked in FuelTransactions as fb_connect_earning.
		typeof(FacebookInviteFuel).GetMethod("CallbackInvite", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(invite, new object[] { new FBResult("{\"to\":[\"100000000000001\",\"100000000000002\"]}") });
		Assert.Equal(fuel + 20, GameStatus.fuel);
		Assert.Equal(20, DatabaseHandler.database.SelectItemFromTable("FuelTransactions", "value", "type = 'fb_connect_earning'", 1)[0]["value"].AsInt);
	}

	[Fact]
	public void APackIsNeverBoughtUnpaidAndOnceTheServerOwnsItItsWorldIsBuilt()
	{
		ToMap();
		Tap("DLC/Camera/Anchor/WindowButton", 2f);
		Assert.Equal("PACK DÉCOUVERTE", Text(Entry + "/Title"));
		Tap(Entry, 5f); // the store answers unpaid
		Assert.Equal("0.99 €", Text(Entry + "/Button/Label"));
		Assert.Equal("dlc.notOwned", (string)Ask("dlc/check/pack-decouverte")["code"]);

		Ask("dlc/buy", "dlcHash=pack-decouverte"); // bought before, on another device
		Tap(Entry, 5f); // the server's check, then the bundle's download
		// Owned on the server and downloaded, the entry now offers a visit.
		Assert.Equal("VISITER", Text(Entry + "/Button/Label"));
		Tap(Entry, 5f);
		Assert.Equal("pack-decouverte", GameStatus.currentDLCHash);
		Assert.True(PartialLevelBuilder.LDbuilded);
		Assert.Equal(new[] { "lv-101", "lv-102" }, GameStatus.levelHandlers.Select(h => h.GetLevel().hash));
	}

	// Progress syncs (as when a Facebook account already known logs in) update the owned pack from
	// its progress on the server, here up to its last level, past its last wall; the second sync
	// updates it once more, once.
	[Fact]
	public void ProgressSyncsTakeAPacksProgressPastItsLastWall()
	{
		ToMap();
		Ask("dlc/buy", "dlcHash=pack-decouverte"); // bought on another device: the sync's pack list has it owned
		foreach (string level in new[] { "lv-101", "lv-102" })
			SQ.API.GAME.Save(SimpleJSON.JSON.Parse("{levelHash: " + level + ", playDate: \"2024-1-2 10:00:00\", success: 1, finished: 1, totalRealTime: 20000, answers: []}"));
		Host.Run(2f);
		// The error log is captured during the two syncs to check that the pack's update ran and
		// that nothing threw.
		TextWriter log = Console.Error, captured = new StringWriter();
		Console.SetError(captured);
		try { SQ.API.GAME.GetProgress(); Host.Run(20f); SQ.API.GAME.GetProgress(); Host.Run(20f); }
		finally { Console.SetError(log); }
		Assert.Contains("OnUpdateDLCProgressToLocalBDD for DLC : pack-decouverte", captured.ToString());
		Assert.DoesNotContain("[Exception]", captured.ToString());
		// Level 2 of the pack takes the server's 3 stars in the local table.
		Assert.Equal(3, DatabaseHandler.database.SelectItemFromTable("Levels", "stars", "numLevel = 2 AND DLCHash = 'pack-decouverte'")[0]["stars"].AsInt);
	}
}
