/*
 * Links a Facebook account to the player's session and pulls that account's saved progress into
 * the local SQLite tables. A login entry point (FacebookLogin, LateFacebookLogin or
 * FacebookLoginPOPUP) starts Facebook sign-in and a wait coroutine, which then runs SaveFBInfos_CR
 * to check the Facebook ID with the server and either attach it to the current account or log in
 * with credentials derived from it. Server progress arrives in CheckFacebookProgress, which either
 * applies it at once or shows a rollback popup and leaves SaveFBInfos_CR waiting on
 * waitForPlayerResponse until FetchProgress_CR or CancelFBConnect clears it. FetchProgress_CR
 * rewrites the base level rows, rebuilds the decor and requests the DLC list, after which
 * UpdateDLCProgressToLocalBDD writes each owned DLC's progress. Many calls go through the static
 * instance, which holds whichever LoginHandler ran Awake last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using LitJson;

public class LoginHandler : MonoBehaviour
{
    public GameObject facebook;
    
    private bool cheatLoginActivated = false;
    public GameObject facebookButton; /// facebook login button
    public GameObject playButton; /// play df login button
    public GameObject loginIndicator; /// The spinner
    public GameObject panelLogin; /// The container of all the login scene

	public MicroPopupHandler popUpFBRollBackHandler; /// The RollBack popup
	public MicroPopupHandler paramPopupHandler;
	/// <summary>
	/// Level order of the latest server progress entry with stars, found in CheckFacebookProgress;
	/// FetchProgress_CR unlocks the level after it and then raises it by one.
	/// </summary>
	private int lastFBLevel = 0;
	public GameObject popUpParam;
	public GameObject popUpFBRollBack;
	/// <summary>
	/// Progress entries kept from CheckFacebookProgress so FetchProgress_CR can write them after
	/// the player's choice.
	/// </summary>
	private JSONNode nodeFBConnect;
	/// <summary>
	/// True while SaveFBInfos_CR must wait for the rollback choice; cleared by FetchProgress_CR or
	/// CancelFBConnect.
	/// </summary>
	private bool waitForPlayerResponse = false;
	/// <summary>
	/// Once waiting ends, decides whether SaveFBInfos_CR adopts the Facebook account (true) or
	/// restores the anonymous credentials (false).
	/// </summary>
	private bool canConnectFB = false;
	/// <summary>
	/// Result and done-flag of the Facebook ID check: FBidChecked is cleared before each check, set
	/// by CheckFacebookIDHandler and polled by SaveFBInfos_CR.
	/// </summary>
	private bool FBidAvailable = false;
	private bool FBidChecked = false;
	private MicroPopupHandler popUpHandlerForClose;
	
	/// <summary>
	/// True when the last progress step's wall opens a level at or beyond lastFBLevel, which lets
	/// FetchProgress_CR unlock the next level without a wall check.
	/// </summary>
	private bool justAfterStep;

    /// <summary>
    /// Static entry points such as SaveFBInfos and ResetLoginPopup act on this object.
    /// </summary>
    public static LoginHandler instance;
    
    void Awake()
    {
        instance = this;

		// Handlers are added here and removed in OnDestroy, so a destroyed handler is not called
		// back.
		SQ.API.GAME.OnGetProgressFinished += CheckFacebookProgress;
		SQ.API.USER.OnCheckFacebookIDFinished += CheckFacebookIDHandler;
    }
    
    void OnDestroy()
    {
		SQ.API.GAME.OnGetProgressFinished -= CheckFacebookProgress;
		SQ.API.USER.OnCheckFacebookIDFinished -= CheckFacebookIDHandler;
		GeneralLoading.OnUpateLDFinished -= HandleOnUpateLDFinished;
    }
    
	/// <summary>
	/// Raised by ResetLoginPopup; a waiting login coroutine that sees it clears it and exits.
	/// </summary>
	private bool needToStopCoroutines = false;

	/// <summary>
	/// Maps each DLC hash to the delegate subscribed for its progress, so that exact delegate can
	/// be removed when the progress arrives.
	/// </summary>
	private Dictionary<string, SQ_API_GAME.OnGetDLCProgressDelegate> dicoEventDLCProgress = new Dictionary<string, SQ_API_GAME.OnGetDLCProgressDelegate>();

	/// <summary>
	/// Callback for the server's Facebook ID check; the flag it receives picks the branch
	/// SaveFBInfos_CR takes.
	/// </summary>
	private void CheckFacebookIDHandler(bool alreadyExist)
	{
		FBidAvailable = alreadyExist;
		FBidChecked = true;
	}

	/// <summary>
	/// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. a'b becomes a''b;
	/// null becomes an empty string.
	/// </summary>
	private static string EscapeSqlString(string value)
	{
		return value == null ? string.Empty : value.Replace("'", "''");
	}

	/// <summary>
	/// Also sets waitForPlayerResponse, so SaveFBInfos_CR keeps waiting until the progress is
	/// applied or refused.
	/// </summary>
	private void CheckFacebookProgress(JSONNode node, string lastStepUnlockHash)
	{
		this.canConnectFB = false;
		this.waitForPlayerResponse = true;
		this.nodeFBConnect = node;
		
		justAfterStep = false;

		// Walks from the last entry back to index 1 (index 0 is never read), keeping each entry's
		// level order until one has stars; e.g. with 4 entries where only index 2 has stars, it
		// reads 3 then 2 and stops on index 2's order. With no starred entry it ends on index 1's
		// order.
		for(int i = 1 ; i <= node.Count-1 ; i++)
		{
			lastFBLevel = node[node.Count-i]["level"]["order"].AsInt;
			if(node[node.Count-i]["starsWon"].AsInt > 0) break;
		}

		// A single entry skips the loop, so level 1 is used; with zero entries lastFBLevel keeps
		// its previous value.
		if(node.Count == 1) lastFBLevel = 1;

		Debug.LogError("LastLevelFinished : " + lastFBLevel);

		int lastStepNextLevelNum;
		// With no step hash the value is 0, which cannot reach any lastFBLevel of 1 or more.
		if(string.IsNullOrEmpty(lastStepUnlockHash))
		{
			lastStepNextLevelNum = 0;
		}
		else
		{
			// Looks up the Wall row whose version matches the step hash to learn which level that
			// step opens.
			SQLiteAPIRow rowLastStep = DatabaseHandler.database.SelectItemFromTable("Wall","nextLevel","version ='" + EscapeSqlString(lastStepUnlockHash) + "'")[0];
			lastStepNextLevelNum = rowLastStep.FindData("nextLevel").AsInt;
		}
		
		Debug.LogError("lastStepNextLevelNum : " + lastStepNextLevelNum);
		
		// E.g. a step opening level 11 with lastFBLevel 10 sets justAfterStep, so FetchProgress_CR
		// unlocks level 11.
		if(lastStepNextLevelNum >= lastFBLevel)
		{
			justAfterStep = true;
		}

		Debug.LogError("NodeFB Count : " + node.Count + " // LastLevelFromFB : " + lastFBLevel);
		// The rollback prompt appears only when the server's next level (lastFBLevel + 1) is below
		// the local biggestLevel; e.g. server 10 with local 15 prompts, while local 11 does not.
		if(node.Count > 0 && lastFBLevel + 1 < GameStatus.biggestLevel)
		{
			// The parameter popup is toggled away first when its local y is above -700, the same
			// test FetchProgressDirect uses.
			if(LoginHandler.instance.paramPopupHandler.gameObject.transform.localPosition.y > -700)
				instance.paramPopupHandler.TogglePopUpAnimation(popUpParam);
			instance.popUpFBRollBackHandler.PopChoosenPopup(popUpFBRollBack, true);
		}
		else
		{
			FetchProgressDirect();
		}
	}

	/// <summary>
	/// Lets another screen supply the spinner, button and panel that the login methods and
	/// ResetLoginPopup toggle.
	/// </summary>
	public void SetConnectionItems(GameObject indicator, GameObject button, GameObject panel)
	{
		this.loginIndicator = indicator;
		this.facebookButton = button;
		this.panelLogin = panel;
	}

	/// <summary>
	/// Rollback refused: ends the Facebook session and brings back the anonymous credentials; with
	/// both flags false, SaveFBInfos_CR finishes on its restore branch.
	/// </summary>
	public void CancelFBConnect()
	{
		FacebookHandler.LogOut();
		SQ.API.Infos.userPassword = FacebookHandler.anonymousPwd;
		SQ.API.Infos.userName = FacebookHandler.anonymousName;
			
		this.canConnectFB = false;
		this.waitForPlayerResponse = false;
	}
	
	/// <summary>
	/// Used when no rollback prompt is needed.
	/// </summary>
	private void FetchProgressDirect()
	{
		Debug.LogWarning("FetchProgressDirect From FB ");
		if(instance.paramPopupHandler.gameObject.transform.localPosition.y > -700)
			instance.paramPopupHandler.TogglePopUpAnimation(popUpParam);
		FetchProgress();
	}
	
	/// <summary>
	/// Rollback accepted: closes the rollback popup and applies the server progress.
	/// </summary>
	public void FetchProgressLater()
	{
		Debug.LogWarning("FetchProgressLater From FB ");
		instance.popUpFBRollBackHandler.ClosePopup();
		FetchProgress();
	}
	
	private void FetchProgress()
	{
		instance.StartCoroutine(instance.FetchProgress_CR());
	}
	
	/// <summary>
	/// Setting canConnectFB and clearing waitForPlayerResponse first releases SaveFBInfos_CR on its
	/// next frame, so it runs alongside the rest of this coroutine.
	/// </summary>
	IEnumerator FetchProgress_CR()
	{
		this.canConnectFB = true;
		this.waitForPlayerResponse = false;

		// Each server entry rewrites its base-game level row with its star count, and marks the
		// row unlocked only when it has stars.
		for(int i = 0 ; i < nodeFBConnect.Count ; i++)
		{
			// starsWon
			SQLiteAPIData dataUnlock;
			if(nodeFBConnect[i]["starsWon"].AsInt > 0)
				dataUnlock = new SQLiteAPIData("unlocked", "true");
			else
				dataUnlock = new SQLiteAPIData("unlocked", "false");
			
			DatabaseHandler.database.UpdateTable(
				"Levels", 
				new List<SQLiteAPIData>{new SQLiteAPIData("stars", nodeFBConnect[i]["starsWon"].AsInt), dataUnlock},
				"numLevel = '" + nodeFBConnect[i]["level"]["order"].AsInt + "' AND DLCHash = '" + GameStatus.baseDLCHash + "'"
				);
			
			Debug.LogWarning("Level : " + nodeFBConnect[i]["level"]["order"].AsInt + " // Stars : " + nodeFBConnect[i]["starsWon"].AsInt);
		}

		// Opens the level right after the last played one when a step sits there.
		if(justAfterStep)
		{
			SQLiteAPIData dataUnlock = new SQLiteAPIData("unlocked", "true");
			
			DatabaseHandler.database.UpdateTable(
				"Levels", 
				new List<SQLiteAPIData>{dataUnlock},
				"numLevel = '" + (lastFBLevel + 1) + "' AND DLCHash = '" + GameStatus.baseDLCHash + "'"
				);
		}

		// Clearing LDbuilded before ChangeDecor lets the loop below wait until the rebuild sets it
		// again.
		PartialLevelBuilder.LDbuilded = false;
		GameStatus.gameNav.ChangeDecor(GameStatus.lastDecorNameReached,GameStatus.lastDecorReached,false);

		// wait until the decor is back
		while(!PartialLevelBuilder.LDbuilded){yield return null;}
		
		// Unlocks the next level if the wall check allows it or a step was just passed.
		if(WallChecker.CanUnlock(lastFBLevel + 1) || justAfterStep)
			GameStatus.GetLevelHandler(lastFBLevel + 1).Unlock(false,false,true);
		
		// From here lastFBLevel is the highest reachable level, e.g. 10 becomes 11, which also
		// becomes biggestLevel.
		lastFBLevel++;
		GameStatus.biggestLevel = lastFBLevel;

		if(FB.IsLoggedIn && FB.IsInitialized)
		{
			SQ.API.USER.GetFBFriends();
			SQ.API.GAME.GetFriendsProgress();
		}

		MajOnFBConnect.GeneralOnFBConnect();

		GameStatus.carHandler.StartCoroutine(GameStatus.carHandler.UpdateCarState(1.0f,false,false));

		SQ.API.GAME.GetBonus();
        SQ.API.USER.GetDailyReward();

        CarGarageHandler.LoadUnlockedCar();

		// Resets every base level above the new lastFBLevel to zero stars and locked; e.g. with
		// lastFBLevel 11, levels 12 and up.
		DatabaseHandler.database.UpdateTable(
			"Levels", 
			new List<SQLiteAPIData>{new SQLiteAPIData("stars", 0), new SQLiteAPIData("unlocked", "false")},
			"DLCHash = '" + GameStatus.baseDLCHash + "' AND numLevel > '" + lastFBLevel + "'"
			);
		
		WallChecker.CheckWalls();
		StarsHandler.ComputeTotalStars();
		StarsHandler.ComputeUniverseStars();

        yield return new WaitForSeconds(0.2f);

        LevelHandler.RecalculateAllStars();

        yield return new WaitForSeconds(0.3f);

		GameStatus.carHandler.MajFBPicture();
		StartCoroutine(GameStatus.carHandler.UpdateCarState(1.0f,false,false));
		WallChecker.CheckWalls();
		LevelHandler.DisplayThemeNeeded();

		HUDMajValue.UpdateTxtAll();

		// Both DLC events are subscribed before the list request, and whichever fires removes
		// both, so only one response to the request is handled.
		DLCManager.OnDLCGetted += HandleOnDLCGetted;
		DLCManager.OnEmptyDLC += HandleOnEmptyDLC;
		yield return FindObjectOfType<DLCManager>().GetDLCList();

	}

	void HandleOnEmptyDLC ()
	{
		DLCManager.OnDLCGetted -= HandleOnDLCGetted;
		DLCManager.OnEmptyDLC -= HandleOnEmptyDLC;
	}

	/// <summary>
	/// Hands off to a coroutine because the DLC updates are yielded one at a time.
	/// </summary>
	void HandleOnDLCGetted (bool updated)
	{
		DLCManager.OnDLCGetted -= HandleOnDLCGetted;
		DLCManager.OnEmptyDLC -= HandleOnEmptyDLC;

		Debug.Log("HandleOn DLCGetted");
		StartCoroutine(HandleOnDLCGetted_CR(updated));
	}

	private IEnumerator HandleOnDLCGetted_CR(bool updated)
	{
		dicoEventDLCProgress.Clear();
		dicoEventDLCProgress = new Dictionary<string, SQ_API_GAME.OnGetDLCProgressDelegate>();

		// Only universes marked owned get a DLC update.
		List<SQLiteAPIRow> rowsDLC = DatabaseHandler.database.SelectItemFromTable("Universe","universeHash","owned = 'true' ");

		// Removing before adding keeps at most one subscription across repeated runs; with no
		// owned DLC it stays unsubscribed.
		GeneralLoading.OnUpateLDFinished -= HandleOnUpateLDFinished;
		if(rowsDLC.Count > 0)
			GeneralLoading.OnUpateLDFinished += HandleOnUpateLDFinished;

		for(int i = 0 ; i < rowsDLC.Count ; i++)
		{
			// Each update is awaited before the next one starts.
			yield return SQ.API.GAME.GetDLCUpdate(rowsDLC[i]["universeHash"].AsString);
		}
	}

	/// <summary>
	/// For each DLC whose level data finished updating, a fresh delegate is subscribed and progress
	/// is requested; a hash already in the map makes Add throw, so a second finish for the same
	/// hash before its progress arrives fails here.
	/// </summary>
	void HandleOnUpateLDFinished (string DLCHash)
	{
		SQ_API_GAME.OnGetDLCProgressDelegate deleg = new SQ_API_GAME.OnGetDLCProgressDelegate(UpdateDLCProgressToLocalBDD);

		dicoEventDLCProgress.Add(DLCHash, deleg);

		SQ.API.GAME.OnGetDLCProgressFinished += deleg;

		Debug.LogWarning("OnUpateLDFinished for DLC : " + DLCHash);
		SQ.API.GAME.GetDLCProgress(DLCHash);
	}

	/// <summary>
	/// Every subscribed delegate points here, so one progress event calls this once per pending
	/// DLC. The key check lets only the first call for that hash act, and that call removes its own
	/// delegate; removal during the event does not stop the remaining calls, which then find no
	/// key.
	/// </summary>
	void UpdateDLCProgressToLocalBDD (JsonData node, string DLCHash)
	{
		if(dicoEventDLCProgress.ContainsKey(DLCHash))
		{

			Debug.LogWarning("OnUpdateDLCProgressToLocalBDD for DLC : " + DLCHash);
			SQ.API.GAME.OnGetDLCProgressFinished -= dicoEventDLCProgress[DLCHash];
			dicoEventDLCProgress.Remove(DLCHash);

			SQLiteAPIData dataUnlock;
			int lastLevel = 0;
			Debug.Log(node.ToString());

			JsonData levelList = node["progress"];

			// Fields are read through ToString and int.Parse, so a non-numeric value throws
			// FormatException.
			for(int i = 0 ; i < levelList.Count ; i++)
			{
				// starsWon
				if(int.Parse(levelList[i]["starsWon"].ToString()) > 0)
					dataUnlock = new SQLiteAPIData("unlocked", "true");
				else
					dataUnlock = new SQLiteAPIData("unlocked", "false");
				
				DatabaseHandler.database.UpdateTable(
					"Levels", 
					new List<SQLiteAPIData>{new SQLiteAPIData("stars", int.Parse(levelList[i]["starsWon"].ToString())), dataUnlock},
					"numLevel = '" + int.Parse(levelList[i]["level"]["order"].ToString()) + "' AND DLCHash = '" + EscapeSqlString(DLCHash) + "'"
					);

				// lastLevel ends as the order of the final entry in the list, not the largest;
				// with an empty list it stays 0 and the checks below look at level 1.
				lastLevel = int.Parse(levelList[i]["level"]["order"].ToString());

				Debug.LogWarning("Level : " + int.Parse(levelList[i]["level"]["order"].ToString()) + " // Stars : " + int.Parse(levelList[i]["starsWon"].ToString()));
			}

			// The first wall whose nextLevel is above lastLevel is the next gate, or null when
			// none remains.
			List<SQLiteAPIRow> wallsAfter = DatabaseHandler.database.SelectItemFromTable("Wall", "nextLevel, version", "DLCHash = '" + EscapeSqlString(DLCHash) + "' AND nextLevel > '" + lastLevel + "' ORDER BY nextLevel");
			SQLiteAPIRow wallOfLastLevel = wallsAfter.Count > 0 ? wallsAfter[0] : null;

			// With a step hash, the next level opens only if that nearest wall is the step the
			// server reports.
			if(node["stepHash"] != null && !string.IsNullOrEmpty(node["stepHash"].ToString()))
			{
				if(wallOfLastLevel != null && wallOfLastLevel["version"].AsString == node["stepHash"].ToString())
				{
					Debug.Log("need unlock next");
					dataUnlock = new SQLiteAPIData("unlocked", "true");
					
					DatabaseHandler.database.UpdateTable(
						"Levels", 
						new List<SQLiteAPIData>{dataUnlock},
						"numLevel = '" + (lastLevel + 1) + "' AND DLCHash = '" + EscapeSqlString(DLCHash) + "'"
						);
				}
			}
			else if(wallOfLastLevel == null || wallOfLastLevel["nextLevel"].AsInt > (lastLevel + 1) )
			{
				// Without a step hash, the next level opens when no wall follows or the nearest
				// wall gates a later level; e.g. lastLevel 7 with a wall at 8 stays locked, while
				// with a wall at 12 level 8 opens.
				Debug.Log("need unlock next");
				dataUnlock = new SQLiteAPIData("unlocked", "true");

				DatabaseHandler.database.UpdateTable(
					"Levels", 
					new List<SQLiteAPIData>{dataUnlock},
					"numLevel = '" + (lastLevel + 1) + "' AND DLCHash = '" + EscapeSqlString(DLCHash) + "'"
					);
			}
		}
	}

    void OnEnable()
    {
        Debug.Log("LOGIN HANDLER ENABLED");
    }

	public void ClosePopUp()
	{
		Debug.LogWarning("Close PopUp");

		// The popup handler sits on panelLogin's parent.
		panelLogin.transform.parent.GetComponent<MicroPopupHandler>().ClosePopup();
	}

	/// <summary>
	/// Plays the parent's group-0 tweeners forward only while the parent's y is at or below the
	/// tween's start y; each such tweener is read as a TweenPosition.
	/// </summary>
	public void OpenPopUp()
	{
		Debug.LogWarning("Open PopUp " + transform.name);

		foreach(UITweener u in transform.parent.GetComponents<UITweener>())
		{
			if(u.tweenGroup == 0)
			{
				Debug.Log("Tween the login back outside the screen ");
				var pos = u as TweenPosition;
				if(transform.parent.localPosition.y <= pos.from.y)
				{
					u.PlayForward();
				}
			}
		}
	}
	
	/// <summary>
	/// Waits one second before turning on the child camera and its UI camera.
	/// </summary>
	IEnumerator ActivateCamera()
	{
		yield return new WaitForSeconds(1.0f);
		GetComponentInChildren<Camera>().enabled = true;
		GetComponentInChildren<UICamera>().enabled = true;
	}

    /// <summary>
    /// Returns the Coroutine so a caller can yield on it.
    /// </summary>
    public Coroutine Login()
    {
        return StartCoroutine(AutoLogin());
    }

    IEnumerator AutoLogin()
    {
        if (FB.IsLoggedIn)
        {
            FacebookProfilePicture FBpp = GameObject.FindObjectOfType<FacebookProfilePicture>();
            if (FBpp)
            {
                // Started on the picture component itself, so it is not tied to this object, which
                // is destroyed just below.
                FBpp.StartCoroutine(FBpp.RetrieveMyFacebookPicture());
                Debug.LogError("FBpp OK");
            }
            else
            {
                Debug.LogError("Too soon, change de bout de code de place ");
            }
        }
		Debug.LogError("Destroy UIPopup");
		DestroyImmediate(gameObject);

        yield return new WaitForSeconds(0.5f);
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }
    

	/// <summary>
	/// Resets the popup first, which raises needToStopCoroutines; the login branch clears it again
	/// before starting WaitForLogin so the new wait does not exit at once. Without internet and
	/// without a session, only the reset happens.
	/// </summary>
	public void FacebookLogin()
	{
		gameObject.SetActive(true);
		Debug.Log("FacebookLogin");
		ResetLoginPopup();

		if (!FB.IsLoggedIn && SQ.API.Infos.internetReachable)
		{
			Debug.Log(" - - - - - Starting FB login - - - - -");

			loginIndicator.SetActive(true);
			facebookButton.SetActive(false);

			FacebookHandler.needLateSync = true;
			needToStopCoroutines = false;

			FacebookHandler.Login();
			StartCoroutine(WaitForLogin());
		}
		else if(FB.IsLoggedIn)
		{
			Debug.LogError("Facebook is already Logged In ==> Logout()");
		}
	}

	/// <summary>
	/// Works from an existing Facebook session and only refetches user info before waiting; the
	/// else branch runs only when logged in without internet.
	/// </summary>
	public void LateFacebookLogin()
	{
		gameObject.SetActive(true);
		Debug.Log("Late FacebookLogin");
		ResetLoginPopup();

		if (FB.IsLoggedIn && SQ.API.Infos.internetReachable)
		{
			Debug.Log(" - - - - - Starting FB Late login - - - - -");

			FacebookHandler.fullrequestDone = false;
			needToStopCoroutines = false;

			FacebookHandler.GetUserInfos(string.Empty);
			StartCoroutine(WaitForLateLogin());
		}
		else if(FB.IsLoggedIn)
		{
			Debug.LogError("Facebook is already Logged In ==> Logout()");
		}
	}

	/// <summary>
	/// Same flow as FacebookLogin without activating this object; the wait closes popupHandler if
	/// one is given, otherwise this login popup.
	/// </summary>
	public void FacebookLoginPOPUP(MicroPopupHandler popupHandler = null)
	{
		Debug.Log("FacebookLogin");
	    ResetLoginPopup();

		if (!FB.IsLoggedIn && SQ.API.Infos.internetReachable)
		{
            Debug.Log(" - - - - - Starting login - - - - -");
            loginIndicator.SetActive(true);
            facebookButton.SetActive (false);
            
            FacebookHandler.needLateSync = true;
            needToStopCoroutines = false;

            FacebookHandler.Login();
            StartCoroutine(WaitForLoginPOPUP(popupHandler));
        }
        else if(FB.IsLoggedIn)
        {
            Debug.LogError("Facebook is already Logged In ==> Logout()");
        }
	}

	IEnumerator WaitForLoginPOPUP(MicroPopupHandler popupHandler = null)
	{
		// Waits each frame for login to finish or a stop request; a stop is consumed by resetting
		// the flag and ends the wait.
		while(!FacebookHandler.loginDone && !needToStopCoroutines)
		{
			yield return null;
		}
		
		if(needToStopCoroutines)
		{
			needToStopCoroutines = false;
			yield break;
		}

		Debug.LogWarning("LoginDone");
		
		// On cache le spinner de connection
		loginIndicator.SetActive(false);

		// The spinner and button are restored whether or not login succeeded.
		facebookButton.SetActive(true);
		
		//attention aux recursivité!!!
		if(FB.IsLoggedIn)
		{
			// After a successful login it also waits for the full user request before closing the
			// popup and saving.
			while(!FacebookHandler.fullrequestDone)
			{
				yield return null;
			}
		}
		else
		{
			Debug.LogWarning("FAIL");
			yield return false;
		}
		Debug.LogWarning("fullrequestDone");

		if(popupHandler != null)
		{
			popupHandler.ClosePopup();
		}
		else
		{
			ClosePopUp();
		}

        SaveFBInfos(true);
	}
	
	/// <summary>
	/// Same wait as WaitForLoginPOPUP, but a failed login ends here without saving and no popup is
	/// closed.
	/// </summary>
	IEnumerator WaitForLogin()
	{
		while(!FacebookHandler.loginDone && !needToStopCoroutines)
		{
			yield return null;
		}
		
		if(needToStopCoroutines)
		{
			needToStopCoroutines = false;
			yield break;
		}
		Debug.LogWarning("LoginDone");
		
		// On cache le spinner de connection
		loginIndicator.SetActive(false);

		facebookButton.SetActive(true);
		
		//attention aux recursivité!!!
		if(FB.IsLoggedIn)
		{
			while(!FacebookHandler.fullrequestDone)
			{
				yield return null;
			}
		}
		else
		{
			Debug.LogWarning("FAIL");
			yield break;
		}
		Debug.LogWarning("fullrequestDone");

        SaveFBInfos(false);
	}
	
	/// <summary>
	/// The session already exists, so only the user-info request and a stop request are awaited.
	/// </summary>
	IEnumerator WaitForLateLogin()
	{

		Debug.LogWarning("LateLoginDone");
		//attention aux recursivité!!!
		if(FB.IsLoggedIn)
		{
			while(!FacebookHandler.fullrequestDone && !needToStopCoroutines)
			{
				yield return null;
			}
			
			if(needToStopCoroutines)
			{
				needToStopCoroutines = false;
				yield break;
			}
		}
		else
		{
			Debug.LogWarning("FAIL LATE LOGIN");
			yield break;
		}

		Debug.LogWarning("fullrequestDone");

        SaveFBInfos(false);
	}
	
	
	/// <summary>
	/// Static entry that runs the save on the shared instance.
	/// </summary>
	public static void SaveFBInfos(bool inPopup = true)
	{
		instance.StartCoroutine(instance.SaveFBInfos_CR(inPopup));
	}
	
    public IEnumerator SaveFBInfos_CR(bool inPopup)
    {
		Debug.LogWarning("SaveFBInfos_CR");
		
		// Nothing happens without a Facebook session.
		if (FB.IsLoggedIn)
        {
			FacebookHandler.needLateSync = false;
			FacebookHandler.needMajPermission = false;

			// Kept so the current account can be restored if the player refuses the rollback.
			string tempHash = SQ.API.Infos.User_hash;

			string fbID = FB.UserId;
			string timeStamp = System.DateTime.Now.ToUniversalTime().ToString();
			// Key built from the Facebook ID, current user hash, UTC timestamp and secret key; the
			// same timestamp and key are sent with SetFacebookID and SetFBAccesToken.
			string ckey = AMTools.HashStringArray( new string[] {fbID,SQ.API.Infos.User_hash,timeStamp,SQ.API.Infos.secretKey});

			// Cleared before the check so the wait below only ends on this check's callback.
			FBidChecked = false;
			yield return SQ.API.USER.CheckFacebookID(fbID);

			// The password is derived from the Facebook ID and secret key, so each login with that
			// ID yields the same value.
			SQ.API.Infos.userPassword = AMTools.HashStringArray(new string[]{fbID,SQ.API.Infos.secretKey});
			
			while(!FBidChecked)
			{yield return null;}
			
			// A true flag attaches the ID to the current account, updates its name, password and
			// email, and proceeds at once; false logs in with the derived password and fetches
			// progress, which CheckFacebookProgress handles through the event subscribed in Awake.
			if(FBidAvailable)
			{
				yield return SQ.API.USER.SetFacebookID(fbID,timeStamp, ckey);
				Debug.LogWarning("FB ID Has been set => UpdateAnonymous");

				yield return SQ.API.USER.UpdateAnonymous(SQ.API.Infos.userName,SQ.API.Infos.userPassword,SQ.API.Infos.userEmail);

				canConnectFB = true;
				waitForPlayerResponse = false;
			}
			else
			{
				Debug.LogWarning("FB ID Already exist => Login to this account");
				yield return SQ.API.USER.Login(SQ.API.Infos.temporary_user_hash, SQ.API.Infos.userPassword);
				waitForPlayerResponse = true;
				yield return SQ.API.GAME.GetProgress();
			}

			// Only the login branch blocks here, until FetchProgress_CR or CancelFBConnect clears
			// the flag.
			while(waitForPlayerResponse)
			{yield return null;}
			
			// We recover the DB
			if(canConnectFB)
			{
				Debug.LogWarning("CanConnectFB  => Get user datas and save in BDD");
				
				GA.API.Design.NewEvent("FacebookConnect");

				// The temporary hash becomes the active user hash before the user data calls.
				SQ.API.Infos.User_hash = SQ.API.Infos.temporary_user_hash;

				yield return SQ.API.USER.GetUserDatas("all");
				yield return SQ.API.USER.SetFBFriends(FacebookHandler.facebookFriends);
				yield return SQ.API.USER.SetFBAccesToken(fbID,timeStamp,ckey);

				List<SQLiteAPIData> datas = new List<SQLiteAPIData>();

				SQLiteAPIData playerEmail = new SQLiteAPIData("playerEmail", SQ.API.Infos.userEmail);
				SQLiteAPIData facebookID = new SQLiteAPIData("facebookID", FB.UserId);
				SQLiteAPIData playerName = new SQLiteAPIData("playerName", SQ.API.Infos.userName);
				SQLiteAPIData playerPassword = new SQLiteAPIData("playerPassword", SQ.API.Infos.userPassword);
				SQLiteAPIData playerHash = new SQLiteAPIData("playerHash", SQ.API.Infos.User_hash);

				datas.Add(playerEmail);
				datas.Add(facebookID);
				datas.Add(playerName);
				datas.Add(playerPassword);
				datas.Add(playerHash);

				// The condition "1" matches every row, so all Players rows get these values.
				DatabaseHandler.database.UpdateTable("Players",datas,"1");

				// A new link: what FetchProgress_CR does for an account already known
				if(FBidAvailable)
				{
					SQ.API.GAME.GetFriendsProgress();
					MajOnFBConnect.GeneralOnFBConnect();
				}
			}
			else
			{
				// Restores the saved hash and anonymous credentials and logs in with them again.
				Debug.LogWarning(" Refuse to rollback => Login with anonymous credits");
				SQ.API.Infos.User_hash = tempHash;
				SQ.API.Infos.userPassword = FacebookHandler.anonymousPwd;
				SQ.API.Infos.userName = FacebookHandler.anonymousName;
				yield return SQ.API.USER.Login(SQ.API.Infos.User_hash, SQ.API.Infos.userPassword, false);
			}
			
			
			// These refreshes run on both branches.
			FuelBackgroundCalculator.ComputeAndStartRenderTimeSTATIC();
			
			HUDMajValue.UpdateTxtAll();
			
			WallChecker.CheckWalls();
		}
    }

	/// <summary>
	/// Puts the spinner and button back and asks any waiting login coroutine to stop.
	/// </summary>
	public static void ResetLoginPopup()
	{
		instance.loginIndicator.SetActive(false);
		instance.facebookButton.SetActive(true);
		instance.needToStopCoroutines = true;
	}
}
