/*
 * Keeps track of whether the game's API can be reached and uploads records that were queued in the
 * local database while offline. Awake starts an endless loop that runs the ping routine every
 * secBetweenInternetCheck seconds. Update watches the ping's start time and declares a timeout
 * when it runs too long. When a ping succeeds after the connection was lost, the routine logs in
 * again and reloads data that depends on the server. SendAllWaitingDatas subscribes handlers to
 * API completion events and then chains three coroutines over Transactions, DatasParties and
 * StepUnlock. The handlers flag confirmed rows as sended = 'true', each stage deletes the flagged
 * rows before starting the next, and the last stage unsubscribes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;

public class SQ_API_Network : MonoBehaviour {

	// Déclaration des variables
	#region Variables 
	[HideInInspector]
	public
	Dictionary<string,WWW> WWWsDico = new Dictionary<string, WWW>() ;
	[HideInInspector]
	public
	Dictionary<string,float> TimersDico = new Dictionary<string, float>() ;
	
	[HideInInspector]
	public float actualTime ;

	[HideInInspector]
	public bool isDownloading = false ;

	[HideInInspector]
	public bool isSendingData = false ;
	[HideInInspector]
	public int nbSendedData = 0 ;
	/// <summary>
	/// -1 means the rows have not been counted yet. The count is taken on the first read and then
	/// cached, so later sends do not lower it.
	/// </summary>
	private int _nbWaitingData = -1 ;
	[HideInInspector]
	public int nbWaitingDataTotal{
		get{
			if(_nbWaitingData == -1){
				// Adds up the unsent rows of the three queue tables that the send coroutines
				// drain.
				_nbWaitingData = DatabaseHandler.database.CountLinesFromTable ("Transactions", "sended", "sended = 'false'") + DatabaseHandler.database.CountLinesFromTable ("DatasParties", "sended", "sended = 'false'") + DatabaseHandler.database.CountLinesFromTable ("StepUnlock", "sended", "sended = 'false'");;
			}
			return _nbWaitingData;
		}
	}
	[HideInInspector]
	public int WaitingDataSendedPercent{
		get{
			// nbSendedData counts rows that were attempted, not confirmed. For example, 3
			// attempted of 12 waiting gives (3 / 12) * 100 = 25.
			if(SQ.API.Network.nbWaitingDataTotal > 0){
				return (int)(((float)SQ.API.Network.nbSendedData / (float)SQ.API.Network.nbWaitingDataTotal) * 100.0f) ;
			}else{
				return 0 ;
			}
		}
	}
	
	private bool isPinging = false ;
	private bool firstTest = true ;
	public float secBetweenInternetCheck = 60.0f ;
	public DateTime lastInternetCheck ;
	/// <summary>
	/// Together with timeBetweenPings, this limits how many pings may start inside a two-second
	/// window opened by lastInternetCheck.
	/// </summary>
	private int nbPingRestantBase = 5 ;
	private int nbPingRestant ;
	private double timeBetweenPings = 2.0f ;
	private TimeSpan timeMinBetweenCheck ;
	private Dictionary<string,float> tempDictionary ;
	
	public bool needToCheckDailyReward = false ;
	#endregion

	// Mise en place des écouteurs / EventListener
	void Start() {
		SQ.API.EventManager.OnInternetTimeout += InternetTimeout ;
	}

	// Vérifie la validité d'une réponse de l'API
	public bool ValidateAPIResult(WWW www,string code = null){
		// Fails when the response asks for a login (the code is taken from the argument, or else
		// parsed from the body) or when the request reports that specific rewind error. Any other
		// error returns true. A failure also marks the API as unreachable.
		if((www.error == null && ((code != null)?(code.Equals("login.required")):(SimpleJSON.JSON.Parse(www.text)["code"].Value.Equals("login.required")))) || (www.error != null && www.error.Equals("necessary data rewind wasn't possible"))){
			SQ.API.Infos.internetReachable = false ;
			return false ;
		}
		return true ;
	}

	#region Network Processing
	void Awake() {
		lastInternetCheck = DateTime.Now ;
		timeMinBetweenCheck = TimeSpan.FromSeconds(timeBetweenPings);
		nbPingRestant = nbPingRestantBase ;
		// The loop waits first, so without a call to CheckInternet the first ping comes after
		// secBetweenInternetCheck seconds.
		StartCoroutine(CheckInternetCRON ()) ;
	}

	// CRON chargé de vérifier la connectivité à l'API
	IEnumerator CheckInternetCRON(){
		while ( true ){
			yield return new WaitForSeconds(secBetweenInternetCheck);
			Debug.LogWarning("Checking Internet CRON") ;
			StartCoroutine(CheckInternetRoutine());
		}
	}

	// Coroutine permettant de vérfier la connectivité à l'API
	IEnumerator CheckInternetRoutine(){
		// A call made while a ping is still running does nothing beyond a one-frame yield.
		if(!isPinging){
			string url = SQ.API.Infos.baseUrl + "/app/ping" ;
			Debug.Log("Checking Internet") ;
			Debug.Log(url) ;
			// Inside the window, each call uses up one unit of the budget. Starting from 5, the
			// calls that leave 4, 3, 2 and 1 still ping, and the call that reaches 0 reports the
			// check as done without sending a request. The window only restarts once it has
			// expired.
			if(lastInternetCheck.Add(timeMinBetweenCheck) > DateTime.Now){
				if(nbPingRestant > 0){
					nbPingRestant -- ;
					if(nbPingRestant <= 0){
						isPinging = false ;
						TimersDico["Ping"] = 0.0f ;
						SQ.API.Infos.pingHasTimeOut = false ;
						SQ.API.Infos.connectionHasBeenChecked = true ;
						yield break ;
					}
				}
			}else{
				lastInternetCheck = DateTime.Now ;
				nbPingRestant = nbPingRestantBase ;
			}
			WWWsDico ["Ping"] = new WWW (url) ;
			TimersDico["Ping"] = Time.time ;
			isDownloading = true ;
			isPinging = true ;
			SQ.API.Infos.pingHasTimeOut = false ;
			
			// Update may time this request out and dispose it during the yield. It then sets
			// pingHasTimeOut, and the result handling below is skipped.
			SQ.API.Infos.connectionHasBeenChecked = false ;
			yield return WWWsDico["Ping"] ;
			if(!SQ.API.Infos.pingHasTimeOut){
				isPinging = false ;
				SQ.API.Infos.connectionHasBeenChecked = true ;
				if(!string.IsNullOrEmpty(WWWsDico["Ping"].error)){
					SQ.API.Infos.internetReachable = false ;
					Debug.LogError("" + WWWsDico["Ping"].error) ;
					Debug.LogWarning("No Internet") ;
				}else{
					// After the first check, a reachable server with an open database but no user
					// hash counts as a failed login.
					if(!firstTest && (DatabaseHandler.database != null) && string.IsNullOrEmpty(SQ.API.Infos.User_hash)){
						SQ.API.Infos.failLogin = true ;
						SQ.API.Infos.internetReachable = false ;
					}
					// This is the reconnection path: the API was unreachable before, this is not
					// the first check, and neither the login failure flag nor debugTimeout is set.
					if ( ! SQ.API.Infos.internetReachable && !firstTest && !SQ.API.Infos.failLogin && !SQ.API.Infos.debugTimeout) {
						TimersDico["Ping"] = 0.0f ;
						isPinging = false ;
						SQ.API.Infos.internetReachable = true ;
						Debug.LogWarning("Internet") ;
						Debug.LogWarning("GotBackConnection : Login ==> ") ;
						// The routine yields on what Login returns before refreshing anything
						// else.
						yield return SQ.API.USER.Login(SQ.API.Infos.User_hash,SQ.API.Infos.userPassword, false) ;
						// While root2D is active, the daily reward is only flagged for later
						// instead of being requested now.
						if(GameStatus.root2D.activeInHierarchy){
							needToCheckDailyReward = true ;
						}else{
							SQ.API.USER.GetDailyReward() ;
						}

						if(!FacebookHandler.isInit){
							FB.Init(FacebookHandler.OnInitComplete, null, null) ;
						}

						SQ.API.APP.GetVersion();

						if(!ShopHandler.isLoaded){
							ShopHandler.FetchShopDataFromAPI() ;
							// Waits one frame at a time, with no limit, until the shop data is
							// loaded; then prices are refreshed.
							while(! ShopHandler.isLoaded){
								yield return null;
							}
							HUDMajValue.UpdatePrices(null);
						}
					}
					SQ.API.Infos.internetReachable = true ;
					Debug.LogWarning("Internet") ;
				}
			}
			if(SQ.API.Infos.pingHasTimeOut){
				Debug.LogWarning("Ping Timout : No Internet") ;
			}
			if(SQ.API.Infos.failLogin){
				Debug.LogWarning("Login Error : No Internet") ;
			}
			// This cleanup runs after every ping that was sent, whatever the outcome. Clearing
			// firstTest lets later pings take the login and reconnection branches.
			firstTest = false ;
			isDownloading = false ;
			isPinging = false ;
			TimersDico["Ping"] = 0.0f ;
			SQ.API.Infos.pingHasTimeOut = false ;
			SQ.API.Infos.connectionHasBeenChecked = true ;
		}
		yield return null ;
	}

	// Fonction chargé d'envoyer toutes les datas sauvegardées sur l'application
	public void SendAllWaitingDatas(){
		Debug.LogWarning("Sending Waiting Datas") ;
		isSendingData = true ;
		// Subscribing before the coroutine starts lets the responses flag rows while the queue is
		// being replayed.
		SQ.API.USER.OnLooseFuelFinished += HandleOnChangeFuelFinished;
		SQ.API.USER.OnWinFuelFinished += HandleOnChangeFuelFinished;
		SQ.API.GAME.OnSaveFinished += HandleOnSaveFinished;
		SQ.API.GAME.OnSaveFailed += HandleOnSaveFailed;
		SQ.API.GAME.OnSaveRewardSimpleFinished += HandleOnSaveRewardSimpleFinished;
		SQ.API.GAME.OnStepUnlockFinished += HandleOnStepUnlockFinished;
		StartCoroutine(SendWaitingTransactions ()) ;
	}

	// Fonction permettant d'envoyer les Transactions en attentes
	private IEnumerator SendWaitingTransactions(){
		// Rows are ordered by idTransaction so that fuel changes are replayed in the order they
		// were queued. Types other than the three handled here are left in the table.
		List<SQLiteAPIRow> rows = DatabaseHandler.database.SelectAllFromTable("Transactions", "sended = 'false' ORDER BY idTransaction ASC") ;
		Debug.LogWarning("Sending Transaction") ;
		foreach (SQLiteAPIRow row in rows) {
			string type = row.FindData("type").dataValue.ToString() ;
			if(type == "wrong_answer_loss"){
				Debug.Log("--> Sending LooseFuel") ;
				// The stored value is multiplied by -1 before it is passed to LooseFuel.
				yield return SQ.API.USER.LooseFuel(int.Parse(row.FindData("value").dataValue.ToString())   * -1 , row.FindData("questionHash").dataValue.ToString(), row.FindData("timestamp").dataValue.ToString(), null, true ) ;
				nbSendedData ++ ;
			}else if(type == "time_earning"){
				Debug.Log("--> Sending WinFuel") ;
				yield return SQ.API.USER.WinFuel(int.Parse(row.FindData("value").dataValue.ToString()), row.FindData("timestamp").dataValue.ToString(), null, true ) ;
				nbSendedData ++ ;
			}else if(type == "video_earning"){
				// Video rows are deleted before sending rather than flagged by a handler, so this
				// row is gone even if the send fails.
				DatabaseHandler.database.DeleteFromWhere("Transactions", "idTransaction = " + row["idTransaction"].AsInt) ;
				yield return SQ.API.USER.ReplenishFuelVIDEO(row["timestamp"].AsString,int.Parse(row["value"].AsString)) ;
				nbSendedData ++ ;
			}
		}
		yield return null ;
		// Only rows that a handler confirmed are removed; unconfirmed rows stay for the next run.
		DatabaseHandler.database.DeleteFromWhere("Transactions", "sended = 'true'") ;
		FuelBackgroundCalculator.ComputeAndStartRenderTimeSTATIC() ;
		StartCoroutine(SendWaitingGameDatas()) ;
	}

	// Fonction permettant d'envoyer les DatasPartie en attentes
	private IEnumerator SendWaitingGameDatas(){
		List<SQLiteAPIRow> rows = DatabaseHandler.database.SelectItemFromTable("DatasParties", "json,jsonType,playDate","sended = 'false'") ;
		Debug.LogWarning("Sending Game Datas") ;
		for (int i = 0; i < rows.Count; i++) {
			if(rows[i]["jsonType"].AsString == "gameplayDatas"){
				yield return SQ.API.GAME.Save(JSON.Parse(AMTools.UnEscapeCharacters(rows[i].FindData("json").dataValue.ToString())), true) ;
			}else{
				// Any type other than gameplayDatas is sent as a reward save, with the date it was queued under.
				yield return SQ.API.GAME.SaveReward(AMTools.UnEscapeCharacters(rows[i].FindData("json").dataValue.ToString()), true, rows[i].FindData("playDate").dataValue.ToString()) ;
			}
			nbSendedData ++ ;
		}
		yield return null ;
		DatabaseHandler.database.DeleteFromWhere("DatasParties", "sended = 'true'") ;
		StartCoroutine(SendWaitingStepUnlock()) ;
	}

	// Fonction permettant d'envoyer les StepUnlock en attentes
	private IEnumerator SendWaitingStepUnlock(){
		List<SQLiteAPIRow> rows = DatabaseHandler.database.SelectAllFromTable("StepUnlock","sended = 'false'") ;
		Debug.LogWarning("Sending Step Unlock") ;
		for (int i = 0; i < rows.Count; i++) {
			string source = rows[i].FindData("source").dataValue.ToString() ;
			// A receiver is only read for the "facebook" source; other sources send "{}".
			yield return SQ.API.GAME.StepUnlockRaw(rows[i].FindData("hash").dataValue.ToString(), source, (source == "facebook")?(rows[i].FindData("receiver").dataValue.ToString()):"{}",string.Empty,true) ;
			nbSendedData ++ ;
		}
		yield return null ;
		DatabaseHandler.database.DeleteFromWhere("StepUnlock", "sended = 'true'") ;
		// Once the last stage finishes, the handlers are removed and the user data is fetched
		// again from the API.
		isSendingData = false ;
		SQ.API.USER.OnLooseFuelFinished -= HandleOnChangeFuelFinished;
		SQ.API.USER.OnWinFuelFinished -= HandleOnChangeFuelFinished;
		SQ.API.GAME.OnSaveFinished -= HandleOnSaveFinished;
		SQ.API.GAME.OnSaveFailed -= HandleOnSaveFailed;
		SQ.API.GAME.OnStepUnlockFinished -= HandleOnStepUnlockFinished;
		SQ.API.GAME.OnSaveRewardSimpleFinished -= HandleOnSaveRewardSimpleFinished;
		SQ.API.USER.GetUserDatas("all");
	}

	private static string SqlEscape(string value)
	{
		// Doubles single quotes so the value can sit inside a quoted SQL literal. Null becomes an
		// empty string.
		return value == null ? string.Empty : value.Replace("'", "''") ;
	}
	
	private void HandleOnChangeFuelFinished (string timestamp,int amount)
	{
		// Transactions are matched to the completed request by timestamp.
		if(DatabaseHandler.database.CountLinesFromTable("Transactions", "sended", "timestamp = '" + SqlEscape(timestamp) + "'") > 0){
			DatabaseHandler.database.UpdateTable("Transactions",new List<SQLiteAPIData>(){new SQLiteAPIData("sended","true")}, "timestamp = '" + SqlEscape(timestamp) + "'") ;
		}
	}

	private void HandleOnSaveFinished (string timestamp, float stat)
	{
		Debug.LogWarning("On Save Succed ") ;
		// Only gameplay saves with the matching playDate are flagged, so a reward row with the
		// same date is left for HandleOnSaveRewardSimpleFinished.
		if(DatabaseHandler.database.CountLinesFromTable("DatasParties", "playDate = '" + SqlEscape(timestamp) + "' AND jsonType = 'gameplayDatas'", string.Empty) > 0){
			DatabaseHandler.database.UpdateTable("DatasParties",new List<SQLiteAPIData>(){new SQLiteAPIData("sended","true")}, "playDate = '" + SqlEscape(timestamp) + "' AND jsonType = 'gameplayDatas'") ;
		}
	}

	private void HandleOnSaveFailed (string timestamp)
	{
		Debug.LogWarning("On Save Failed ") ;
	}

	private void HandleOnSaveRewardSimpleFinished (string timestamp)
	{
		Debug.LogWarning("On Save Reward Finished ") ;
		if(DatabaseHandler.database.CountLinesFromTable("DatasParties", "playDate = '" + SqlEscape(timestamp) + "' AND jsonType = 'rewardDatas'", string.Empty) > 0){
			DatabaseHandler.database.UpdateTable("DatasParties",new List<SQLiteAPIData>(){new SQLiteAPIData("sended","true")}, "playDate = '" + SqlEscape(timestamp) + "' AND jsonType = 'rewardDatas'") ;
		}
	}

	private void HandleOnStepUnlockFinished (string stepHash)
	{
		Debug.LogWarning("On StepUnlock Finished ") ;
		// Wall rows whose version equals the step hash hold the rewards granted for that step.
		List<SQLiteAPIRow> rows = DatabaseHandler.database.SelectItemFromTable("Wall", "rewardType,rewardValue","version = '" + SqlEscape(stepHash) + "'") ;
		// Rewards apply while any StepUnlock row is still unsent, not only the row with this hash.
		if(DatabaseHandler.database.CountLinesFromTable("StepUnlock",string.Empty, "sended = 'false'") > 0){	

			// int.Parse throws if myAppHash is not numeric; rewards are granted only when it is
			// above 21.
			if(int.Parse(SQ.API.Infos.myAppHash) > 21){
				foreach (SQLiteAPIRow row in rows) {
					string key = row.FindData("rewardType").dataValue.ToString() ;
					string value = row.FindData("rewardValue").dataValue.ToString() ;
					if(key == "car"){
						Debug.LogWarning("Win Car -> RewardValue : " + value) ;
						CarGarageHandler.UnlockCarByHash(value);
					}else if(key == "gold"){
						Debug.LogWarning("Win Gold -> RewardValue : " + value) ;
						GoldHandler.GainGold(int.Parse(value)) ;
					}
				}
			}

			// The row is flagged only inside this branch; when no unsent row is left, nothing is
			// updated.
			DatabaseHandler.database.UpdateTable("StepUnlock",new List<SQLiteAPIData>(){new SQLiteAPIData("sended","true")}, "hash = '" + SqlEscape(stepHash) + "'") ;
		}
	}
	
	void Update(){
		actualTime = Time.time;
		// Without braces, the following if statement is the whole body of this one.
		if(isPinging)
		if(!SQ.API.Infos.pingHasTimeOut){
			if(TimersDico["Ping"] > 0.0f){
				// For example, with timeOutTime 10 and a ping that started at 5.0, the timeout
				// fires on the first frame after 15.0.
				if( (actualTime - TimersDico["Ping"]) > SQ.API.Infos.timeOutTime ){
					Debug.LogError( "Ping Timeout") ;
					SQ.API.Infos.internetReachable = false ;
					SQ.API.Infos.pingHasTimeOut = true ;
					SQ.API.Infos.connectionHasBeenChecked = true ;
					isDownloading = false ;
					isPinging = false ;
					TimersDico["Ping"] = 0.0f ;
					WWWsDico["Ping"].Dispose();
					SQ.API.EventManager.InternetTimeout() ;
				}
			}
		}
	}

	void InternetTimeout(){
	}

	#endregion

	/// <summary>
	/// Returning the Coroutine lets callers yield until the check finishes.
	/// </summary>
	public Coroutine CheckInternet() {
		return StartCoroutine(CheckInternetRoutine());
	}

} // class
