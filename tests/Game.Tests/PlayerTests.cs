using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The player's startup: scenes built in code, run against the in-process server.
public class PlayerTests : PlayerTest
{
	[Fact]
	public void StartupBuildsTheMapOfTheServersFirstWorld()
	{
		Startup();
		// The startup ends by wiring the map's button to the next world.
		Assert.True(Host.RunUntil(() => NextWorld() != null && NextWorld().onClick.Count > 0, 120f));

		// The first world holds the levels of the steps before the first one that ends a world.
		JsonArray steps = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content.json")))["steps"].AsArray();
		int end = (int)steps.First(s => (int)s["endStep"] == 1)["order"];
		var expected = steps.Where(s => (int)s["order"] < end).SelectMany(s => s["levels"].AsArray())
			.Select(l => ((int)l["order"], (string)l["hash"], ((string)l["theme"]["choices"][0]).ToUpper())).ToList();
		var actual = GameStatus.levelHandlers.Select(h => (h.numLvl, h.GetLevel().hash, h.labelThemeTop.text)).ToList();
		Assert.Equal(expected, actual);
		Assert.All(GameStatus.levelHandlers, h => Assert.Equal(h.numLvl.ToString(), h.labelLevel.text));
		// A new player may only open the first level.
		Assert.Equal(new[] { 1 }, GameStatus.levelHandlers.Where(h => h.isUnlocked).Select(h => h.numLvl));
		// The player row rebuilt after the level update is still marked anonymous.
		Assert.Equal("0", DatabaseHandler.database.SelectItemFromTable("Players", "facebookID", "1")[0]["facebookID"].AsString);
	}

	// Started again on the same data folder as the player starts it (a server of its own each time,
	// its accounts kept in the data folder), the game logs in with the account it stored and
	// reaches the same map, gold and fuel.
	[Fact]
	public void RestartLogsInWithTheStoredAccount()
	{
		string file = Path.Combine(Application.persistentDataPath, "server-state.json");
		using (Serve(new global::Server.GameServer(null, file))) Start();
		var (hash, map, hud) = (SQ.API.Infos.User_hash, Map(), Hud());

		using (Serve(new global::Server.GameServer(null, file)))
		{
			Start();
			Assert.True(SQ.API.Infos.internetReachable);
			Assert.NotEmpty(SQ.API.Infos.Login_cookie);
			Assert.Equal(hash, SQ.API.Infos.User_hash);
			Assert.Equal(map, Map());
			Assert.Equal(hud, Hud());
		}
	}

	// With no server to reach, a start on a filled data folder goes offline and builds the same map.
	[Fact]
	public void StartsOfflineFromTheLocalData()
	{
		Start();
		var map = Map();
		Server.Stop();
		Start();
		Assert.False(SQ.API.Infos.internetReachable);
		Assert.Equal(map, Map());
	}

	// The start scene loaded again, as a new login does: the handlers destroyed with the first one
	// no longer listen to the game's events.
	[Fact]
	public void AReloadedStartLeavesNoDestroyedHandlerListening()
	{
		Startup();
		var deadBefore = DeadHandlers().ToList(); // those of objects that earlier tests' engines dropped
		Startup();
		Assert.Empty(DeadHandlers().Except(deadBefore, ReferenceEqualityComparer.Instance));
	}

	// The destroyed map handlers that the static events still call.
	static IEnumerable<object> DeadHandlers()
	{
		var events = new (Type, object, string)[] { (typeof(PartialLevelBuilder), null, "OnGenerationFinished"), (typeof(CarHandler), null, "OnForcePosition"),
			(typeof(SQ_API_GAME), SQ.API.GAME, "OnGetFriendsProgressFinished"), (typeof(SQ_API_GAME), SQ.API.GAME, "OnGetFriendsRankingFinished") };
		foreach (var (type, owner, name) in events)
		{
			Delegate handlers = (Delegate)type.GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
			foreach (Delegate h in handlers == null ? new Delegate[0] : handlers.GetInvocationList())
				if ((h.Target is VisibilityHandler || h.Target is FriendCarMapHandler || h.Target is FriendCarHandler || h.Target is DraggablePanelAdjust) && (UnityEngine.Object)h.Target == null)
					yield return h.Target;
		}
	}

	// A scenery piece whose mesh filter holds no mesh is kept when a world is cut at its wall.
	[Fact]
	public void CuttingAWorldKeepsASceneryPieceWithoutMesh()
	{
		GameObject world = new GameObject("World"), wall = new GameObject("Wall");
		GameObject piece = new GameObject("Piece");
		piece.transform.parent = new GameObject("Item2").transform;
		piece.transform.parent.parent = world.transform;
		piece.AddComponent<MeshFilter>();
		LevelBuilder.CleanWorld(world.transform, ref wall);
		Host.Run(0.1f);
		Assert.True(piece != null);
	}

	global::Server.GameServer Serve(global::Server.GameServer server)
	{
		server.Start();
		foreach (string host in global::Server.GameServer.Hosts) Host.MapHost(host, server.Url);
		return server;
	}

	// A start as a new process begins it: the engine cleared, the data folder kept.
	void Start()
	{
		Host.Reset();
		Startup();
		Host.Run(5f);
	}

	static List<(int, string, bool)> Map() { return GameStatus.levelHandlers.Select(h => (h.numLvl, h.GetLevel().hash, h.isUnlocked)).ToList(); }

	[Fact]
	public void TheSettingsTurnTheMusicOffAndKeepTheChoice()
	{
		Startup();
		Tap("UI Root (2D)/Camera/Anchor/MenuPanel/Back", 3f);
		Tap("HUD/Camera/Anchor/Top/Param", 2f);
		const string music = "UIPopup/Camera/Anchor/PopupParam/Param/Musique/Toggle/Slider";
		Tap(music);
		Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled"));
		Assert.NotEmpty(AudioController.musiques);
		Assert.All(AudioController.musiques, m => Assert.Equal(0f, m.volume));
		Tap(music);
		Assert.True(AudioController.musicsEnabled);
		// A UI sound registered while the effects are off stays silent until they are on again.
		const string effects = "UIPopup/Camera/Anchor/PopupParam/Param/EffetSonore/Toggle/Slider";
		Tap(effects);
		UIPlaySound sound = new GameObject("Sound").AddComponent<UIPlaySound>();
		AudioController.RegisterUIPlaySound(sound);
		Assert.Equal(0f, sound.volume);
		Tap(effects);
		Assert.Equal(1f, sound.volume);
	}

	static string Hud() { return Text("HUD/Camera/Anchor/Top/Gold") + " " + Text("HUD/Camera/Anchor/Top/Fuel"); }

	static UIEventTrigger NextWorld()
	{
		Transform next = PartialLevelBuilder.currentDecorInstance == null ? null : PartialLevelBuilder.currentDecorInstance.transform.Find("BandesNext/Button/Next");
		return next == null ? null : next.GetComponent<UIEventTrigger>();
	}
}
