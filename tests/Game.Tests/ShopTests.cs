using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The economy as a player uses it: the HUD's shop buttons, the fuel alert, the fuel clock and the
// rewards, through the player's scenes against the server stand-in.
public class ShopTests : PlayerTest
{
	const string Shop = "Shop/Camera/Anchor/", Cat = Shop + "Categories/", Hud = "HUD/Camera/Anchor/";
	const string Popups = "UIPopup/Camera/Anchor/", Alert = Popups + "PopupTaille1/PanelAlertFuel/";

	// The game's statics outlive a test: a video seen in one would spare the next its ad.
	public ShopTests() { FuelFillByVideo.JustSawVideo = false; }

	// What the server holds for the signed-in player.
	JsonNode ServerData() { return Ask("user/data/all")["datas"]; }

	static int Db(string column) { return DatabaseHandler.database.SelectItemFromTable("Players", column, "1")[0][column].AsInt; }

	static bool Opened(string popup) { return Program.Find(Popups + popup).GetComponent<MicroPopupHandler>().opened; }

	// Fuel lost as a wrong answer loses it (GamePlay.HandleAnswer): here and on the server.
	static void LoseFuel(int litres)
	{
		FuelHandler.SetFuel(GameStatus.fuel - litres, true);
		SQ.API.USER.LooseFuel(-litres, "q-1-1", DateTime.UtcNow.ToString("yyyy-M-d HH:mm:ss"));
		FuelBackgroundCalculator.ComputeAndStartRenderTimeSTATIC();
		Host.Run(1f);
	}

	// Down to 3 litres, from the first launch's level menu back to the map, then a tap on level 1.
	void LowOnFuelTapLevelOne()
	{
		Startup();
		LoseFuel(7);
		Host.Run(5f);
		Tap("UI Root (2D)/Camera/Anchor/MenuPanel/Back", 3f);
		Tap("PlateauRoot/Anchor/PlateauPanel/DragablePanel/AnchorPaysages/FutureCity(Clone)/Levels/1/Level1", 3f);
		Assert.False(GameStatus.isInPregame);
	}

	[Fact]
	public void TheStationSellsABiggerTankForGoldAndFillsIt()
	{
		Startup();
		Tap(Hud + "ShopButtons/Station");
		Assert.Equal("50 OR", Text(Cat + "Essence/SmallPack/Sticker/Price/Value/Label"));
		Tap(Cat + "Essence/SmallPack");
		Tap(Shop + "PopupShop/FuelConfirmation/Yes", 3f);
		Assert.Equal((15, 15, 50), (GameStatus.fuel, GameStatus.maxFuel, GameStatus.gold));
		Assert.Equal((15, 50), (Db("fuel"), Db("gold")));
		JsonNode s = ServerData();
		Assert.Equal((15, 15, 50), ((int)s["fuel"], (int)s["fuelCapacity"], (int)s["gold"]));
		Assert.Equal(("15L", "50"), (Text(Hud + "Top/Fuel"), Text(Hud + "Top/Gold")));
	}

	[Fact]
	public void ABankPurchaseGoesToTheStoreWhichLeavesItUnpaidAndTheGoldAsItWas()
	{
		Startup();
		Tap(Hud + "ShopButtons/Bank");
		Assert.Equal(("100", "0.99 €"), (Text(Cat + "Banque/SmallPack/Sticker/Amount/Label"), Text(Cat + "Banque/SmallPack/Sticker/Price/Label")));
		Tap(Cat + "Banque/SmallPack", 3f);
		Assert.Equal("achat::selection-pack", Xitti.pages.Last()[0]);
		Assert.Equal((100, 100, 100), (GameStatus.gold, Db("gold"), (int)ServerData()["gold"]));
		Assert.False(GameStatus.shop.syntheAchat.opened);
		Assert.True(ShopHandler.canInteract);
	}

