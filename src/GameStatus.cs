using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the class that handle every flow of a game. It's a static class.
/// </summary>
public static class GameStatus {
	/// <summary>
	/// An enum of the different type of game device available.
	/// </summary>
	public enum DeviceModel {
		iPhone3GS,
		iPhone4_S,
		iPhone5_S,
		iPad2_M,
		iPad3_4
	}
	
	/// <summary>
	/// An enum of the different decors available in the game.
	/// </summary>
	public enum DECORS {
		FutureCity,
		Feerique,
		Jungle,
		Western,
		Banquise,
		Mars,
		Chine,
		Hawai
	}
	
	/// <summary>
	/// An enum of the different game status.
	/// </summary>
	public enum Status {
		Menu,
		Rebours,
		Game,
		Switch,
		GameStats
	}
	
	/// <summary>
	/// An enum of the different game statistics status.
	/// </summary>
	public enum StatsMode {
		Single,
		Global
	}
	
	/// <summary>
	/// Placeholder value kept in shared state; any code reading it depends on it being replaced
	/// before use.
	/// </summary>
	public static string sKey = "YOUR_SECRET_KEY";
	
	/// <summary>
	/// The flag of internet connection state.
	/// </summary>
	public static bool haveInternetConnection;
	
	/// <summary>
	/// The flag of internet checking state.
	/// </summary>
	public static bool internetChecked;

	/// <summary>
	/// The current status of the game.
	/// </summary>
	public static Status status;
	
	/// <summary>
	/// The current status of the game statistics.
	/// </summary>
	public static StatsMode statsMode;
	
	public static float ecartQuestions;
	
	/// <summary>
	/// A flag of is a popup is already displaying.
	/// </summary>
	public static bool isPopupDisplaying = false;

	/// <summary>
	/// Backing field for the freeze booster count; write through nbFreeze so listeners are told of
	/// the change.
	/// </summary>
	private static int _nbFreeze = 0;
    public static event Action OnNbFreezeChange;
    public static int nbFreeze {
        get { return _nbFreeze; }
        set {
            // The event fires only when the count really changes, so assigning the same value
            // twice raises nothing.
            if (_nbFreeze != value) {
                _nbFreeze = value;
                if (OnNbFreezeChange != null) OnNbFreezeChange();
            }
        }
    }
/// <summary>
/// Backing field for the slow booster count; same change-only event rule as the freeze count.
/// </summary>
private static int _nbSlow = 0;
    public static event Action OnNbSlowChange;
    public static int nbSlow {
        get { return _nbSlow; }
        set {
            if (_nbSlow != value) {
                _nbSlow = value;
                if (OnNbSlowChange != null) OnNbSlowChange();
            }
        }
    }
	public static int fuel = 0;
	public static int gold = 0;

	/// <summary>
	/// Zero means "not loaded yet": the getter reads the database again while this stays at zero.
	/// </summary>
	private static int _biggestLevel = 0;
	/// <summary>
	/// Value of biggestLevel at the last wall check, so the wall query only runs again once
	/// progress has moved.
	/// </summary>
	private static int lastBiggestLevel = 0; 
	private static bool _isBiggestLevelJustBeforeWall = false;
	/// <summary>
	/// Zero means "not loaded yet" for the current pack, as with the base campaign cache.
	/// </summary>
	private static int _biggestLevelInCurrentDLC = 0;

	public static int currentDecorLoadedID = -1;
	public static string currentDecorLoadedName = string.Empty;
	/// <summary>
	/// "0" is the base campaign; any other hash selects a content pack in the Levels and Wall
	/// tables.
	/// </summary>
	public static string currentDLCHash = "0";
	
	public static float launchTime = 0f;
	
	/// <summary>
	/// The device model.
	/// </summary>
	public static DeviceModel deviceModel;
	
	/// <summary>
	/// The '2D' object root (contain camera, lights).
	/// </summary>
	public static GameObject root2D;
	
	/// <summary>
	/// The item 'Hud' in the scene.
	/// </summary>
	public static GameObject hud;
	
	/// <summary>
	/// The current level object.
	/// </summary>
	public static Level level;
	
	/// <summary>
	/// The level list of the campaign in progress.
	/// </summary>
	public static List<Level> levels;
	
