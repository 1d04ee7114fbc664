/*
 * Fades a purchase panel in and out with iTween and shows the result text of a transaction. A
 * completed purchase whose SKU or item name matches a small-fuel product logs a fuel transaction,
 * adds 100 fuel and writes the new total to the Players table. Other products only switch the
 * texts.
 */
using UnityEngine;
using static SQ.API;
using System.Collections.Generic;

public class PopupInAppPurchase : MonoBehaviour{

	#region ATTRIBUTES

	public GameObject failText;
	public GameObject standardText;
	public GameObject purchaseText;
	public bool openedFromPreGame;

	#endregion

	#region LOGIC

	/// <summary>
	/// Activated before the tween starts so the panel is visible while its alpha rises from 0 to 1
	/// over one second.
	/// </summary>
	public void Open(bool fromPreGame)
	{
		if(fromPreGame)
		{
			openedFromPreGame = true;
		}
		else
		{
			openedFromPreGame = false;
		}
		gameObject.SetActive(true);
		iTween.ValueTo(gameObject, iTween.Hash("from", 0F, "to", 1F, "onupdate", "UpdateAlpha", "time", 1F));
	}
	
	public void Close()
	{

		// The object stays active during the fade; iTween calls CompleteAlpha by name at the end
		// to deactivate it.
		iTween.ValueTo(gameObject, iTween.Hash("from", 1F, "to", 0F, "onupdate", "UpdateAlpha", "time", 1F, "oncomplete", "CompleteAlpha"));
	}

	void CompleteAlpha()
	{
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Called by name from iTween each frame; requires a UIPanel on this object.
	/// </summary>
	void UpdateAlpha(float newAlpha)
	{
		gameObject.GetComponent<UIPanel>().alpha = newAlpha;
	}

	public void OnTransactionFailed()
	{
		Debug.Log("Transaction failed: ");
		failText.SetActive(true);
		standardText.SetActive(false);
		purchaseText.SetActive(false);
	}
	
	/// <summary>
	/// Only the fail, standard and purchase texts are switched; only the matching SKU grants fuel.
	/// </summary>
	public void OnTransactionCompleted(OnePF.Purchase purchase)
	{
		failText.SetActive(false);
		standardText.SetActive(false);
		purchaseText.SetActive(true);

		Debug.Log("Transaction completed: " + purchase.PackageName);
		if(purchase.Sku == "android.test.purchased")
		{
			SQLiteAPIData sqlPurchaseType = new SQLiteAPIData("type", "purchase_small_fuel");
			SQLiteAPIData sqlPurchaseValue = new SQLiteAPIData("value", 100);
			DatabaseHandler.database.InsertValues ("FuelTransactions", new List<SQLiteAPIData>(){sqlPurchaseType, sqlPurchaseValue});
			
			// The in-memory fuel changes first and that total is then saved, so 30 fuel becomes
			// 130 in both places; the "1" argument picks the Players row to update.
			GameStatus.fuel += 100;
			DatabaseHandler.database.UpdateTable("Players", new List<SQLiteAPIData>(){new SQLiteAPIData("fuel", GameStatus.fuel)}, "1");
		}
	}
	
	/// <summary>
	/// Same fuel grant as the overload above, keyed on an item name string instead of a Purchase
	/// object.
	/// </summary>
	public void OnTransactionCompleted(string itemName)
	{
		failText.SetActive(false);
		standardText.SetActive(false);
		purchaseText.SetActive(true);
		Debug.Log("Transaction completed: " + itemName);
		if(itemName == "com.NorriFen.SpeedQuizz.SmallFuel")
		{
			SQLiteAPIData sqlPurchaseType = new SQLiteAPIData("type", "purchase_small_fuel");
			SQLiteAPIData sqlPurchaseValue = new SQLiteAPIData("value", 100);
			DatabaseHandler.database.InsertValues ("FuelTransactions", new List<SQLiteAPIData>(){sqlPurchaseType, sqlPurchaseValue});
			
			GameStatus.fuel += 100;
			DatabaseHandler.database.UpdateTable("Players", new List<SQLiteAPIData>(){new SQLiteAPIData("fuel", GameStatus.fuel)}, "1");
		}
	}

	#endregion
}
