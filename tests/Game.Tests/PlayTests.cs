using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The game's core loop played through the player's scenes: a level, its results, the map, the
// boosters, the disruptors and a wall.
public class PlayTests : PlayerTest
{
	const string Anchor = "UI Root (2D)/Camera/Anchor/";
	static string Map { get { return Program.Path(PartialLevelBuilder.currentDecorInstance.transform) + "/"; } }
	static readonly JsonArray Steps = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content.json")))["steps"].AsArray();

	// Taps Play on the level's menu and runs the countdown until the first question can be answered.
	void Play()
	{
		Tap(Anchor + "MenuPanel/Play", 0f);
		Assert.True(Host.RunUntil(Ready, 20f), "the level did not start");
	}

	// A question can be answered once it has slid in: the chrono runs and the answers take taps.
	static bool Ready() { return GameStatus.status == GameStatus.Status.Game && GameStatus.gameNav.chrono.running && GamePlay.instance.choix[0].GetComponent<Collider>().enabled; }

	// The question shown, answered by its text as the player reads it: the content's answer 1 is
	// the theme's first choice.
	void Answer(bool right, float thinking = 0.5f)
	{
		Host.Run(thinking);
		UILabel question = GamePlay.instance.devicesPanels.parentQuestions.GetComponentsInChildren<UILabel>()
			.Single(l => l.enabled && Mathf.Abs(l.transform.localPosition.x) < 1f);
		JsonNode level = Steps.SelectMany(s => s["levels"].AsArray()).Single(l => (string)l["hash"] == GameStatus.level.hash);
		JsonNode q = level["theme"]["questions"].AsArray().Single(x => ((string)x["label"]).ToUpper() == question.text);
		bool first = ((int)q["answer"] == 1) == right;
		string choice = ((string)level["theme"]["choices"][first ? 0 : 1]).ToUpper();
		UILabel label = GamePlay.instance.choix.Single(c => c.text == choice);
		Tap(Program.Path(label.transform), 0f);
		Host.RunUntil(() => Ready() || GameStatus.status != GameStatus.Status.Game, 10f);
	}

	// Runs until the results wait for the player's choice.
	static void Results() { Assert.True(Host.RunUntil(() => Object.FindObjectOfType<StatsHandler>() != null && StatsHandler.isWaitingForAnAction, 20f), "no results"); }

	// Plays the level whose menu is open with right answers, up to its results; the reward is taken
	// without a video.
	void PlayLevel()
	{
		Play();
		for (int i = 0; i < GameStatus.level.nbQuestions; i++) Answer(true);
		Results();
		Tap("UIPopup/Camera/Anchor/PopupRound/AskingForVideo/No");
	}

	// From a fresh start, plays level 1 and opens level 2's menu from its results.
	void ToLevel2()
	{
		Startup();
		PlayLevel();
		Tap(Anchor + "Stats/Next", 3f);
		Tap("UIPopup/Camera/Anchor/PopupTuto/TutoLvl2/X", 3f);
		Tap(Map + "Levels/2/Level2", 3f);
	}

	// Plays the level whose menu is open with right answers, the first one too late: no star.
	void PlayLevelTooSlow()
	{
		Play();
		Answer(true, 61f);
		Answer(true);
		Answer(true);
		Results();
	}

	[Fact]
	public void PlayingLevel1RightGivesStarsSavesTheBestTimeAndUnlocksLevel2()
	{
		Startup();
		int finished = 0;
		StatsHandler.OnStarAnimationFinished += () => finished++;
		Play();
		for (int i = 0; i < 3; i++) Answer(true);
		Results();
		Assert.Equal(1, finished);
		Assert.Equal(3, Object.FindObjectOfType<StatsHandler>().stars.Count(s => s.activeSelf));
		SQLiteAPIRow row = DatabaseHandler.database.SelectItemFromTable("Levels", "stars, bestTime", "version = 'lv-1'", -1)[0];
		Assert.Equal(3, (int)row.FindData("stars").dataValue);
		Assert.InRange(GamePlay.gameTime, 1000, 25000);
		Assert.Equal(GamePlay.gameTime, (int)row.FindData("bestTime").dataValue);
		// The server saved the three stars: it pays the level's reward, taken here without a video.
		Tap("UIPopup/Camera/Anchor/PopupRound/AskingForVideo/No");
		Assert.Equal(110, GameStatus.gold);

		// Back on the map: three stars on level 1, level 2 open, level 3 still shut.
		Tap(Anchor + "Stats/Menu", 3f);
		Assert.Equal(3, GameStatus.GetLevelHandler(1).transform.parent.Cast<Transform>().Count(t => t.name == "Star(Clone)"));
		Assert.True(GameStatus.GetLevelHandler(2).isUnlocked);
		Assert.False(GameStatus.GetLevelHandler(3).isUnlocked);
	}

