/*
 * Buys extra fuel capacity. Awake maps each pack size to an amount (100 to 400). BuyFuel adds that
 * amount to the stored fuelCapacity and applies it through FuelHandler. It then saves the update
 * time, the new capacity and the player's fuel to the database, and raises the static
 * OnFuelCapacityChanged event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FuelShopHandler : MonoBehaviour 
{
	public GameObject	fuelListGrid;
	public GameObject	prefabReservoir;

	public UILabel		labelFuel;

	[HideInInspector]
	public Dictionary<FuelShopProperty.FuelShopQuantity, int> quantities = new Dictionary<FuelShopProperty.FuelShopQuantity, int>();

	public delegate void OnFuelCapacityChangedHandler();
	
	public static event OnFuelCapacityChangedHandler OnFuelCapacityChanged;

	void Awake()
	{
		quantities.Add(FuelShopProperty.FuelShopQuantity.Small, 100);
		quantities.Add(FuelShopProperty.FuelShopQuantity.Medium, 200);
		quantities.Add(FuelShopProperty.FuelShopQuantity.Big, 300);
		quantities.Add(FuelShopProperty.FuelShopQuantity.SuperBig, 400);


		List<SQLiteAPIRow> fuelTransactions = DatabaseHandler.database.SelectAllFromTable("Transactions", "type = 'fuel'", -1);
	}

	public void BuyFuel(FuelShopProperty.FuelShopQuantity quantity)
	{
		// All four enum values are added in Awake, so this lookup needs Awake to have run first.
		int toAdd = quantities[quantity];
		// Reads the first matching row; int.Parse throws if the stored value is not an integer.
		// Example: capacity 500 plus Medium gives 700.
		int oldValue = int.Parse(DatabaseHandler.database.SelectItemFromTable("Parametres", "value", "key = 'fuelCapacity'", 1)[0].FindData("value").dataValue.ToString());
		oldValue += toAdd;
		
		FuelHandler.SetFuelCapacity(oldValue, true);

		DatabaseHandler.database.UpdateTable("Parametres", new List<SQLiteAPIData>() {new SQLiteAPIData("key", "lastUpdateFuel"), new SQLiteAPIData("value", DateTime.Now.ToUniversalTime().ToString())}, "key = 'lastUpdateFuel'");

		DatabaseHandler.database.UpdateTable("Parametres", new List<SQLiteAPIData>(){ new SQLiteAPIData("value", oldValue)}, "key = 'fuelCapacity'");

		DatabaseHandler.database.UpdateTable("Players", new List<SQLiteAPIData>(){ new SQLiteAPIData("fuel", oldValue)}, string.Empty);
		
		FuelCapacityChanged();
	}

	void FuelCapacityChanged()
	{
		// A static event with no subscribers is null, hence the check.
		if (OnFuelCapacityChanged != null) {
			OnFuelCapacityChanged ();
		}
	}
}
