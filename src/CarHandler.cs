/*
 * Moves the player's car marker along the level map. Awake registers the car in GameStatus, keeps
 * its tween components and loads the car prefabs from Resources, keyed by sprite name. Init places
 * the car at the biggest level of the current DLC, builds its graphic and waits for the map to be
 * built. UpdateCarState then compares the car's level with the newest unlocked one; if they
 * differ, it tweens the car there while it rocks. StopCarMouvement then levels the car and either
 * loads the level or lets the DLC window open again. The static isMoving and willLoadAfterMove
 * flags let other code see that a move is in progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CarHandler : MonoBehaviour {

	private TweenPosition tweenPosition;
	private TweenWidth tweenWidth;
	private TweenHeight tweenHeight;
	
	private TweenRotation tweenRotation;


	/// <summary>
	/// actualCarLevel is where the car is shown and actualLevelLastUnlocked is where it should be;
	/// UpdateCarState tweens the car whenever the two differ.
	/// </summary>
	private LevelHandler actualLevelLastUnlocked;
	private LevelHandler actualCarLevel;

	/// <summary>
	/// Both IDs hold idInDecor values; CalculateLastLevel also uses actualCarLevelID as an index
	/// into GameStatus.levelHandlers.
	/// </summary>
	private int actualCarLevelID;
	private int actualLevelLastUnlockedID;
	
	public Transform levels;
	
	private FacebookProfilePicture _FBpp;
	/// <summary>
	/// Finds the picture at a fixed path of first children under carGFX. Unity's null check treats
	/// a destroyed component as null, so once changeCarSprite replaces carGFX the lookup runs again
	/// on the new graphic.
	/// </summary>
	public FacebookProfilePicture FBpp{
		get{
			if(_FBpp == null){
				_FBpp = carGFX.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<FacebookProfilePicture>();
			}
			return _FBpp;
		}
	}
	
	public DraggablePanelAdjust panelAdjust;
	
	private int biggestLevel;
	
	private Transform levelTemp;
	/// <summary>
	/// World and local y of the car's track, read from the car's own position, so placing the car
	/// over a level changes only its x.
	/// </summary>
	public float yCourseWorld;
	private float _yCourse;
	public float spriteOffset;
	
	/// <summary>
	/// The first read with no saved key stores the current spriteName as the default, so the value
	/// compared in changeCarSprite is never an unset key.
	/// </summary>
	public string playerPrefCar{
		get{
			if(!PlayerPrefs.HasKey("carSprite")){
				PlayerPrefs.SetString("carSprite", spriteName);
			}
			return PlayerPrefs.GetString("carSprite");
		}
		set{
			PlayerPrefs.SetString("carSprite", value);
		}
	}
	
	public GameObject carGFX;
	
	public static event Action OnForcePosition;
	
	/// <summary>
	/// Snaps the car onto the target without a tween by making it both the current and the
	/// last-unlocked level, then notifies OnForcePosition listeners.
	/// </summary>
	public void ForcePosition(LevelHandler target){
		actualLevelLastUnlocked = target;
		actualCarLevel = target;
		
		// x comes from the level in world space and y stays on the track; spriteOffset is then
		// added in local space.
		Vector3 tempC = actualCarLevel.transform.position;
		tempC.y = yCourseWorld;
		transform.position = tempC;
		
		tempC = transform.localPosition;
		tempC.x += spriteOffset;
		transform.localPosition = tempC;
		
		actualCarLevelID = actualCarLevel.GetLevel().idInDecor;
		
		Debug.LogError("FORCE POSITION");
		if(OnForcePosition != null) OnForcePosition();
	}
	
	public void Hide(){
		this.GetComponent<UIWidget>().alpha = 0;
		this.gameObject.SetActive(false);
	}
	
	public void Reveal(){
		this.GetComponent<UIWidget>().alpha = 1;
		this.gameObject.SetActive(true);
	}
	
	UILabel usernameLabel;

	/// <summary>
	/// Shows the first space-separated word of the upper-cased user name when logged in to
	/// Facebook, else a fixed label; e.g. "first last" shows "FIRST". The label is looked up again
	/// whenever the cached one has been destroyed.
	/// </summary>
	public void MajName(){
		if(usernameLabel == null){
			usernameLabel = carGFX.GetComponentInChildren<UILabel>();
		}
		if(usernameLabel != null){
			if(!FB.IsLoggedIn){
				usernameLabel.text = "MOI".Split()[0];
				return;
			}
			usernameLabel.text = SQ.API.Infos.userName.ToUpper().Split()[0];
		}
	}
	
	private string spriteName = "VOITURE BASQUETTE";
	
	public Dictionary<string,GameObject> carsPrefabs = new Dictionary<string, GameObject>();
	
	/// <summary>
	/// Swaps carGFX for a new instance of the prefab keyed by newSpriteName, reset to the car's
	/// local origin; a name that is not in carsPrefabs throws KeyNotFoundException.
	/// </summary>
	public void changeCarSprite(string newSpriteName, bool needGoToCar = true){
		spriteName = newSpriteName;
		Debug.LogWarning("Changing car to : "+newSpriteName);
		// Destroying at once means cached label and picture references already read as null, so
		// MajName and FBpp find them on the new graphic.
		DestroyImmediate(carGFX);
		carGFX = Instantiate(carsPrefabs[newSpriteName]) as GameObject;
		
		carGFX.transform.parent = transform;
		carGFX.transform.localScale = Vector3.one;
		carGFX.transform.localPosition = Vector3.zero;
		carGFX.transform.localEulerAngles = Vector3.zero;
		
		// playerPrefCar still holds the old name here, which tells a real change apart from a
		// reload. On a change, the garage's current car is updated, the map may scroll to the car,
		// and when online the choice is sent to the server. Either way, the Facebook picture is
		// reapplied when online and logged in.
		if(playerPrefCar != spriteName){
			CarGarageHandler.currentCar = CarGarageHandler.GetCarsByName(newSpriteName);
			if(!SQ.API.Infos.firstLaunch && needGoToCar){
				DraggablePanelAdjust.GoToCar();
			}
			if(SQ.API.Infos.internetReachable){
				SQ.API.USER.SetCar(CarGarageHandler.currentCar.hash);
				
				if(FB.IsLoggedIn){
					Debug.LogWarning("Change Car Sprite and FBpp.RetrieveMyFacebookPicture");
					CoroutineHelper.RetriveAndSetPicture(FBpp.GetComponent<UITexture>());
				}
			}
		}else if(SQ.API.Infos.internetReachable && FB.IsLoggedIn){
			Debug.LogWarning("FBpp.RetrieveMyFacebookPicture");
			
			CoroutineHelper.RetriveAndSetPicture(FBpp.GetComponent<UITexture>());
		}
		playerPrefCar = spriteName;
		
		if(CarGarageHandler.canUpdate){
			CarGarageHandler.CheckAllButtonColor(false);
		}
		
		MajName();
	}
	
	void Awake(){
		GameStatus.carHandler = this;
		
		tweenPosition = this.GetComponent<TweenPosition>();
		tweenWidth = this.GetComponent<TweenWidth>();
		tweenHeight = this.GetComponent<TweenHeight>();
		tweenRotation = this.GetComponent<TweenRotation>();
		
		// Keeps the Inspector duration, because the TweenRotation component is destroyed and added
		// again for every move.
		rotationDuration = tweenRotation.duration;
		
		GameObject[] prefabs = Resources.LoadAll<GameObject>("Cars");
		
		// Keys are each prefab's UISprite name; two prefabs with the same sprite name make
		// Dictionary.Add throw.
		foreach(GameObject go in prefabs){
			carsPrefabs.Add(go.GetComponent<UISprite>().spriteName, go);
		}
	}
	
	public IEnumerator Init(){
		
		Debug.LogWarning("CarHandler Init");
		
		yCourseWorld = transform.position.y;
		
		// With true, the car's own level becomes the biggest level in the current DLC.
		CalculateLastLevel(true);
		
		Vector3 desti = actualCarLevel.transform.position;
		
		_yCourse = transform.localPosition.y;
		
		desti.y = transform.position.y;
		
		transform.position = desti;
		
		Vector3 temp = transform.localPosition;
			temp.x += spriteOffset;
		transform.localPosition = temp;
		
		Debug.LogWarning("ActualCarLevel on INIT : "+actualCarLevel);
		// A car chosen in the garage takes priority over the saved sprite name.
		if(CarGarageHandler.currentCar != null){
			changeCarSprite(CarGarageHandler.currentCar.carName);	
		}else{
			changeCarSprite(playerPrefCar);
		}
		
		// Waits one frame at a time until the level map is built, then fits the panel around the
		// car.
		while(!PartialLevelBuilder.LDbuilded){
			yield return null;
		}
		panelAdjust.AdjustCarPlateau();
		
		MajName();
		
	}
	
	public static bool isMoving = false;
	
	
	public IEnumerator UpdateCarState(float time, bool debug, bool andLoad = false){
		
		Debug.LogWarning("UpdateCarState");
		
		GameStatus.FetchBiggestLevel();
		
		DLCWindow.canOpenWindow = false;
		
		// With false, the biggest level becomes the target and actualCarLevel is read again from
		// levelHandlers at actualCarLevelID.
		CalculateLastLevel(false);
		
		willLoadAfterMove = andLoad;
		
		Wall[] walls = FindObjectsOfType(typeof(Wall)) as Wall[];
		for(int i = 0; i < walls.Length; i++){
			walls[i].MajDisplay();
		}
		
		// The car is first placed over its current level, before the delay, so the tween starts
		// from there.
		Vector3 dest = actualCarLevel.transform.position;
		
		yCourseWorld = transform.position.y;
		_yCourse = transform.localPosition.y;
		
		dest.y = transform.position.y;
		transform.position = dest;
		
		Vector3 temp = transform.localPosition;
			temp.x += spriteOffset;
		transform.localPosition = temp;
		
		yield return new WaitForSeconds(time);
		
		MajName();
		
		// Levels differ only when the biggest level has moved on since the last placement.
		if(actualCarLevel != actualLevelLastUnlocked){
			
			isMoving = true;
			
			Debug.LogWarning("ActualLevel :  "+actualCarLevel+" // Level 'Unlocked' :"+actualLevelLastUnlocked);
			
			actualLevelLastUnlocked.RecalculateStars();
			actualCarLevel.RecalculateStars();
			
			actualCarLevel = actualLevelLastUnlocked;
			actualCarLevelID = actualLevelLastUnlockedID;

			// The panel follows the car for as long as the position tween lasts; StopPanelAdjust
			// clears update afterwards.
			panelAdjust.journeyTime = tweenPosition.duration;
			panelAdjust.update = true;	

			// The target is moved under the car's parent just long enough to read its position in
			// the car's local space, then put back.
			Transform lastParent = actualLevelLastUnlocked.transform.parent;
			actualLevelLastUnlocked.transform.parent = transform.parent;//Fonctionne car actualLevelLastUnlocked est déjà à la bonne échelle.

			Vector3 desti = actualLevelLastUnlocked.transform.localPosition;
			desti.x += spriteOffset;
			desti.y = _yCourse;
			
			actualLevelLastUnlocked.transform.parent = lastParent;
			
			Vector3 startPoint = transform.localPosition;
			startPoint.y = _yCourse;

			// A new PingPong rotation between 15 and -15 on z makes the car rock while it moves;
			// its ends use the local temp declared above, not the field.
			if(tweenRotation != null){
				DestroyObject(tweenRotation);
			}
			tweenRotation = gameObject.AddComponent<TweenRotation>();
			tweenRotation.duration = rotationDuration;
			tweenRotation.style = UITweener.Style.PingPong;
			
			tweenPosition.from = startPoint;
			tweenPosition.to = desti;
			
			tweenRotation.from = Utils.affectVector3(0,0,15,temp);
			tweenRotation.to = Utils.affectVector3(0,0,-15,temp);
			
			tweenPosition.ResetToBeginning();
			tweenRotation.ResetToBeginning();
			
			tweenPosition.PlayForward();
			tweenRotation.PlayForward();
			
			StartCoroutine(StopCarMouvement(willLoadAfterMove));
		}else{
			
			// No move is needed, so the flags are cleared and the DLC window may open again at
			// once.
			willLoadAfterMove = false;//Désormais, plus besoin de le bloquer ici.
			
			isMoving = false;
			
			DLCWindow.canOpenWindow = true;
		}
		
		StartCoroutine(StopPanelAdjust());
	}
	
	public static bool willLoadAfterMove;
	
	float rotationDuration;
	
	/// <summary>
	/// Starts once the position tween's time is up, and replaces the rocking tween with a one-shot
	/// 0.5 s tween back to upright.
	/// </summary>
	IEnumerator StopCarMouvement(bool andLoad){
		yield return new WaitForSeconds(tweenPosition.duration);
		 
		if(tweenRotation != null){
				DestroyObject(tweenRotation);
		}
		
		tweenRotation = gameObject.AddComponent<TweenRotation>();
		
		tweenRotation.duration = 0.5f;
		tweenRotation.style = UITweener.Style.Once;
		// Euler z is read in the 0 to 360 range, so angles above 15 are turned negative to rotate
		// the short way; e.g. 350 becomes -10.
		if(transform.localEulerAngles.z < 360 && transform.localEulerAngles.z > 15){
			tweenRotation.from.z = -(360 - transform.localEulerAngles.z); 
		}else{
			tweenRotation.SetStartToCurrentValue();
		}
		tweenRotation.to = Utils.affectVector3(0,0,0,temp);
	
		tweenRotation.ResetToBeginning();
		tweenRotation.PlayForward();
		
		yield return new WaitForSeconds(tweenRotation.duration);
		
		// With low fuel and the universe star target reached, 2 more seconds pass before the flags
		// clear and the level loads.
		if(GameStatus.fuel <= GameStatus.lowFuel && StarsHandler.currentUniverseStars >= StarsHandler.nbStarsUniverseTarget){
			Debug.LogError("Delay car move");
			yield return new WaitForSeconds(2);//en attente de changer le game status dans Card Stock Handler.
		}
		
		isMoving = false;
		willLoadAfterMove = false;
		// When a load follows, canOpenWindow stays false.
		if(andLoad){
			actualCarLevel.LoadLevel();
		}else{
			DLCWindow.canOpenWindow = true;
		}
	}
	
	/// <summary>
	/// Used by StopCarMouvement for the upright rotation; the local temp of the same name in
	/// UpdateCarState hides this field.
	/// </summary>
	private Vector3 temp=Vector3.zero;


	public void LoadActualCarLevel(){
		actualCarLevel.LoadLevel();
	}
	
	public void MajFBPicture(){
		CoroutineHelper.RetriveAndSetPicture(FBpp.gameObject.GetComponent<UITexture>());
	}
	
	IEnumerator StopPanelAdjust(){
		yield return new WaitForSeconds(tweenPosition.duration);
		
		panelAdjust.update = false;
	}
	
	/// <summary>
	/// Looks through levelHandlers for the handler whose numLvl equals biggestLevelInCurrentDLC. It
	/// reads GameStatus.levels at the same index, so both lists must be in the same order. With
	/// actualLevel false, the car's level is read again at index actualCarLevelID, which treats
	/// idInDecor as a levelHandlers index. If no handler matches, nothing changes.
	/// </summary>
	void CalculateLastLevel(bool actualLevel){
		biggestLevel = GameStatus.biggestLevelInCurrentDLC;
		
		Debug.LogWarning("BiggestLevel : "+biggestLevel);
		for(int i = 0; i < GameStatus.levelHandlers.Count;i++){
			if(GameStatus.levelHandlers[i].numLvl == biggestLevel){
				if(actualLevel){
					actualCarLevel = GameStatus.levelHandlers[i];
					actualCarLevelID = GameStatus.levels[i].idInDecor;
				}else{
					actualLevelLastUnlocked = GameStatus.levelHandlers[i];
					actualLevelLastUnlockedID = GameStatus.levels[i].idInDecor;
					
					actualCarLevel = GameStatus.levelHandlers[actualCarLevelID];
				}
			}
		}
	}
	
}
