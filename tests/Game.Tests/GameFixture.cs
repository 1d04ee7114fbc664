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

	// Loads the first scene and runs the startup until the map is built.
	protected void Startup()
	{
		PartialLevelBuilder.LDbuilded = false;
		Application.LoadLevel(Scenes.Start);
		Assert.True(Host.RunUntil(() => PartialLevelBuilder.LDbuilded, 120f), "the map was not built");
	}

	// Taps the active object at that path, then runs the game on for some seconds.
	protected void Tap(string path, float seconds = 1f)
	{
		GameObject go = Program.Find(path);
		Assert.True(go != null, "nothing to tap at " + path);
		Program.Tap(go);
		Host.Run(seconds);
	}

	public override void Dispose()
	{
		base.Dispose();
		Server.Stop();
	}
}