	/// <summary>
	/// The list of the walls in the campaign.
	/// </summary>
	public static List<WallItem> walls;
	
	/// <summary>
	/// The camera fade used when switching scene.
	/// </summary>
	public static CameraFade camFade;
	/// <summary>
	/// current time in seconds between fuel is getting replenished
	/// </summary>
	public static double fuelReplenishTimer;

	/// <summary>
	/// Indicate the number of gold achieved in the current level.
	/// </summary>
	public static int nbStars;

	/// <summary>
	/// The email of the player.
	/// </summary>
	public static string email;

	public static int nbQuestions;
	
	/// <summary>
	/// The daily reward.
	/// </summary>
	public static int dailyReward;

	public static int lowFuel = 4;
	
	/// <summary>
	/// The maximum number of fuel in the storage.
	/// </summary>
	public static int maxFuel = 15;
	
	/// <summary>
	/// Indicate if the fuel storage is full or not.
	/// </summary>
	public static bool isFuelFull {
		get {
			// Greater-or-equal so a fuel count pushed past maxFuel still reads as full.
			return fuel >= GameStatus.maxFuel;
		}
	}

	public static bool isInPregame = false;

	/// <summary>
	/// A list to pool the levels.
	/// </summary>
	public static List<GameObject> levelPool;
	
	/// <summary>
	/// A list of the LevelHandlers.
	/// </summary>
	public static List<LevelHandler> levelHandlers = new List<LevelHandler>();
	
	/// <summary>
	/// A list to pool the walls.
	/// </summary>
	public static List<GameObject> wallPool;
	
	/// <summary>
	/// The CarHandler instance of the opened version of the car garage.
	/// </summary>
	public static CarHandler carHandler;
	
	/// <summary>
	/// The GameNavigation class instance.
	/// </summary>
	public static GameNavigation gameNav;
	
	/// <summary>
	/// The ShopHandler class instance.
	/// </summary>
	public static ShopHandler shop;
	
	/// <summary>
	/// The DraggablePanelAdjust class instance.
	/// </summary>
	public static DraggablePanelAdjust draggablePanelAdjust;
	
	/// <summary>
	/// A flag to indicate if a new record time has been made.
	/// </summary>
	public static bool newRecordTime;
	
	/// <summary>
	/// Gets the biggest level reached by the player in the campaign.
	/// </summary>
	/// <value>
	/// The biggest level integer.
	/// </value>
	public static int biggestLevel {
		get {
			// Lazily loads the highest unlocked base-campaign level and keeps it until
			// FetchBiggestLevel resets it to zero.
			if ( _biggestLevel == 0 ) {
				List<SQLiteAPIRow> results = DatabaseHandler.database.SelectItemFromTable("Levels","numLevel","unlocked = 'true' AND DLCHash = 0",-1);
				// A single unlocked row is taken as level 1 without reading its number.
				if (results.Count == 1) {
					_biggestLevel = 1;
				} else {
					// With rows 1, 2 and 5 unlocked the result is 5; with no rows it stays 0 and
					// the query runs again next read.
					for (int i = 0; i < (results.Count); i++) {
						if ((int)results[i].FindData("numLevel").dataValue > _biggestLevel) _biggestLevel = (int)results[i].FindData("numLevel").dataValue;
					}
				}
			}
			return GameStatus._biggestLevel;
		}
		set {
			GameStatus._biggestLevel = value;
		}
	}