	[Fact]
	public void TheBoosterShopSellsAnUnlockedBoosterForGold()
	{
		Startup();
		// Level 8 reached: slow is unlocked there, freeze one level later.
		DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData> { new SQLiteAPIData("unlocked", "true") }, "1");
		Tap(Hud + "ShopButtons/Boost");
		Assert.DoesNotContain("label " + Cat + "Boost/Freeze/Price = 20 OR", Program.Screen());
		Assert.Equal("20 OR", Text(Cat + "Boost/Slow/Price"));
		Tap(Cat + "Boost/Slow");
		Tap(Shop + "PopupShop/BonusConfirmation/Yes", 3f);
		Assert.Equal((1, 80), (GameStatus.nbSlow, GameStatus.gold));
		Assert.Equal((1, 80, 80), (Db("slow"), Db("gold"), (int)ServerData()["gold"]));
	}

	[Fact]
	public void TheGarageShowsTheServersCarsAndTheChosenOneDrivesOnTheMap()
	{
		Startup();
		Tap(Hud + "ShopButtons/Garage");
		Func<string[]> labels = () => new[] { "BASQUETTE", "BONBON", "FUSEE" }.Select(c => Text(Cat + "Garage/Grid/VOITURE " + c + "/Button/Label")).ToArray();
		Assert.Equal(new[] { "CHOISI", "CHOISIR", "BLOQUÉ" }, labels());
		Tap(Cat + "Garage/Grid/VOITURE BONBON/Button", 2f);
		Assert.Equal(new[] { "CHOISIR", "CHOISI", "BLOQUÉ" }, labels());
		Assert.Equal("VOITURE BONBON", GameStatus.carHandler.carGFX.GetComponent<UISprite>().spriteName);
		Assert.Equal("car-bonbon", (string)ServerData()["car"]["hash"]);

		// Shown before the server's cars come, the slots are locked; the answer, come while the
		// shop is shut, shows them again once it opens.
		Tap(Shop + "Back/Map");
		CarGarageHandler.listCarsDatas.Clear();
		Tap(Hud + "ShopButtons/Garage");
		Assert.Equal(new[] { "BLOQUÉ", "BLOQUÉ", "BLOQUÉ" }, labels());
		Tap(Shop + "Back/Map");
		CarGarageHandler.LoadUnlockedCar();
		Host.Run(2f);
		Tap(Hud + "ShopButtons/Garage");
		Assert.Equal(new[] { "CHOISIR", "CHOISI", "BLOQUÉ" }, labels());
		// Refreshed while an object above its category is inactive, a slot leaves the category on.
		GameObject categories = Program.Find(Cat.TrimEnd('/'));
		categories.SetActive(false);
		CarGarageHandler.CheckAllButtonColor(false);
		categories.SetActive(true);
		Assert.Equal(new[] { "CHOISIR", "CHOISI", "BLOQUÉ" }, labels());
	}

	[Fact]
	public void FuelComesBackByTheClockAndTheHudCountsDownTheNextLitre()
	{
		Startup();
		LoseFuel(3);
		Host.Run(1f);
		Assert.Matches(@"^\+1L DANS 1[45] : \d\d$", Text(Hud + "Top/FuelTimer"));
		// Back after 31 minutes away: the two litres due come at once, here and on the server.
		DatabaseHandler.database.UpdateTable("Parametres", new List<SQLiteAPIData> { new SQLiteAPIData("value", DateTime.UtcNow.AddMinutes(-31).ToString()) }, "key = 'lastUpdateFuel'");
		Host.Pause(true);
		Host.Pause(false);
		Host.Run(3f);
		Assert.Equal((9, 9, 9), (GameStatus.fuel, Db("fuel"), (int)ServerData()["fuel"]));
		Assert.Matches(@"^\+1L DANS 14 : 5\d$", Text(Hud + "Top/FuelTimer"));
		Host.Run(10f);
		Assert.Matches(@"^\+1L DANS 14 : 4\d$", Text(Hud + "Top/FuelTimer"));
		// The full-tank notification is iOS only (FuelBackgroundCalculator.OnApplicationPause): the
		// pause left the two that the start scheduled (MainDatabase).
		Assert.Equal(new[] { 1, 3 }, Xitti.notifications.Keys.OrderBy(k => k));
	}

	[Fact]
	public void LowOnFuelAVideoAddsThreeLitresAndTheLevelOpens()
	{
		LowOnFuelTapLevelOne();
		Assert.Equal("ATTENTION !\nVOUS N'AVEZ PLUS\nQUE 3 LITRES !", Text(Alert + "StandardText"));
		Tap(Alert + "Video", 3f);
		Assert.Equal((6, 6, 6), (GameStatus.fuel, Db("fuel"), (int)ServerData()["fuel"]));
		Assert.Equal(0f, SQ.API.Network.TimersDico["ReplenishFuelVIDEO"]); // the video request is no longer pending
		Assert.True(GameStatus.isInPregame);
	}

	[Fact]
	public void LowOnFuelTheAlertShowsTheHudsTimeAndGoldEqualToThePriceBuysTheSmallestTankAtOnce()
	{
		Startup();
		// The station's smallest tank leaves 50 gold, the price of the smallest tank again.
		Tap(Hud + "ShopButtons/Station");
		Tap(Cat + "Essence/SmallPack");
		Tap(Shop + "PopupShop/FuelConfirmation/Yes", 3f);
		Tap(Shop + "Back/Map", 2f);
		LoseFuel(12);
		Tap("UI Root (2D)/Camera/Anchor/MenuPanel/Back", 3f);
		Tap("PlateauRoot/Anchor/PlateauPanel/DragablePanel/AnchorPaysages/FutureCity(Clone)/Levels/1/Level1", 0f);
		Assert.True(Host.RunUntil(() => Opened("PopupTaille1"), 10f));
		Assert.Equal(Text(Hud + "Top/FuelTimer"), Text(Alert + "TimerText"));
		Tap(Alert + "Purchase");
		Tap(Popups + "PopupAlert/FuelBuyValidation/Yes", 3f);
		Assert.Equal((20, 20, 0), (GameStatus.fuel, GameStatus.maxFuel, GameStatus.gold));
		Assert.Equal(20, (int)ServerData()["fuel"]);
		Assert.True(GameStatus.isInPregame);
	}

	[Fact]
	public void LowOnFuelPlayingAnywayShowsAnAdThenTheLevel()
	{
		LowOnFuelTapLevelOne();
		Tap(Alert + "XFuel", 3f);
		Assert.EndsWith("portal.example/home", AD2Play.portalUrl);
		Assert.True(GameStatus.isInPregame);
	}

	[Fact]
	public void LowOnFuelTheStationIsOneTapAway()
	{
		LowOnFuelTapLevelOne();
		Assert.True(GameStatus.isPopupDisplaying);
		Tap(Alert + "Station", 2f);
		Assert.False(Opened("PopupTaille1"));
		Assert.False(GameStatus.isPopupDisplaying);
		Assert.True(Program.Find(Cat + "Essence/SmallPack").activeInHierarchy);
	}

	[Fact]
	public void TheDailyRewardIsPaidOnceADayFromTheSecondStart()
	{
		Startup();
		PlayerPrefs.SetInt("firstLaunch", 1); // as going on from the first level's results does
		for (int start = 2; start <= 3; start++)
		{
			Host.Reset();
			Startup();
			Host.Run(3f);
			Assert.Equal((125, 125, 125), (GameStatus.gold, Db("gold"), (int)ServerData()["gold"]));
			Assert.Equal(start == 2 ? "+25 OR" : null, Program.Find(Popups + "PopupAlert/DailyReward/Amount")?.GetComponent<UILabel>().text);
		}
	}

	// Level 1 won with three stars, up to the after-game reward's video offer.
	void WinLevelOne()
	{
		Startup();
		Tap("UI Root (2D)/Camera/Anchor/MenuPanel/Play", 5f);
		GamePlay gp = UnityEngine.Object.FindObjectOfType<GamePlay>();
		BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
		for (int i = 0; i < 3; i++)
		{
			GameObject question = ((List<GameObject>)typeof(GamePlay).GetField("totalQuestions", own).GetValue(gp))[(int)typeof(GamePlay).GetField("currentQuestion", own).GetValue(gp)];
			Program.Tap(UnityEngine.Object.FindObjectsOfType<AnswerButtonProperty>().First(a => a.answerID == question.GetComponent<QuestionProperty>().reponseID).gameObject);
			Host.Run(2f);
		}
		Assert.True(Host.RunUntil(() => Opened("PopupRound"), 20f));
		Assert.Equal("VOUS AVEZ GAGNÉ 10", Text(Popups + "PopupRound/AskingForVideo/Winning"));
	}

	// The video button turned off and on again without its optional label (ButtonPusher.TurnOn).
	[Fact]
	public void AButtonWithoutALabelTurnsOnAgainAndTakesAPush()
	{
		GameObject button = new GameObject("Yes");
		button.AddComponent<BoxCollider>();
		ButtonPusher pusher = button.AddComponent<ButtonPusher>();
		GameObject[] parts = new[] { "Unpushed", "Pushed", "Lighted" }.Select(n => new GameObject(n)).ToArray();
		foreach (GameObject part in parts) part.transform.parent = button.transform;
		(pusher.buttonUnpushed, pusher.buttonPushed, pusher.buttonUnpushedLighted) = (parts[0], parts[1], parts[2]);
		pusher.TurnOff();
		pusher.TurnOn();
		pusher.Push();
		Assert.Equal((false, true), (parts[0].activeSelf, parts[1].activeSelf));
	}

	[Fact]
	public void AfterThreeStarsAVideoDoublesTheLevelsGold()
	{
		WinLevelOne();
		Tap(Popups + "PopupRound/AskingForVideo/Yes", 3f);
		Assert.Equal((120, 120, 120), (GameStatus.gold, Db("gold"), (int)ServerData()["gold"]));
	}

	// The server gone while the video plays: the reward is queued, then sent once at the next
	// online start.
	[Fact]
	public void ARewardEarnedOfflineReachesTheServerOnce()
	{
		WinLevelOne();
		Server.Stop();
		Tap(Popups + "PopupRound/AskingForVideo/Yes", 5f);
		Assert.Equal(1, DatabaseHandler.database.CountLinesFromTable("DatasParties", "sended", "sended = 'false' AND jsonType = 'rewardDatas'"));
		Server.Start(Server.Port);
		for (int start = 0; start < 2; start++)
		{
			Host.Reset();
			Startup();
			Host.Run(5f);
			Assert.Equal(0, DatabaseHandler.database.CountLinesFromTable("DatasParties", "sended", string.Empty));
			Assert.Equal(120, (int)ServerData()["gold"]);
		}
	}
}
