/*
 * Debug tools that move the player's progress forward and try out social features. UnlockUntil
 * starts a coroutine that works through each level from the last reached one up to the target. For
 * each level it builds an all-success result JSON and either sends it through the game API
 * (online) or stores it in the local DatasParties table (offline). It then unlocks the level and
 * the wall before it, and writes 3 stars into the Levels table. Afterwards it unlocks the target
 * and refreshes stars, the biggest level, the HUD and the walls, with the isUnlocking flag and the
 * panel lock wrapping the whole run. The other methods unlock every level handler in the scene,
 * send test Facebook posts and invites, pass a fixed friend-progress reply to a map handler, and
 * show the next wall's car popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class ButtonDebug : MonoBehaviour {
	
	/// <summary>
	/// Set for the whole run of UnlockUntil_CR, so calling UnlockUntil again while a run is in
	/// progress does nothing.
	/// </summary>
	private bool isUnlocking;
	
	public UITexture texture;

	void Start () {
		texture.mainTexture = null;
	}
	
	public void UnlockUntil(int numLevel){
		if(!isUnlocking) StartCoroutine(UnlockUntil_CR(numLevel));
	}
	
	IEnumerator UnlockUntil_CR(int numLevelMax){
		
		Debug.LogWarning("Stating UnlockUntil // Params : "+numLevelMax);
		// Stops the map panel from being dragged while levels change; UnLock at the end of the
		// coroutine releases it.
		DraggablePanelAdjust.Lock();
		
		isUnlocking = true;
		
		// Fake results are only needed for levels past the biggest one reached; otherwise only the
		// target is unlocked below.
		if(GameStatus.biggestLevel < numLevelMax){
			
			Debug.LogWarning(GameStatus.lastLevelReached.idInDecor);
			Debug.LogWarning((numLevelMax - GameStatus.lastLevelReached.idInDecor - 1));
			Debug.LogWarning(GameStatus.levels.Count);
			
			// Takes count = target idInDecor minus last reached idInDecor, starting at the last
			// reached index; e.g. 10 and 15 give indices 10 to 14, so the target itself is left
			// out and unlocked after the loop.
			List<Level> levels = GameStatus.levels.GetRange(
				GameStatus.lastLevelReached.idInDecor,
				GameStatus.GetLevel(numLevelMax).idInDecor-GameStatus.lastLevelReached.idInDecor);
			
			foreach(Level level in levels){
				
				JSONNode result = CreateDataJSON(level);
				
				LevelHandler levelHandler = GameStatus.GetLevelHandler(level.numLvl);
				
				Debug.LogError(result.ToString());
				
				// Online results are sent one at a time, each awaited before the next; offline
				// ones are stored with sended = false, escaped JSON and the playDate copied into
				// its own column.
				if(SQ.API.Infos.internetReachable){
					yield return SQ.API.GAME.Save(result, false);
				}else{
					DatabaseHandler.database.InsertValues("DatasParties",new List<SQLiteAPIData>{
							new SQLiteAPIData("json", AMTools.EscapeCharacters(result.ToString())),
							new SQLiteAPIData("sended", "false"),
							new SQLiteAPIData("playDate", result["playDate"].Value)});
				}
				
				
				
				levelHandler.Unlock(true,false,false);
				
				Wall wallToUnlock = WallChecker.GetWallBeforeLevel(level.numLvl);
				
				if(wallToUnlock != null) wallToUnlock.ClickUnlockStarAnyway();
				
				// Marks the level's row, matched on its hash in the version column, as 3 stars;
				// single quotes in the hash are doubled to keep the SQL string literal intact, and
				// a null hash matches an empty version.
				DatabaseHandler.database.UpdateTable("Levels",new List<SQLiteAPIData>{
					new SQLiteAPIData("stars", 3)},"version = '"+(level.hash ?? string.Empty).Replace("'", "''")+"'");
				
			}
		}
		
		// Runs even when no range was processed, so the target always ends up unlocked.
		GameStatus.GetLevelHandler(numLevelMax).Unlock(true,false,true);
		
		// Stars are recalculated on every handler so that totals, the biggest level and the walls
		// reflect the newly unlocked levels.
		for(int i = 0; i < GameStatus.levelHandlers.Count; i++){
			GameStatus.levelHandlers[i].RecalculateStars();
		}
		
		GameStatus.FetchBiggestLevel();
		HUDMajValue.UpdateTxtAll(null);
		WallChecker.CheckWalls();
		
		DraggablePanelAdjust.UnLock();
		
		isUnlocking = false;
	}
	
	/// <summary>
	/// Builds a result for a level as if it had been finished successfully. The template's text
	/// fields are overwritten with the level, theme and app hashes and the current UTC time, whose
	/// month and day are written without leading zeros. Then one answer per question is appended,
	/// each marked a success with 9999 for realTime and bonusTime.
	/// </summary>
	JSONNode CreateDataJSON(Level level){
		
		Debug.LogWarning("CREATE DATA JSON");
		
		string globalObj = "{ levelHash: \" Identifiant du level \", themeHash: \" Identifiant du th√®me \", versionHash: \" Identifiant de la version \", playDate: \" Date de la partie \", success: \"1\", finished: \"1\", totalRealTime: \"77\", totalBonusTime: \"77\", answers:[    ] }";
		
		JSONNode jsonMessage = SimpleJSON.JSONNode.Parse(globalObj);
		
		// This one pair of empty arrays is assigned to the bonus and disruptive keys of every
		// answer.
		JSONNode emptyBonusDisruptive = SimpleJSON.JSONNode.Parse("[]");
		JSONNode emptyDisruptive = SimpleJSON.JSONNode.Parse("[]");
		
		jsonMessage["levelHash"] = level.hash;
		jsonMessage["themeHash"] = level.theme.hash;
		jsonMessage["versionHash"] = SQ.API.Infos.App_hash;
		jsonMessage["playDate"] = System.DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss");
		jsonMessage["finished"].AsInt = 1;
		jsonMessage["success"].AsInt = 1;
		
		// Loops up to nbQuestions, so listQuestions must hold at least that many entries.
		for(int i = 0; i < level.nbQuestions; i++){
			SimpleJSON.JSONNode answersData = SimpleJSON.JSON.Parse("{\"questionHash\" : '' , \"realTime\" : '' , \"success\" : '', \"bonus\" : [], \"disruptive\" : []}");
			
			answersData["questionHash"] = level.listQuestions[i].hash;
			answersData["realTime"].AsInt = 9999;
			answersData["bonusTime"].AsInt = 9999;
			answersData["success"].AsInt = 1;
			
			answersData["bonus"] = emptyBonusDisruptive;
			answersData["disruptive"] = emptyDisruptive;
			
			// In SimpleJSON, writing at index Count appends to the answers array.
			jsonMessage["answers"][jsonMessage["answers"].Count] = answersData;
			
		}
		return jsonMessage;
		
	}
	
	/// <summary>
	/// Unlocks only handlers that are still locked, then recalculates all stars once after the
	/// loop.
	/// </summary>
	public void UnlockAll(){
		LevelHandler[] handlers = FindObjectsOfType(typeof(LevelHandler)) as LevelHandler[];
		foreach(LevelHandler handler in handlers){
			if(!handler.isUnlocked){
				handler.Unlock(true, false, true);
			}
		}
		
		LevelHandler.RecalculateAllStars();
	}
	
	#region FBProgress
	
	public void TestFBPublish(){
		
	FacebookHandler.Publish(TestFBPublishCallBack, string.Empty, "http://apps.facebook.com/" + FB.AppId + "/?challenge_brag=" + (FB.IsLoggedIn ? FB.UserId : "guest"), "Publication test via SpeedQuizz√â", "Hello World ! Ceci est un message de test.", string.Empty, "https://fbcdn-photos-b-a.akamaihd.net/hphotos-ak-xap1/t39.2081-0/p128x128/10574687_741956352506774_1869521526_n.png", string.Empty, string.Empty, string.Empty, string.Empty);
	}
	
	private void TestFBPublishCallBack(FBResult result){
		Debug.LogWarning("Has Been Published");
	}
	
	public void TestFBInvit(){
		FacebookHandler.Invit(FacebookTestInvitCallback, "Titre de l'invit", "Ceci est un message d'invitation a l'appli", 1, null, string.Empty);
	}
	
	/// <summary>
	/// A missing or empty cancelled field counts as sent, and each entry of the to array is logged
	/// as a recipient.
	/// </summary>
	private void FacebookTestInvitCallback(FBResult result){
		
		Debug.Log("Facebook Invit : "+result.Text);
		
		JSONNode data = JSON.Parse(result.Text);
		
		if(string.IsNullOrEmpty(data["cancelled"].Value)){
			Debug.LogWarning("Invit sended to : ");
			for(int i = 0; i < data["to"].Count;i++){
				Debug.LogWarning(data["to"][i].Value);
			}
		}else{
			Debug.LogError("Facebook invitation user cancelled");
		}
	}
	
	/// <summary>
	/// Passes a fixed reply, shaped like a server response whose friends each carry a level order,
	/// straight to the handler's test method without any network call.
	/// </summary>
	public void TestFriendProgress(FriendCarMapHandler handler){
		
		string message = "{\"status\" : true,\"code\" : \"game.friendsProgress.success\",\"message\": \"game.friendsProgress.success\",\"scriptDateTime\" : null,\"sessionId\": \"SESSION_ID_PLACEHOLDER\",\"friends\": [{\"hash\": \"a193e9364ff300d11090e3ead\",\"email\": \"fbID100000000000001@mail.example\",\"facebookId\": \"100000000000001\",\"level\": {\"hash\": \"9ec4c0afd450ceac7adb81c3b\",\"order\" : 46}},{\"hash\": \"a193e9364ff300d11090e3ead\",\"email\": \"fbID100000000000001@mail.example\",\"facebookId\": \"100000000000001\",\"level\": {\"hash\": \"9ec4c0afd450ceac7adb81c3b\",\"order\" : 46}},{\"hash\": \"a193e9364ff300d11090e3ead\",\"email\": \"fbID100000000000001@mail.example\",\"facebookId\": \"100000000000001\",\"level\": {\"hash\": \"9ec4c0afd450ceac7adb81c3b\",\"order\" : 47}},{\"hash\": \"a193e9364ff300d11090e3ead\",\"email\": \"fbID100000000000001@mail.example\",\"facebookId\": \"100000000000001\",\"level\": {\"hash\": \"9ec4c0afd450ceac7adb81c3b\",\"order\" : 47}},{\"hash\": \"a193e9364ff300d11090e3ead\",\"email\": \"fbID100000000000001@mail.example\",\"facebookId\": \"100000000000001\",\"level\": {\"hash\": \"9ec4c0afd450ceac7adb81c3b\",\"order\" : 47}},{\"hash\": \"a193e9364ff300d11090e3ead\",\"email\": \"fbID100000000000001@mail.example\",\"facebookId\": \"100000000000001\",\"level\": {\"hash\": \"9ec4c0afd450ceac7adb81c3b\",\"order\" : 46}}]}";
		Debug.LogError(message);
		JSONNode callBackData = JSON.Parse(message);
		
		handler.testFriendProgress(callBackData);
	}
	#endregion
	
	public void popupCarUnlock(){
		WallChecker.nextWall.PopCarPopupFORDEBUG();
	}
	
	/// <summary>
	/// Only logs; no fuel is given here.
	/// </summary>
	public void FreeFuel(){
		Debug.LogWarning("Video fuel reward");
	}

}