	[Fact]
	public void TheMapDragsSidewaysAndAPinchZoomsItOutUnlessTheShopIsOpen()
	{
		ZoomManager.zoom = 1f; // the game's statics outlive a test: another may have left them
		ZoomManager.zoomSpeed = 0.005f;
		Startup();
		Host.Run(5f);
		Tap(Anchor + "MenuPanel/Back", 3f);
		Camera cam = Object.FindObjectOfType<ZoomManager>().camera;
		Vector3 before = cam.transform.localPosition;
		Assert.True(Program.Drag(Program.Find(Map + "Background"), new Vector2(-300f, 40f)));
		Assert.Equal(before + new Vector3(300f, 0f, 0f), cam.transform.localPosition);
		Assert.True(Program.Drag(Program.Find(Map + "Background"), new Vector2(5000f, 0f)));
		Assert.Equal(103.86f, cam.transform.localPosition.x, 2); // held at the map's left limit
		float size = cam.orthographicSize;
		Program.Pinch(-100f);
		Assert.Equal(0.5f, ZoomManager.zoom, 3);
		Assert.True(cam.orthographicSize > size);
		Tap("HUD/Camera/Anchor/ShopButtons/Bank");
		Program.Pinch(-100f);
		Assert.Equal(0.5f, ZoomManager.zoom, 3);
	}

	[Fact]
	public void BackFromTheNextWorldTheCarIsUpdatedOnItsLevel()
	{
		Startup();
		Host.Run(5f);
		Tap(Anchor + "MenuPanel/Back", 3f);
		Tap(Map + "BandesNext/Button/Next", 8f);
		Tap(Map + "BandesPrev/Button/Prev", 8f);
		Assert.Equal("MOI", GameStatus.carHandler.GetComponentInChildren<UILabel>().text);
	}

	[Fact]
	public void AWrongAnswerCostsFuelAndItsQuestionComesBack()
	{
		Startup();
		Play();
		Answer(false);
		Assert.Equal(9, GameStatus.fuel);
		Assert.Equal(9, (int)DatabaseHandler.database.SelectItemFromTable("Players", "fuel", "", -1)[0].FindData("fuel").dataValue);
		Assert.Equal("9L", Text("HUD/Camera/Anchor/Top/Fuel"));
		for (int i = 0; i < 3; i++) Answer(true);
		Results();
		Assert.Equal(4, GamePlay.instance.devicesPanels.parentQuestions.transform.childCount);
	}

	[Fact]
	public void TheFirstLaunchRefillsATankEmptiedOnTheLastQuestionAndReplaysIt()
	{
		Startup();
		Play();
		Answer(true);
		Answer(true);
		GameStatus.fuel = 1;
		Answer(false);
		Assert.Equal(GameStatus.maxFuel, GameStatus.fuel);
		Answer(true);
		Results();
	}

	[Fact]
	public void ALevelWithFewerQuestionsThanItsCountEndsAfterItsLastOne()
	{
		Startup();
		GameStatus.level.nbQuestions = 4; // its theme holds 3
		Play();
		for (int i = 0; i < 3; i++) Answer(true);
		Results();
	}

	[Fact]
	public void ALevelTooSlowEndsWithoutStarsAndOpensNothing()
	{
		Startup();
		PlayLevelTooSlow();
		Assert.Equal(0, Object.FindObjectOfType<StatsHandler>().stars.Count(s => s.activeSelf));
		Assert.Equal(0, (int)DatabaseHandler.database.SelectItemFromTable("Levels", "stars", "version = 'lv-1'", -1)[0].FindData("stars").dataValue);
		Assert.Null(Program.Find("UIPopup/Camera/Anchor/PopupRound/AskingForVideo/No"));
		Tap(Anchor + "Stats/Menu", 3f);
		Assert.False(GameStatus.GetLevelHandler(2).isUnlocked);
	}

	[Fact]
	public void ALevelLostByTooManyWrongAnswersKeepsNoStarsAndShowsTheFailureSummary()
	{
		ToLevel2();
		Play();
		Answer(false);
		Answer(false); // one more than the level allows for a star
		for (int i = 0; i < 3; i++) Answer(true);
		Results();
		Assert.Equal(0, Object.FindObjectOfType<StatsHandler>().stars.Count(s => s.activeSelf));
		Assert.Equal("ECHEC ! RETENTEZ VOTRE CHANCE", Text(Anchor + "Stats/SyntheEchec/NoBonus")); // no freeze yet
		Assert.Equal(0, (int)DatabaseHandler.database.SelectItemFromTable("Levels", "stars", "version = 'lv-2'", -1)[0].FindData("stars").dataValue);
		Assert.Equal("3", Text("HUD/Camera/Anchor/Top/Stars"));
	}

	[Fact]
	public void CarteAfterALevelWonDrivesTheCarToTheLevelItOpened()
	{
		Startup();
		// Level 1 lost first: its CARTE ends the first launch, so the next CARTE is the usual one.
		PlayLevelTooSlow();
		Tap(Anchor + "Stats/Menu", 3f);
		Tap("UIPopup/Camera/Anchor/PopupTuto/TutoLvl2/X", 3f);
		Tap(Map + "Levels/1/Level1", 3f);
		PlayLevel();
		Tap(Anchor + "Stats/Menu", 5f);
		Assert.Equal(GameStatus.GetLevelHandler(2).transform.position.x, GameStatus.carHandler.transform.position.x, 3);
	}

