using System;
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
		{
			Application.LoadLevel(Scenes.Start);

			// The startup ends by wiring the map's button to the next world.
			Assert.True(Host.RunUntil(() => PartialLevelBuilder.LDbuilded && NextWorld() != null && NextWorld().onClick.Count > 0, 120f));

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
		}
	}

	static UIEventTrigger NextWorld()
	{
		Transform next = PartialLevelBuilder.currentDecorInstance == null ? null : PartialLevelBuilder.currentDecorInstance.transform.Find("BandesNext/Button/Next");
		return next == null ? null : next.GetComponent<UIEventTrigger>();
	}
}