	public static bool isBiggestLevelJustBeforeWall {
		get {
			// Recomputed only when the pack's biggest level has changed; otherwise the cached
			// answer is returned without touching the database.
			if (GameStatus.lastBiggestLevel != GameStatus.biggestLevelInCurrentDLC){
				// Looks up the wall of the universe after the one holding the furthest level in
				// the current pack.
				List<SQLiteAPIRow> wallResults = DatabaseHandler.database.SelectItemFromTable("Wall","nextLevel","universeID = '"+(GameStatus.lastStepReached+1)+"' AND DLCHash ='"+GameStatus.currentDLCHash+"'",-1);
				// True when that wall opens onto the next level; with biggestLevelInCurrentDLC 12 it
				// checks for a nextLevel of 13. No wall (the last universe) gives false.
				if (wallResults.Count > 0 && wallResults[0]["nextLevel"].AsInt == (GameStatus.biggestLevelInCurrentDLC+1)){
					GameStatus._isBiggestLevelJustBeforeWall = true;
				}else{
					GameStatus._isBiggestLevelJustBeforeWall = false;
				}
			GameStatus.lastBiggestLevel = GameStatus.biggestLevelInCurrentDLC;
			}
			return GameStatus._isBiggestLevelJustBeforeWall;
		}
	}
	/// <summary>
	/// Returns -1 when the level is not in the loaded levels list.
	/// </summary>
	public static int decorIDforNumLevel (int numLevel) {
		if (GameStatus.GetLevel (numLevel) != null) {
			return GameStatus.GetLevel (numLevel).decorID;
		}
		return -1;
	}
	
	public static Level lastLevelReached {
		get {
			return GameStatus.GetLevel( biggestLevelInCurrentDLC );
		}
	}
	
	public static LevelHandler lastLevelHandlerReached {
		get {
			return GameStatus.GetLevelHandler( biggestLevelInCurrentDLC );
		}
	}

	public static LevelHandler lastLevelHandlerReachedInCurrentDecor {
		get {
			// If no level in the loaded decor is unlocked, falls back to its first level instead
			// of its highest unlocked one.
			if (DatabaseHandler.database.CountLinesFromTable("Levels","numLevel","unlocked = 'true' AND decorID = '"+currentDecorLoadedID+"' AND DLCHash = '" +GameStatus.currentDLCHash+ "'",-1) > 0) {
				List<SQLiteAPIRow> results = DatabaseHandler.database.SelectItemFromTable("Levels","MAX(numLevel)","unlocked = 'true' AND decorID = '"+currentDecorLoadedID+"' AND DLCHash = '" +GameStatus.currentDLCHash+ "'",-1);
				return GameStatus.GetLevelHandler(results[0]["MAX(numLevel)"].AsInt);
			}else{
				List<SQLiteAPIRow> results = DatabaseHandler.database.SelectItemFromTable("Levels","MIN(numLevel)","decorID = '"+currentDecorLoadedID+"' AND DLCHash = '" +GameStatus.currentDLCHash+ "'",-1);
				return GameStatus.GetLevelHandler(results[0]["MIN(numLevel)"].AsInt);
			}
		}
	}

	/// <summary>
	/// Same choice as lastLevelHandlerReachedInCurrentDecor, but returns the Level instead of its
	/// handler.
	/// </summary>
	public static Level lastLevelReachedInCurrentDecor {
		get {
			if (DatabaseHandler.database.CountLinesFromTable("Levels","numLevel","unlocked = 'true' AND decorID = '"+currentDecorLoadedID+"' AND DLCHash = '" +GameStatus.currentDLCHash+ "'",-1) > 0) {
				List<SQLiteAPIRow> results = DatabaseHandler.database.SelectItemFromTable("Levels","MAX(numLevel)","unlocked = 'true' AND decorID = '"+currentDecorLoadedID+"' AND DLCHash = '" +GameStatus.currentDLCHash+ "'",-1);
				return GameStatus.GetLevel(results[0]["MAX(numLevel)"].AsInt);
			}else{
				List<SQLiteAPIRow> results = DatabaseHandler.database.SelectItemFromTable("Levels","MIN(numLevel)","decorID = '"+currentDecorLoadedID+"' AND DLCHash = '" +GameStatus.currentDLCHash+ "'",-1);
				return GameStatus.GetLevel(results[0]["MIN(numLevel)"].AsInt);
			}
		}
	}
	
	public static string baseDLCHash { 
        get { return "0"; }
	}

	/// <summary>
	/// True only when the current pack hash equals the base hash "0".
	/// </summary>
	public static bool isOnBaseDecor {
		get {
			return (GameStatus.currentDLCHash == GameStatus.baseDLCHash);
		}
	}

	public static bool isOnDLCDecor {
		get {
			return (GameStatus.currentDLCHash != GameStatus.baseDLCHash);
		}
	}

