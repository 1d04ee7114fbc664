/*
 * Keeps the player's gold balance, held in GameStatus.gold, in step with a local SQLite Players
 * table and the HUD. Each mutator changes the in-memory value first, then writes the new total to
 * the table with "1" as the row condition, then refreshes the HUD text. BuyGold also reports the
 * purchase to the server API and remembers it in static fields, while SyncroGoldFromServer only
 * issues a server request for the balance.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoldHandler : MonoBehaviour {

	public static SQ_API_ITEM_Gold lastBoughtGold;
	public static string lastTransactionID;

	/// <summary>
	/// Alias for GameStatus.gold, so every method here reads and writes the shared game-wide
	/// balance.
	/// </summary>
	public static int gold {
		get { return GameStatus.gold; }
		set { GameStatus.gold = value; }
	}

	void Start () {
	}
	
	public static void SyncroGoldFromServer() {
		SQ.API.USER.GetGold();
	}

	public static void SpendGold(int amount) {
		gold -= amount;
		
		//OFFLINE
		SQLiteAPI database = DatabaseHandler.database;
		// The full new total is written, not the difference, so after the call the stored value
		// matches the in-memory balance.
		var updateValues = new List<SQLiteAPIData>();
		updateValues.Add(new SQLiteAPIData("gold", GameStatus.gold));
		
		database.UpdateTable("Players", updateValues, "1");

		Debug.LogError("Loose " + amount + " Gold(s) -> " + GameStatus.gold);

		HUDMajValue.UpdateTxtAll();
	}

	public static void BuyGold(SQ_API_ITEM_Gold goldItem, string transactionID, string sku) {
		Debug.LogError("Add " + goldItem.gold + " Gold(s) : " + gold + " => " + (gold + goldItem.gold));

		gold += goldItem.gold;

		//OFFLINE
		SQLiteAPI database = DatabaseHandler.database;
		var updateValues = new List<SQLiteAPIData>();
		updateValues.Add(new SQLiteAPIData("gold", GameStatus.gold));
		
		database.UpdateTable("Players", updateValues, "1");
		
		// UTC timestamp in which month and day are not zero-padded while hours, minutes and
		// seconds are.
		string dateTime = System.DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss");
		
		SQ.API.SHOP.BuyGold(goldItem.hashOffer, dateTime, transactionID, sku, goldItem.gold);

		HUDMajValue.UpdateTxtAll();

		// Set after the server call and overwritten by every BuyGold, so they hold only the most
		// recent purchase.
		lastBoughtGold = goldItem;
		lastTransactionID = transactionID;
	}

	public static void GainGold(int amount) {
		gold += amount;

		Debug.LogError("Gain " + amount + " Gold(s) -> " + gold);
		
		//OFFLINE
		SQLiteAPI database = DatabaseHandler.database;
		var updateValues = new List<SQLiteAPIData>();
		updateValues.Add(new SQLiteAPIData("gold", gold));
		
		database.UpdateTable("Players", updateValues, "1");

		HUDMajValue.UpdateTxtAll();
	}

	public static void SetGold(int nvalue) {
		Debug.LogError("Setting gold to : " + nvalue);

		gold = nvalue;

		//OFFLINE
		SQLiteAPI database = DatabaseHandler.database;
		var updateValues = new List<SQLiteAPIData>();
		updateValues.Add(new SQLiteAPIData("gold", gold));
		
		database.UpdateTable("Players", updateValues, "1");

		HUDMajValue.UpdateTxtAll();
	}
}
