/*
 * Keeps a shared static list of walls that gate levels and decides each wall's state from the
 * biggest level reached and the stars earned on the level before it. It also answers which wall
 * blocks or precedes a given level. Init computes star counts before running CheckWalls, which
 * reads them, and then refreshes the HUD. WallItem holds the per-wall settings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class WallChecker : MonoBehaviour {
	public static List<Wall> walls = new List<Wall>();

	private static string _lastOfWallsHash = "0";
	public static string lastOfWallsHash {
		get {
			// The query runs once; its first row's "version" is then cached, and "0" marks it as
			// not yet loaded.
			if(_lastOfWallsHash == "0") _lastOfWallsHash = DatabaseHandler.database.SelectItemFromTable ("Wall", "MAX(universeID),nextLevel,universeID, nbStars ,price,endStep, rewardValue,rewardType, version,DLCHash","DLCHash = '" + GameStatus.baseDLCHash + "'", -1)[0]["version"].AsString;
			return _lastOfWallsHash;
		}
	}
	public static string fakeHash = "fakeHash";

	private static Wall _lastWallUnlocked = null;
	public static Wall lastWallUnlocked {
		get {
			// Scans every wall and keeps the last one whose next level is unlocked; if none
			// qualifies, the previously cached wall (initially null) is returned.
			foreach(Wall w in walls){
				if(w.nextLevel.isUnlocked) _lastWallUnlocked = w;
			}
			
			return _lastWallUnlocked;
		}
	}
	
	public static Wall nextWall {
		get {
			foreach(Wall w in walls){
				if(!w.nextLevel.isUnlocked) return w;
			}
			// Falls back to the final wall when every wall's next level is unlocked; an empty list
			// throws here.
			return walls [walls.Count - 1];
		}
	}

	public static Wall GetWallByHash(string hash){
		return walls.FirstOrDefault( c=> c.hash == hash );
	}


	public static void Init(){
		StarsHandler.ComputeTotalStars ();
		StarsHandler.ComputeUniverseStars (-1);
		CheckWalls ();
		HUDMajValue.UpdateTxtAll(null);
	}


	public static bool CanUnlock(int numLvl){
		foreach(Wall w in walls){
			if (w.nextLevel.numLvl < numLvl) continue;
			
			// After the skip above, only a wall whose next level equals numLvl can block. For
			// example, an unpassed wall before level 10 blocks 10 but not 11.
			if(!w.passed && w.nextLevel.numLvl <= numLvl){
				Debug.LogWarning("Can NOT Unlock level "+numLvl+". A wall is in the way.");
				return false;	
			}
		}
		
		return true;
	}
	
	public static Wall GetWallBeforeLevel(int numLevel){
		foreach(Wall w in walls){
			if (w.nextLevel.numLvl == numLevel) {
				return w;
			}
		}
		return null;
	}
	public static void CheckWalls(){
		Debug.Log ("CheckWalls");

		GameStatus.FetchBiggestLevel ();



		int lvl = GameStatus.biggestLevelInCurrentDLC;
		Debug.Log ("Biggest Level:" + lvl);

		int totStars = StarsHandler.totalStars;
		for (int i = 0; i < walls.Count; i++) {

			// Walls at or below the biggest reached level are opened outright.
			if(lvl >= walls [i].nextLevel.numLvl){
				walls[i].ForceUnlock();
			} else {
				// Stars on the level just before the wall decide its state.
				int stars = StarsHandler.GetStars (walls [i].nextLevel.numLvl - 1  , GameStatus.currentDLCHash);

				if (!walls [i].canBePassed && stars > 0) {
					walls [i].PreUnlock ();
				}

				if (stars <= 0 || walls [i].nextLevel.numLvl <= lvl) {
					walls [i].Lock ();
				} 
			}

			walls[i].MajDisplay();
		}


	}

	public static void MajDisplayAll(){
		foreach(Wall wall in walls){
			wall.MajDisplay();
		}
	}

}

[System.Serializable]
public class WallItem{
	public int nbStars;
	public int nbNextLevel;
	public bool endWorld;
	public int price=100;
	public string hash="0";
	public string rewardType = "car";
	public string rewardValue = string.Empty;
	public WallItem(int _nbStars, int _nbNextLevel, bool _endWorld = false, string _hash = "0", int _price = 110, string _rewardType = "car",string _rewardValue = ""){
		this.nbStars = _nbStars;
		this.nbNextLevel = _nbNextLevel;
		this.price = _price;
		this.endWorld = _endWorld;
		this.hash = _hash;
		this.rewardType = _rewardType;
		this.rewardValue = _rewardValue;
	}
}
