/*
 * Controls a barrier on the level map that opens with enough stars, gold or a Facebook invite. A
 * refresh shortly after each enable sets labels and buttons from the stars and login state. Each
 * click path checks canBePassed, passed and the resource, then starts Unlock. Unlock plays the
 * opening tween and marks the wall passed. It then either moves to the next decor and waits for
 * that decor's generation, or unlocks the next level, and finally shows the reward popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Wall : MonoBehaviour
{
    public LevelHandler nextLevel;
    public int starsCap;
	public bool passed = false;
    public string hash;
	public AudioClip wallSound;
 	
	/// <summary>
	/// PreUnlock sets this and Lock clears it. The star, gold and invite paths refuse to unlock
	/// while it is false.
	/// </summary>
	public bool canBePassed;
	public bool endOfWorld = false;
	public int numStep = 0;
	public int numWorld = 0;
	public GameObject DisabledButtonUnlockNormal;
	public GameObject DisabledButtonUnlockFacebook;
	public GameObject ArrowFelicitation;

    private TweenPosition _tweenA;
    /// <summary>
    /// The first TweenPosition in children is found on first use. Unity's null check makes this
    /// look again if the cached tween was destroyed.
    /// </summary>
    private TweenPosition tweenA
    {
        get
        {
            if (!_tweenA)
            {
                _tweenA = GetComponentInChildren<TweenPosition>();
            }
            return _tweenA;
        }
    }

    public UILabel labelStarsNeeded;
    public UILabel labelStarsMissing;
    public Collider buttonStarUnlock;
	public Collider buttonInvitUnlock;
    public int price = 110;
    public UILabel labelGoldPrice;
    public Camera shaked;
    
    public GameObject normalUnlock;
    public GameObject payableUnlock;

	public MicroPopupHandler alertCoinPopupHandler;
	public GameObject noMoreCoinPanel;
	public GameObject panelFriendRequestAlready;
	/// <summary>
	/// Fetched in ClickUnlockInvit. CleanCallBack needs it, so Unlock checks it for null first.
	/// </summary>
	private UIButton tryFBAgainButton;

    public MicroPopupHandler roundPopupHandler;
    public MicroPopupHandler sizeOnePopup;

    public GameObject roundPanel;
    public GameObject unlockedCar;
    public GameObject stepGiveGold;
    public UILabel roundPanelLabel;

    #region Rewards
    /// <summary>
    /// "car" and "gold" pick a reward in ChosePopup, and any other value shows the round panel.
    /// </summary>
    public string rewardType = string.Empty;
    public string rewardValue = string.Empty;
    #endregion

    private bool isWaitingForLoadToPopup = true;

    public bool isLastOfAllWalls
    {
        get
        {
            return hash == WallChecker.lastOfWallsHash;
        }
    }

    public bool isFakeWalls
    {
        get
        {
            return hash == WallChecker.fakeHash;
        }
    }

    void OnEnable()
    {
        // Stops any coroutine still running on this component before queueing a new refresh.
        StopAllCoroutines();
        StartCoroutine(MajDisplayCR());
    }
    
    void Init()
    {
    }

    IEnumerator MajDisplayCR()
    {
        yield return new WaitForSeconds(.01f);
        MajDisplay();
    }
    

    public void MajDisplay()
    {
        // The arrow is hidden only on the decor's first wall.
        if (gameObject == PartialLevelBuilder.firstWallOfDecor)
        {
            if (ArrowFelicitation.activeInHierarchy)
            {
                ArrowFelicitation.SetActive(false);
            }
        }
        else
        {
            if (!ArrowFelicitation.activeInHierarchy)
            {
                ArrowFelicitation.SetActive(true);
            }
        }

        // A fake wall that is not yet passed loses its tween finish callbacks and opens at once.
        // Because ForceUnlock sets passed, the next block then runs ForceUnlock again and returns.
        if (isFakeWalls && !passed)
        {
            if (ArrowFelicitation.activeInHierarchy)
            {
                ArrowFelicitation.SetActive(false);
            }
            
            tweenA.onFinished.Clear();


            ForceUnlock();
        }
        
        if (passed)
        {
            ForceUnlock();
            return;
        }

		labelStarsNeeded.text = starsCap.ToString();

		// Checks the level before nextLevel in the current DLC: for nextLevel 12, having no star
		// on level 11 hides both unlock options.
		if(StarsHandler.GetStars(nextLevel.numLvl-1 , GameStatus.currentDLCHash) < 1){
			normalUnlock.SetActive(false);
			payableUnlock.SetActive(false);
		}
		else{
			normalUnlock.SetActive(true);
			// The invite button works only when logged in to Facebook with internet reachable;
			// otherwise its disabled overlay is shown.
			if(FB.IsLoggedIn && SQ.API.Infos.internetReachable){
				buttonInvitUnlock.enabled = true;
				DisabledButtonUnlockFacebook.SetActive(false);
			}
			else{
				buttonInvitUnlock.enabled = false;
				DisabledButtonUnlockFacebook.SetActive(true);
			}

			// With enough stars, the star button is enabled and gold is hidden. With cap 30 and 22
			// stars, the label shows 8 missing and gold is offered.
			if(StarsHandler.currentUniverseStars >= starsCap){
				labelStarsMissing.text = "VOUS AVEZ\nASSEZ D'ETOILES";
				payableUnlock.SetActive(false);
				DisabledButtonUnlockNormal.SetActive(false);
				buttonStarUnlock.enabled = true;
			}
			else{
				labelStarsMissing.text = "IL VOUS MANQUE\n"+(starsCap - StarsHandler.currentUniverseStars)+" ETOILES";
				payableUnlock.SetActive(true);
				DisabledButtonUnlockNormal.SetActive(true);
				buttonStarUnlock.enabled = false;
			}
		}
    }
    
    public void ClickUnlockGold()
    {
        // Unlock runs up to its first yield before the report and spending, so passed is already
        // true when the gold is spent.
        if (canBePassed && !passed && GoldHandler.gold >= price)
        {
			StartCoroutine(Unlock());
            SQ.API.GAME.StepUnlockGold(hash);
            GoldHandler.SpendGold(price);
        }
        else
        {
			// Only a gold shortfall opens the no-coin popup and blocks shop interaction; a
			// progression failure just logs.
			if(GoldHandler.gold < price){
				alertCoinPopupHandler.PopChoosenPopup(noMoreCoinPanel, true);
				ShopHandler.DisableInteractionSTATIC();
			}
            Debug.LogError("You can't unlock this wall yet. ( Gold or progression ) ");
        }
    }
    
    public void ClickUnlockStar()
    {
        // Stars act only as a threshold here and are not spent.
        if (canBePassed && !passed && starsCap <= StarsHandler.currentUniverseStars)
        {
            StartCoroutine(Unlock());
            SQ.API.GAME.StepUnlockStar(hash);
        }
        else
        {
            Debug.LogError("You can't unlock this wall yet.");
            // Logs the first failing reason in this order: stars, already passed, not
            // pre-unlocked.
            if(starsCap > StarsHandler.currentUniverseStars)
                Debug.LogError("Not enought stars : " + StarsHandler.currentUniverseStars + "/" + starsCap);
            else if (passed)
                Debug.LogError("Already unlock ?");
            else if (!canBePassed)
                Debug.LogError("Not PreUnlock ( last level not done yet ? )");
        }
    }
    /// <summary>
    /// Reports a star unlock for this hash without any check and without opening the wall.
    /// </summary>
    public void ClickUnlockStarAnyway()
    {
        SQ.API.GAME.StepUnlockStar(hash);
    }
    
    public void ClickUnlockInvit()
    {
        // The popup and panel are switched on just long enough to fetch the retry button, then
        // restored to their saved states.
        bool popupWasActive = alertCoinPopupHandler.gameObject.activeSelf;
        bool panelWasActive = panelFriendRequestAlready.gameObject.activeSelf;

        alertCoinPopupHandler.gameObject.SetActive(true);
        panelFriendRequestAlready.gameObject.SetActive(true);

        tryFBAgainButton = panelFriendRequestAlready.transform.FindChild("Button").GetComponent<UIButton>();

        // Clears any retry hook left by an earlier friends-already reply before a new invite is
        // sent.
        CleanCallBack();

        alertCoinPopupHandler.gameObject.SetActive(popupWasActive);
        panelFriendRequestAlready.gameObject.SetActive(panelWasActive);

        FacebookActions.instance.FBInvitWithCallback(FacebookActions.INVITATION_TYPE.STEP_UNLOCK, ClickUnlockInvitCallback);
    }

    public void CleanCallBack()
    {
        EventDelegate.Remove(tryFBAgainButton.onClick, ClickUnlockInvit);
    }

    void ClickUnlockInvitCallback(FBResult result)
    {
        Debug.Log("Facebook Invit : " + result.Text);

        var json = SimpleJSON.JSON.Parse(result.Text);
        // A reply counts as a success when neither "cancelled" nor "error" has a value.
        if (string.IsNullOrEmpty(json["cancelled"].Value) && string.IsNullOrEmpty(json["error"].Value))
        {
            Debug.LogWarning("Invit sended to : ");
            for (int i = 0; i < json["to"].Count; i++ )
            {
                Debug.LogWarning(json["to"][i].Value);
            }

            if (canBePassed && !passed)
            {
                // Subscribes before sending so the server reply reaches
                // HandleOnStepFBUnlockFinished. The recipients are sent as the "to" array's JSON
                // text, together with the request id.
                SQ.API.GAME.OnStepFBUnlockFinished += HandleOnStepFBUnlockFinished;
                SQ.API.GAME.StepUnlockFacebook(hash, json["to"].ToString(), json["request"].Value);
            }
            else
            {
                Debug.LogError("You can't unlock this wall yet. ( Progression ) ");
            }
		}
		else
		{
            Debug.LogError(string.IsNullOrEmpty(json["error"].Value) ? (string.IsNullOrEmpty(json["cancelled"].Value) ? "Unknowned error" :  "Cancelled : "+ json["cancelled"].Value) : "Error : "+ json["error"].Value);
        }
    }

    void HandleOnStepFBUnlockFinished(SimpleJSON.JSONNode node)
    {
        // Unsubscribes first, so each request's reply is handled once.
        SQ.API.GAME.OnStepFBUnlockFinished -= HandleOnStepFBUnlockFinished;
        if(node["code"].Value.Equals("game.unlockStep.friendsRequestAlready"))
        {
            // Adds a one-shot hook, removed after it fires, so the retry button sends a fresh
            // invite once.
            EventDelegate.Add(tryFBAgainButton.onClick, ClickUnlockInvit, true);
            
            Debug.LogWarning("Friend Already Invited, try another");
            alertCoinPopupHandler.PopChoosenPopup(panelFriendRequestAlready, true);
        }
        else if(node["status"].Value.Equals("true"))
        {
            Debug.LogWarning("Friend Invited OK -> Unlock");
            CleanCallBack();
            StartCoroutine(Unlock());
		}
		else
		{
            CleanCallBack();
            Debug.LogError("Unknow error");
        }
    }
    
    public void PreUnlock()
    {
        canBePassed = true;
    }
    public void Lock()
    {
        canBePassed = false;
        // Only a passed wall plays its tween backwards to close again.
        if (passed)
        {
            passed = false;
            tweenA.PlayReverse();
        }
    }
    
    public void ForceUnlock()
    {
        // Jumps the tween to its end at once, without the sound, server report, star recount or
        // reward popup that Unlock gives.
        tweenA.Sample(1, true);
        tweenA.GetComponent<UITexture>().MakePixelPerfect();
        passed = true;
        canBePassed = true;
        payableUnlock.SetActive(false);
        normalUnlock.SetActive(true);
        buttonStarUnlock.enabled = false;
    }
    
    IEnumerator Unlock()
    {
		if(tryFBAgainButton != null){
			CleanCallBack();
		}

        Xitti.SetPage("Carte::barrage");

        Debug.LogWarning("Unlock wall " + gameObject.name);

        AudioController.PlayEffect(wallSound);
		tweenA.ResetToBeginning();
		tweenA.PlayForward();
		passed = true;
		buttonStarUnlock.enabled = false;
		// Recounts stars for the level before nextLevel, the same level that MajDisplay checks.
		GameStatus.GetLevelHandler(nextLevel.numLvl - 1).RecalculateStars();
        
        // Waits one tween duration so the next step follows the opening animation.
        yield return new WaitForSeconds(tweenA.duration);

        // Compares this component with the decor's last wall. On a match, the next level is
        // unlocked in the database before navigating, and the popup waits for the new decor's
        // generation.
        if (Equals(PartialLevelBuilder.lastWallOfDecor))
        {
            UnlockLevelNextDecor();
            GameStatus.gameNav.GoNextDecor();
            
            PartialLevelBuilder.OnGenerationFinished += HandleOnGenerationNewDecorReached;
        }
        else
        {
			nextLevel.Unlock(true, false, true);
			LevelHandler.DisplayThemeNeeded();
			StarsHandler.ComputeUniverseStars();
            ChosePopup();
        }
    }
    void HandleOnGenerationNewDecorReached(string decorName, int decorID)
    {
        // Unsubscribes at once so later decor generations do not show the reward popup again.
        PartialLevelBuilder.OnGenerationFinished -= HandleOnGenerationNewDecorReached;
        ChosePopup();
    }

    void ChosePopup()
    {
        if(rewardType == "car")
        {
            Debug.LogWarning("Win Car -> RewardValue : "+ rewardValue);
            CarGarageHandler.UnlockCarByHash(rewardValue);
            sizeOnePopup.PopChoosenPopup(unlockedCar, true);
        }
        else if (rewardType == "gold")
        {
            Debug.LogWarning("Win Gold -> RewardValue : "+ rewardValue);
            // rewardValue must be an integer string here, or int.Parse throws before any gold is
            // given.
            GoldHandler.GainGold(int.Parse( rewardValue));
            stepGiveGold.transform.Find("StickerTextBot/GoldValue").GetComponent<UILabel>().text = rewardValue;
            alertCoinPopupHandler.PopChoosenPopup(stepGiveGold, true);
        }
		else
        {
            Debug.LogWarning("Other -> RewardType : " + rewardType);
            if(endOfWorld){
                roundPanelLabel.text = "BIENVENUE DANS LE MONDE " + (numWorld + 1);
            }
            else{
                roundPanelLabel.text = "VOUS AVEZ FRANCHI LE PALIER " + numStep;
            }
            roundPopupHandler.PopChoosenPopup(roundPanel, true);
        }
    }
    
    public void UnlockLevelNextDecor()
    {
        SQLiteAPI db = DatabaseHandler.database;
        string dbTable = "Levels";
        List<SQLiteAPIData> datas = new List<SQLiteAPIData>();
        
        datas.Add(new SQLiteAPIData("unlocked", "true"));
        
        // Builds the filter for the base game, where DLCHash is '0': nextLevel 25 gives numLevel =
        // '25' AND DLCHash = '0'.
        db.UpdateTable(dbTable, datas, "numLevel = '" + nextLevel.numLvl + "' AND DLCHash = '0' ");
    }
    
    public void ShakeCamera()
    {
        // Shakes the camera's rotation by 5 degrees around z in local space for 0.3 seconds.
        iTween.ShakeRotation(shaked.gameObject, iTween.Hash("z", 5f, "space", Space.Self, "time", 0.3f));
    }
    
    public void PopCarPopupFORDEBUG()
    {
        // Runs the full unlock sequence with no checks or payment.
        StartCoroutine(Unlock());
    }
}
