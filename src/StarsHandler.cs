/*
 * Tracks earned stars per level in the SQLite Levels table and caches two sums: all stars for the
 * current DLC hash and the stars of one universe within it. Awake rebuilds the DLC total from the
 * table, UpdateStars raises a level's stored stars and adds only the gain to that cached total,
 * and ComputeUniverseStars recomputes the universe sum on demand. Both sums are exposed read-only;
 * AddToTotalStars and ComputeUniverseStars refresh the HUD text when they change them.
 */
using UnityEngine;

public class StarsHandler : MonoBehaviour {

	static int _totalStars = 0;
	public static int totalStars {
		get { return _totalStars; }
	}
	
	static int _currentUniverseStars = 0;
	public static int currentUniverseStars {
		get { return _currentUniverseStars; }
	}
	
	public static int nbStarsUniverseTarget {
		get { return WallChecker.nextWall.starsCap; }
	}
	
	public GameObject[] yellowStars;

	void Awake() {
		ComputeTotalStars();
	}

	/// <summary>
	/// Doubles single quotes so a hash can sit inside a quoted SQL literal, e.g. a'b becomes a''b;
	/// null stays null.
	/// </summary>
	static string EscapeSql(string value) {
		return value == null ? null : value.Replace("'", "''");
	}
	
	/// <summary>
	/// Returns 1 when a three-star result beats the stored count, 0 when three stars were already
	/// stored, and -1 for any score other than 3.
	/// </summary>
	public static int BetterStars(int score, int lvl, string dlcHash) {
		if (score == 3) {
			int nbStar = StarsHandler.GetStars(lvl, dlcHash);
			if (nbStar < 3) {
				return 1;
			}
			return 0;
		}
		return -1;
	}
	
	public static void UpdateStars(int score, int lvl, string dlcHash) {
		int nbStars = GetStars(lvl, dlcHash);
		
		// Stars only go up: stored 1 and a new score of 3 add 2 to the total and write 3, while a
		// lower or equal score changes nothing.
		if (nbStars < score) {
			AddToTotalStars(score-nbStars);
			
			SQLiteAPIData starsData = new SQLiteAPIData("stars", score);
			SQLiteAPI database = DatabaseHandler.database;
			string tableToUpdate = "Levels";
			var updateArgs = new System.Collections.Generic.List<SQLiteAPIData>();
			updateArgs.Add(starsData);
			string whereClause = "numLevel = '" + lvl + "' AND DLCHash = '" + EscapeSql(dlcHash) + "'";
			database.UpdateTable(tableToUpdate, updateArgs, whereClause);
		}
	}

	public static int GetStars(int lvl, string dlcHash) {

		string stars = null;
		
		System.Collections.Generic.List<SQLiteAPIRow> results = DatabaseHandler.database.SelectItemFromTable("Levels", "stars", 
		                                                                                                      "numLevel = '" + lvl + "' AND DLCHash = '" + EscapeSql(dlcHash) + "'", -1);
		
		if (results.Count > 0) {
			// Only the first matching row is read; no row or an empty value yields 0.
			stars = results[0].FindData("stars").dataValue.ToString();
		}
		
		return string.IsNullOrEmpty(stars)?0:int.Parse(stars);
	}



	static void AddToTotalStars(int score) {
		_totalStars = _totalStars + score;
		HUDMajValue.UpdateTxtAll();
	}
	
	
	public static void ComputeTotalStars() {
		int total = 0;

		System.Collections.Generic.List<SQLiteAPIRow> results = new System.Collections.Generic.List<SQLiteAPIRow>();
		results = DatabaseHandler.database.SelectAllFromTable("Levels", "DLCHash = '" + EscapeSql(GameStatus.currentDLCHash) + "'", -1);
	
		foreach (SQLiteAPIRow aRow in results)
		{
			total += (int)aRow.FindData("stars").dataValue;
		}
	
		// The cached total is replaced rather than added to, so repeated calls do not count stars
		// twice.
		_totalStars = total;
	}
	
	
	//COMPTER LES ETOILES DE L'UNIVERS ACTUEL
	public static int ComputeUniverseStars(int _universeID = -1) {
		int total = 0;
		// Any negative argument, the default -1 included, falls back to
		// GameStatus.lastStepReached; 0 is a valid ID.
		int universeID = (_universeID > -1) ? _universeID : GameStatus.lastStepReached;
		
		Debug.LogError("************* UNIVERSE ID : " + universeID);
		
		System.Collections.Generic.List<SQLiteAPIRow> results = new System.Collections.Generic.List<SQLiteAPIRow>();
		results = DatabaseHandler.database.SelectAllFromTable("Levels", "universeID = '" + universeID + "' AND DLCHash = '" + EscapeSql(GameStatus.currentDLCHash) + "'", -1);
		
		foreach (SQLiteAPIRow aRow in results)
		{
			total += (int)aRow.FindData("stars").dataValue;
		}

		_currentUniverseStars = total;

		Debug.LogError("UNIVERSE STARS : " + total);

		HUDMajValue.UpdateTxtAll();

		return _currentUniverseStars;
	}
}
