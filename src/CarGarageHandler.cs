/*
 * Keeps the static list of cars and their unlock state. The list is loaded from the server when
 * the internet is reachable, and from the local SQLite Cars table otherwise or when the request
 * fails. A successful server answer replaces the list, is written back to the Cars table row by
 * row and then refreshes every CarGarage slot. Unlocking a car updates its row, its in-memory flag
 * and lastCarUnlocked before refreshing. The static methods reach the slots through instance,
 * which Awake sets.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CarGarageHandler : MonoBehaviour {
	
	public static CarGarageHandler instance;
	public CarGarage[] carGarages;
	public static CarDatas currentCar;
	public static List<CarDatas> listCarsDatas = new List<CarDatas>();
	public static Dictionary<string,string> carsHashsLabel = new Dictionary<string, string>();
	public static Dictionary<string,string> carsHashsCode = new Dictionary<string, string>();
	public static Dictionary<string,bool> unlockedCars = new Dictionary<string, bool>();
	
	public static string lastCarUnlocked;

	/// <summary>
	/// Static refreshes go through instance, so this tells callers whether a handler exists yet.
	/// </summary>
	public static bool canUpdate { get { return instance != null; } }

	/// <summary>
	/// A missing key is written as 0 and read as false; any nonzero stored value reads as true.
	/// </summary>
	static private bool playerPrefGarageLoaded {get{
			if ( PlayerPrefs.HasKey("garageLoaded")) {
				return (PlayerPrefs.GetInt("garageLoaded") == 0) ? false : true; 
			}
			PlayerPrefs.SetInt("garageLoaded", 0); 
			return false;
		}
		set { 
			PlayerPrefs.SetInt("garageLoaded",(value) ? 1 : 0);
		}
	
	}
	
	void Awake () {
		instance = this;

        // Subscribed before the load starts so the server's answer has a handler; OnDestroy
        // removes both.
        SQ.API.USER.OnGetGarageFinished += HandleOnGetGarageFinished;
		SQ.API.USER.OnGetGarageFailFinished += HandleOnGetGarageFailFinished;

		Debug.Log("Load unlocked car");
		LoadUnlockedCar();
	} 
	
	public static void LoadUnlockedCar () {
		if ( SQ.API.Infos.internetReachable) {
			LoadDistUnlockedCar();
		} else {
			LoadLocalUnlockedCar();
		}

    }
    void OnDestroy()
    {
		SQ.API.USER.OnGetGarageFinished -= HandleOnGetGarageFinished;
        SQ.API.USER.OnGetGarageFailFinished -= HandleOnGetGarageFailFinished;
    }
	
	/// <summary>
	/// Each lookup returns the first match or null, and null for every name before a load fills the
	/// list.
	/// </summary>
	public static CarDatas GetCarsByHash( string hash) {
		return listCarsDatas.FirstOrDefault(c => c.hash == hash);			 
	}
	
	public static CarDatas GetCarsByCode( string code) {
		return listCarsDatas.FirstOrDefault(c => c.code == code);
	}
	
	public static CarDatas GetCarsByName( string name) {
		return listCarsDatas.FirstOrDefault(c => c.carName == name);
	}
	
	public static void UnlockCarByHash(string hash) {
		var car = GetCarsByHash(hash);
		UnlockCar (car);
	}
	
	public static void UnlockCarByName(string name) {
		var car = GetCarsByName(name);
		UnlockCar (car);
	}
	
	public static void UnlockCarByCode(string code) {
		var car = GetCarsByCode(code);
		UnlockCar (car);
	}
	
	public static void UnlockCar (CarDatas car){
		if ( car != null) {
			Debug.LogWarning("Should Unlock car " + car.carName);
			Debug.LogWarning("Allready Unlocked ? " + car.unlocked);
		}
		
		// Only a known car that is still locked is written and flagged; refreshing with true lets
		// its slot scroll into view.
		if ( car != null && car.unlocked == false ) {
			Debug.LogWarning("Unlocking car " + car.carName);
			DatabaseHandler.database.UpdateTable("Cars",new List<SQLiteAPIData>() {new SQLiteAPIData("unlocked", "true")},"carName = '" + EscapeSql(car.carName) + "'");
			car.unlocked = true;
			lastCarUnlocked = car.carName;
			CarGarageHandler.CheckAllButtonColor(true);
		} else {
			// An unknown or already unlocked car still refreshes every slot, without scrolling.
			CarGarageHandler.CheckAllButtonColor(false);
		}
	}
	
	public static void CheckAllButtonColor (bool unlockCar) {
		foreach (CarGarage carGarage in instance.carGarages ) {
			carGarage.CheckButtonColor(unlockCar);
		}
	}

	
	public static void LoadLocalUnlockedCar () {
		Debug.LogWarning("Load Local Cars");
		listCarsDatas = new List<CarDatas>();

		var list = DatabaseHandler.database.SelectAllFromTable("Cars");
		foreach (var item in list) {
			// Names are stripped of diacritics and upper-cased, as with server data, so they match
			// slot sprite names; only the text true counts as unlocked.
			CarDatas tmp = new CarDatas(AMTools.RemoveDiacritics(item.FindData("carName").dataValue.ToString()).ToUpper(), item.FindData("code").dataValue.ToString(), item.FindData("hash").dataValue.ToString(), item.FindData("unlocked").dataValue.ToString() == "true" ? true :false);
			
			listCarsDatas.Add(tmp);
			
		}

		CheckAllButtonColor(false);
	}
	
	public static void LoadDistUnlockedCar () {
		Debug.LogWarning("Load Distance Cars");

		SQ.API.USER.GetGarage();
	}

	void HandleOnGetGarageFinished (SimpleJSON.JSONNode node)
	{
		listCarsDatas = new List<CarDatas>();

		playerPrefGarageLoaded = true;

		for (int i = 0; i < node["cars"].Count; i++ ) {
			
			// Here unlocked is false only for the text 0; any other value, even an empty one,
			// counts as unlocked.
			CarDatas tmp = new CarDatas(AMTools.RemoveDiacritics(node["cars"][i]["label"].Value).ToUpper(),node["cars"][i]["code"].Value,node["cars"][i]["hash"].Value,node["cars"][i]["unlocked"].Value == "0" ? false :true);
			
			listCarsDatas.Add(tmp);
			
		}
		
		FillBDDWithCars();
		CheckAllButtonColor(false);

	}
		
	void HandleOnGetGarageFailFinished ()
	{
		LoadLocalUnlockedCar();
	}

	public static void FillBDDWithCars () {
		
		if ( listCarsDatas.Count > 0 ) {
			
			foreach (var carDatas in listCarsDatas) {				
				// Rows are keyed by carName: an existing row is updated in place and otherwise a
				// new one is inserted, so reloading does not add a second row for a known car.
				var tmpCondition = "carName = '" + EscapeSql(carDatas.carName) + "'";
				
				var tmpLineCount = DatabaseHandler.database.CountLinesFromTable("Cars","carName",tmpCondition);
				
				if ( tmpLineCount > 0) {
					DatabaseHandler.database.UpdateTable("Cars",
					                                     new List<SQLiteAPIData>() {
						new SQLiteAPIData("carName", carDatas.carName), 
						new SQLiteAPIData("unlocked", carDatas.unlocked ? "true" : "false"), 
						new SQLiteAPIData("hash", carDatas.hash),
						new SQLiteAPIData("code",carDatas.code)
					},tmpCondition);
				} else {
					DatabaseHandler.database.InsertValues("Cars",new List<SQLiteAPIData>() {
						new SQLiteAPIData("carName", carDatas.carName), 
						new SQLiteAPIData("unlocked", carDatas.unlocked ? "true" : "false"), 
						new SQLiteAPIData("hash", carDatas.hash),
						new SQLiteAPIData("code",carDatas.code)
					});
				}
			}
		}
	}

	/// <summary>
	/// Doubles single quotes for the quoted carName conditions, e.g. L'X becomes L''X; null passes
	/// through unchanged.
	/// </summary>
	private static string EscapeSql (string value) {
		return value == null ? value : value.Replace("'", "''");
	}
}
