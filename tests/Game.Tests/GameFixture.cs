using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of the tests: a fresh engine and an empty data folder for each test.
public abstract class GameTest : IDisposable
{
	protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		Host.Reset();
	}

	// The local database, created or brought up to date by the game's own scripts.
	protected static void StartDatabase()
	{
		MainDatabase md = new GameObject("MainDatabase").AddComponent<MainDatabase>();
		md.databaseName = "quiz.db";
		md.UpdateDB();
	}

	public virtual void Dispose()
	{
		Host.Reset();
		try { Directory.Delete(DataDir, true); } catch (IOException) { }
	}
}

// Base of the tests that run the game as the player starts it: the server stand-in on loopback,
// the game's hosts mapped to it, the player's scenes, and taps as the player delivers them.
public abstract class PlayerTest : GameTest
{
	protected readonly global::Server.GameServer Server = new global::Server.GameServer();

	protected PlayerTest()
	{
		Server.Start();
		foreach (string host in global::Server.GameServer.Hosts) Host.MapHost(host, Server.Url);
		Scenes.Register();
	}

	// Loads the first scene and runs the startup until the map is built and the loading cover lets
	// taps through.
	protected void Startup()
	{
		PartialLevelBuilder.LDbuilded = false;
		Application.LoadLevel(Scenes.Start);
		Assert.True(Host.RunUntil(() => PartialLevelBuilder.LDbuilded && !Scenes.Covered(GameStatus.gameNav.gameObject), 120f), "the map was not built");
	}

	// Taps the active object at that path, then runs the game on for some seconds.
	protected void Tap(string path, float seconds = 1f)
	{
		GameObject go = Program.Find(path);
		Assert.True(go != null, "nothing to tap at " + path);
		Assert.True(Program.Tap(go), "no UI camera reaches " + path);
		Host.Run(seconds);
	}

	protected static string Text(string path) { return Program.Find(path).GetComponent<UILabel>().text; }

	// The server's answer to the game's own session.
	protected System.Text.Json.Nodes.JsonNode Ask(string path, string form = null)
	{
		var req = new System.Net.Http.HttpRequestMessage(form == null ? System.Net.Http.HttpMethod.Get : System.Net.Http.HttpMethod.Post, Server.Url + "/index.php/60/" + path);
		if (form != null) req.Content = new System.Net.Http.StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
		req.Headers.Add("Cookie", SQ.API.Infos.Login_cookie);
		using (var http = new System.Net.Http.HttpClient()) return System.Text.Json.Nodes.JsonNode.Parse(http.Send(req).Content.ReadAsStringAsync().Result);
	}

	public override void Dispose()
	{
		base.Dispose();
		Server.Stop();
	}
}