	[Fact]
	public void TheResultsReplayTheLevelOrGoToTheNextOne()
	{
		Startup();
		PlayLevel();
		Tap(Anchor + "Stats/Replay", 0f);
		Assert.True(Host.RunUntil(Ready, 20f), "no replay");
		Assert.Equal(1, GameStatus.level.numLvl);
		for (int i = 0; i < 3; i++) Answer(true);
		Results();
		Tap("UIPopup/Camera/Anchor/PopupRound/AskingForVideo/No");
		Tap(Anchor + "Stats/Next", 3f);
		Tap("UIPopup/Camera/Anchor/PopupTuto/TutoLvl2/X", 3f);
		Tap(Map + "Levels/2/Level2", 3f);
		Assert.Equal(2, GameStatus.level.numLvl);
		Assert.Equal("2", Text(Anchor + "MenuPanel/LevelNum"));
		Tap(Anchor + "MenuPanel/Back", 3f);
		Assert.True(GameStatus.gameNav.plateauUI.activeSelf);
	}

	[Fact]
	public void FreezeStopsTheChronoAndSlowSlowsIt()
	{
		Startup();
		GameStatus.nbFreeze = GameStatus.nbSlow = 1; // one of each, as bought in the shop
		Play();
		ChronoScript chrono = GameStatus.gameNav.chrono;
		double start = chrono.score;
		Tap(Anchor + "GamePlay/Slow", 3f);
		Assert.InRange(chrono.score - start, 800, 1000);
		Assert.Equal(0, GameStatus.nbSlow);
		Host.Run(5f);
		Assert.Equal(1f, Time.timeScale);
		start = chrono.score;
		Tap(Anchor + "GamePlay/Freeze", 3f);
		Assert.Equal(start, chrono.score, 0);
		Assert.Equal(0, (int)DatabaseHandler.database.SelectItemFromTable("Players", "freeze", "", -1)[0].FindData("freeze").dataValue);
		Answer(true);
		Assert.True(chrono.running);
	}

	[Theory]
	[InlineData(2, "reverse")]
	[InlineData(3, "shrink")]
	[InlineData(4, "small")]
	[InlineData(6, "strobe")]
	[InlineData(7, "switch")]
	public void EachDisruptorOfTheContentDoesItsEffect(int level, string code)
	{
		Startup();
		Host.Run(10f); // the first start ends on level 1's menu
		Tap(Anchor + "MenuPanel/Back", 2f);
		if (level > 4) Tap(Map + "BandesNext/Button/Next", 5f);
		// The level is reached as if played up to it: unlocked, and the walls before it passed.
		GameStatus.GetLevelHandler(level).Unlock();
		WallChecker.CheckWalls();
		Host.Run(3f);
		Tap(Map + "Levels/" + level + "/Level" + level, 3f);
		Assert.Equal(code, GameStatus.level.perturbateur.code);
		int fired = 0;
		PerturbateurHandler.OnPerturbateur += () => fired++;
		Play();
		GamePlay gp = GamePlay.instance;
		string first = gp.choix[0].text;
		Answer(true);
		switch (code)
		{
			case "shrink": Assert.Equal(0.5f, gp.choix[0].transform.localScale.x); break;
			case "small": Assert.True(gp.decorTweenScale.transform.localScale.x < 1f); break;
			case "strobe": Assert.True(gp.yellowButton.activeInHierarchy && gp.yellowButton.transform.parent.name == "Circle"); break;
			case "switch": Assert.NotEqual(first, gp.choix[0].text); break;
		}
		Answer(true);
		if (code == "switch") for (int i = 0; i < 6; i++) Answer(false); // its 2 swaps are spent
		Answer(true);
		Results();
		if (code == "shrink") Assert.Equal(1f, gp.choix[0].transform.localScale.x); // grown back
		QuestionProperty[] reversed = gp.devicesPanels.parentQuestions.GetComponentsInChildren<QuestionProperty>(true).Where(q => q.reversed).ToArray();
		// "reverse" mirrors two questions as they slide in.
		if (code == "reverse") Assert.True(reversed.Length == 2 && reversed.All(q => q.transform.localScale.x < 0f));
		else Assert.Empty(reversed);
		Assert.True(code == "switch" ? fired == 2 : fired > 0);
	}

	[Fact]
	public void AWallOpensWithStarsAndGivesItsGold()
	{
		ToLevel2();
		PlayLevel();
		Tap(Anchor + "Stats/Menu", 3f);
		int gold = GameStatus.gold;
		Assert.False(GameStatus.GetLevelHandler(3).isUnlocked);
		Tap(Map + "Walls/Wall/NormalUnlock/ButtonStar", 3f);
		Assert.True(GameStatus.GetLevelHandler(3).isUnlocked);
		Assert.Equal(gold + 20, GameStatus.gold);
		Assert.Equal("20", Text("UIPopup/Camera/Anchor/PopupAlert/StepGiveGold/StickerTextBot/GoldValue"));
	}
}