	public static int biggestLevelInCurrentDLC {
		get {
			// The base campaign reuses biggestLevel so both caches never hold different values for
			// it.
			if (GameStatus.currentDLCHash == GameStatus.baseDLCHash) {
				return GameStatus.biggestLevel;
			}
			if ( _biggestLevelInCurrentDLC == 0 ) {
				List<SQLiteAPIRow> results = DatabaseHandler.database.SelectItemFromTable("Levels","numLevel","unlocked = 'true' AND DLCHash = '"+GameStatus.currentDLCHash+"'",-1);
				// Same lazy scan as biggestLevel, limited to levels of the current pack.
				if (results.Count == 1) {
					_biggestLevelInCurrentDLC = 1;
				} else {
					for (int i = 0; i < (results.Count); i++) {
						if ((int)results[i].FindData("numLevel").dataValue > _biggestLevelInCurrentDLC) _biggestLevelInCurrentDLC = (int)results[i].FindData("numLevel").dataValue;
					}
				}
			}
			return GameStatus._biggestLevelInCurrentDLC;
		}
		set {
			GameStatus._biggestLevelInCurrentDLC = value;
		}
	}
	
	public static int curUniverseID {
		get {
			// Returns 0 when no level is set.
			if (level != null){
			return level.universeID; 
			}
			return 0;
		}
	}
	
	public static int lastStepReached {
		get {
			// Clears both caches first so the universe is taken from fresh progress, at the cost
			// of a database read each time.
			GameStatus.FetchBiggestLevel();
			List<SQLiteAPIRow> results = DatabaseHandler.database.SelectItemFromTable("Levels","universeID","numLevel = '" +GameStatus.biggestLevelInCurrentDLC+ "' AND DLCHash = '" +GameStatus.currentDLCHash+ "'",-1);
			return (int)results[0].FindData("universeID").dataValue;
		}
	}
	
	public static int lastDecorReached {
		get {
			// Clears the caches first, then reads the decor of the highest unlocked base-campaign
			// level.
			GameStatus.FetchBiggestLevel();
			int lastDec = 0;
			if(DatabaseHandler.database.CountLinesFromTable("Levels","decorID","DLCHash = '0' AND numLevel = '"+GameStatus.biggestLevel+"'",-1) > 0){
					List<SQLiteAPIRow> results = DatabaseHandler.database.SelectItemFromTable("Levels","decorID","DLCHash = '0' AND numLevel = '"+GameStatus.biggestLevel+"'",-1);
					lastDec = results[0].FindData("decorID").AsInt;
				}
			// A decorID of -1 in the table is treated as decor 0.
			if(lastDec == -1)
				lastDec = 0;

			return lastDec;
		}
	}
	
	public static string lastDecorNameReached {
		get {
			// Relies on decor IDs matching the DECORS order; 0 gives "FutureCity".
			return ((GameStatus.DECORS)(GameStatus.lastDecorReached)).ToString();					
		}
	}

	public static bool isDecorLoadedLastOfLD {
		get {
			// True when the loaded decor has the highest decorID across all rows of the Levels
			// table.
			return GameStatus.currentDecorLoadedID == DatabaseHandler.database.SelectItemFromTable("Levels","MAX(decorID)",string.Empty,-1)[0].FindData("MAX(decorID)").AsInt;
		}
	}
	
	/// <summary>
	/// Linear search by level number; returns null when not found.
	/// </summary>
	public static Level GetLevel(int numLevel){
		for (int i = 0; i < GameStatus.levels.Count; i++) {
			if (GameStatus.levels[i].numLvl == numLevel)
				return GameStatus.levels[i];
		}
		return null;
	}
	
	/// <summary>
	/// Linear search over the registered handlers; returns null when not found.
	/// </summary>
	public static LevelHandler GetLevelHandler(int numLevel){
		for (int i = 0; i < GameStatus.levelHandlers.Count; i++) {
			if (GameStatus.levelHandlers[i].numLvl == numLevel)
				return GameStatus.levelHandlers[i];
		}
		return null;
	}
	
	/// <summary>
	/// Resets both progress caches to zero so the next read reloads them from the database.
	/// </summary>
	public static void FetchBiggestLevel() {
		GameStatus._biggestLevel = 0;
		GameStatus._biggestLevelInCurrentDLC = 0;
	}
	
}
