/*
 * Checks the game's library glue without loading any scenes. It covers the fuel needle and gold
 * counter animations, the gold offers built from API JSON and saved to the database, a store
 * purchase credited in game and in the database, and a Facebook login started from cold. StartGame
 * seeds the database and the matching in-memory values, and Offer and Promo build the offer JSON
 * that the item constructors read.
 */
using System;
using System.Collections.Generic;
using OnePF;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class LibsTests : GameTest
{
	/// <summary>
	/// Writes a Players row and copies the same fuel and gold into GameStatus so that memory and
	/// database start out equal; maxFuel 75 sets the needle's scale.
	/// </summary>
	static void StartGame(int fuel, int gold)
	{
		Scenes.Api();
		StartDatabase();
		DatabaseHandler.database.InsertValues("Players", new List<SQLiteAPIData> {
			new SQLiteAPIData("playerName", "anonymous"), new SQLiteAPIData("facebookID", 0),
			new SQLiteAPIData("fuel", fuel), new SQLiteAPIData("gold", gold) });
		GameStatus.fuel = fuel;
		GameStatus.gold = gold;
		GameStatus.maxFuel = 75;
	}

	/// <summary>
	/// Builds the offer JSON by plain concatenation, so hash and sku must not contain quotes and
	/// price is written as a raw number; a null promo leaves the promo key out.
	/// </summary>
	static string Offer(string hash, string sku, string price, string promo)
	{
		return "{\"hash\":\"" + hash + "\",\"label\":\"Sac d'or\",\"description\":\"\",\"gold\":500,\"sku\":\"" + sku
			+ "\",\"offer\":{\"hash\":\"o-" + hash + "\",\"price\":" + price + (promo == null ? "" : ",\"promo\":" + promo) + "}}";
	}

	static string Promo(double fromDays, double toDays, string price)
	{
		// Each date is now shifted by d days, so Promo(-1, 1, "2.99") runs from a day ago to a day
		// ahead.
		Func<double, string> date = d => "{\"date\":\"" + DateTime.UtcNow.AddDays(d).ToString("yyyy-MM-dd HH:mm:ss") + ".000000\",\"timezone\":\"UTC\"}";
		return "{\"price\":" + price + ",\"startDate\":" + date(fromDays) + ",\"endDate\":" + date(toDays) + "}";
	}

	[Fact]
	public void FuelNeedleSweepsUpAndSettlesOnTheNewFuelLevel()
	{
		StartGame(30, 0);
		FuelHandler needle = new GameObject("Aiguille").AddComponent<FuelHandler>();
		// 30 of 75 litres is 72 degrees: 360 - 72 + 90.
		Assert.Equal(18f, needle.transform.localEulerAngles.z, 2);

		GameStatus.fuel = 60;
		needle.UpdatePointer();
		// Up to the stop (360 + 90) in 0.2 s, then back down in 0.2 s.
		Assert.True(Host.RunUntil(() => Mathf.Abs(needle.transform.localEulerAngles.z - 90f) < 0.01f, 0.3f));
		Host.Run(0.3f);
		// 60 litres is 144 degrees: 360 - 144 + 90 = 306; both tweens are gone.
		Assert.Equal(306f, needle.transform.localEulerAngles.z, 2);
		Assert.Null(needle.GetComponent<iTween>());
	}

	[Fact]
	public void GoldLabelCountsInWholeCoinsUpToTheGold()
	{
		GameObject go = new GameObject("Gold");
		UILabel label = go.AddComponent<UILabel>();
		HUDMajValue hud = go.AddComponent<HUDMajValue>();
		hud.part = HUDMajValue.HUDPART.animatedGold;
		label.text = "100";
		GameStatus.gold = 600;
		hud.UpdateTxt();
		Host.Run(1f);
		// One second into the count the label shows a whole number strictly between the old and
		// new gold.
		Assert.InRange(int.Parse(label.text), 101, 599);
		// After 2.6 s in all the count has stopped exactly on the gold.
		Host.Run(1.6f);
		Assert.Equal("600", label.text);
	}

	[Fact]
	public void GoldOfferTakesThePromoPriceOnlyWhileItRuns()
	{
		StartGame(10, 0);
		SQ_API_ITEM_Gold running = new SQ_API_ITEM_Gold(JSON.Parse(Offer("g1", "gold.small", "4.99", Promo(-1, 1, "2.99"))));
		SQ_API_ITEM_Gold over = new SQ_API_ITEM_Gold(JSON.Parse(Offer("g2", "gold.big", "9.99", Promo(-3, -1, "1.99"))));
		SQ_API_ITEM_Gold none = new SQ_API_ITEM_Gold(JSON.Parse(Offer("g3", "gold.huge", "19.99", null)));

		// Only the running promo's window contains now, so its price replaces 4.99, while the
		// ended promo leaves 9.99 in place.
		Assert.Equal(2.99f, running.price);
		Assert.Equal(9.99f, over.price);
		Assert.Equal(19.99f, none.price);
		Assert.Equal(500, none.gold);
		Assert.Equal("o-g3", none.hashOffer);
		// Building each of the three items writes its row, so the table holds three.
		Assert.Equal(3, DatabaseHandler.database.CountLinesFromTable("GoldOffers", "hash", ""));
	}

	[Fact]
	public void AGoldPurchaseTheStoreGrantsCreditsItsGoldInGameAndInTheDatabase()
	{
		StartGame(10, 100);
		SQ_API_ITEM_Gold item = new SQ_API_ITEM_Gold(JSON.Parse(Offer("g1", "gold.small", "4.99", null)));
		// The sku is registered so the handler can map the granted purchase back to this item.
		InAppPurchaseHandler.skuHash[item.sku] = item;
		InAppPurchaseHandler handler = new GameObject("InApp").AddComponent<InAppPurchaseHandler>();
		handler.SubscrivePurchaseEvent();
		OpenIAB.TestGrantPurchase(item.sku);
		try
		{
			InAppPurchaseHandler.PurchaseGold(item);
			Assert.Equal(600, GameStatus.gold);
			Assert.Equal(600, DatabaseHandler.database.SelectItemFromTable("Players", "gold", "1")[0]["gold"].AsInt);
		}
		finally { handler.UnsubscribeEvent(); }
	}

	[Fact]
	public void FacebookLoginFromColdSignsInAndFetchesTheFriends()
	{
		StartGame(10, 0);
		SQ.API.Infos.internetReachable = true;
		// Clearing the friends first means the wait below cannot pass on a list left by another
		// test.
		FacebookHandler.facebookFriends = null;
		// Not initialised yet: Login initialises first and logs in once the SDK answers.
		FacebookHandler.Login();
		Assert.False(FB.IsLoggedIn);
		// Login returns before the SDK answers, so the test runs the engine for up to a second
		// until the friends and the full request are in.
		Assert.True(Host.RunUntil(() => FacebookHandler.facebookFriends != null && FacebookHandler.fullrequestDone, 1f));
		Assert.True(FB.IsLoggedIn);
		Assert.Equal("Camille Martin", SQ.API.Infos.userName);
		Assert.Equal("camille.martin@mail.example", SQ.API.Infos.userEmail);
		Assert.Equal(3, FacebookHandler.facebookFriends.Count);
	}
}
