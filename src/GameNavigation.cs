/*
 * Runs the screen flow of a level: the level map (plateau), the pregame screen, a three-step
 * countdown, play, the results screen and the way back, plus switching from one decor to another.
 * Public entry points are GoGame, GoRebour, GoStats, GoMenu, GoGameNext and GoGameReplay, and the
 * UI or other scripts reach them through GameStatus.gameNav. A typical round runs GoGame, then
 * GoRebour, then LaunchRebour and ProchainChiffre, then StartGame and PlaySolo, then GoStats, then
 * GoMenu, GoGameNext or GoGameReplay. isInRebour, actualRebour and lastAudioSequence carry state
 * between these calls. The tween group numbers on menuItem, statItem and backPanel pick which
 * prepared animation each step plays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameNavigation : MonoBehaviour {
	/// <summary>
	/// Objects shown only during play. They are activated, faded and hidden together, and only
	/// those carrying a TweenAlpha are faded.
	/// </summary>
	public GameObject[] gameItems;
	public GameObject menuItem;
	public GameObject statItem;
	/// <summary>
	/// Countdown digit images indexed by actualRebour. ResetRebour shows index 3 and
	/// ProchainChiffre steps down to index 0, so at least four entries are needed.
	/// </summary>
	public GameObject[] chiffres;
	public ChronoScript chrono;

	public GameObject plateauUI;

	public GameObject HUD;

	public GameObject backPanel;

	public AudioSource rebourSound;
	public AudioClip simpleWoosh;
	public AudioClip doubleWoosh;
	public AudioClip descenteCapotScore;
	public AudioSequence scoreSequence;
	public AudioSequence pregameSequence;
	public List<AudioSequence> gameplaySequences;
	/// <summary>
	/// Set to a random gameplay sequence when a countdown starts (GoRebour, GoGameReplayCR).
	/// AbandonGame, LeaveGameDuringGameplay and GoStats stop or fade this sequence, so they rely on
	/// a countdown having set it first.
	/// </summary>
	private AudioSequence lastAudioSequence;
	public AudioClip bipPlay;

	public GameObject exitToLoading;

	public GameObject flipCoinGO;

	public FuelBackgroundCalculator FuelTimerCalculator;

	public FriendCarHandler statCarsHandler;
	public FriendCarHandler pregameCarsHandler;

    // musiques décors //
    public DecorMusicHandler decorMusicHandler;

	public GameObject TopNonFirstTime;
	public GameObject TopFirstTime;

	public MicroPopupHandler panelTuto;
	public GameObject panelTutoLvl2;
	public GameObject panelTutoRival;
	public GameObject panelTutoFuelLoose;
	public GameObject panelTutoPerturbateur;

	public SemiBackground semiBackgroundRival;

	/// <summary>
	/// True from the start of a countdown until it ends (ProchainChiffre) or the game is abandoned.
	/// While true, GoRebour and GoGameReplayCR do nothing, so a second tap cannot start a second
	/// countdown.
	/// </summary>
	private bool isInRebour = false;
	private int actualRebour = 3;
	/// <summary>
	/// Static copy of the first-launch flag taken in Awake. GoMenu checks it to clear the
	/// first-launch loading UI and go straight to the next level, and CleanPregameFirstLaunch
	/// resets it to false.
	/// </summary>
	public static bool firstTimeGoMenu = false;

	public MicroPopupHandler alertPopup;

	// Bonus tutoriel //
	public GameObject panelTutoBonus1;
	public GameObject panelTutoBonus2;
	public SemiBackground semiBackgroundTutoBonus;
	public Transform slowTarget;
	public Transform freezeTarget;
	public BarrageReward rewardNbStarReached;
	public UILabel textTutoFreeze;
	public UILabel textTutoSlow;
	public UILabel textTutoMainFreeze;

    public TweenAlpha loadingBetweenDecorChange;

    public HideHUDHandler HUDHider;

	public QuestionMarkHandler tutoLevelTypes;
	public GameObject buttonQuestionMark;

	/// <summary>
	/// White with zero alpha, written directly into the coin materials to hide them at once without
	/// a tween.
	/// </summary>
	Color transparant = new Color(1f,1f,1f,0f);

    private static GameObject _btnNext;

    /// <summary>
    /// Looked up lazily under the current decor instance and then cached in a static field. Unity
    /// objects compare equal to null once destroyed, so after the decor instance is replaced, the
    /// next read searches again.
    /// </summary>
    public static GameObject btnNext {
        get {
            if (_btnNext == null) {
                _btnNext = PartialLevelBuilder.currentDecorInstance.transform.FindChild("BandesNext/Button/Next").gameObject;
            }
            return _btnNext;
        }
    }

	// Use this for initialization
	void Awake () {
		// Done in Awake so that other scripts can use GameStatus.gameNav from their own Start.
		GameStatus.gameNav = this;
		AudioController.RegisterMusic(rebourSound);
		firstTimeGoMenu = SQ.API.Infos.firstLaunch;
	}

	void Start(){
		GameStatus.status = GameStatus.Status.Menu;
		actualRebour = 3;
	}

    /// <summary>
    /// Always forces the car position, using the decor data attached to the Next button.
    /// </summary>
    public void GoNextDecor() {
        Debug.LogWarning("==> Go Next Decor");
        DecorDataToLoad decorVarToLoad = btnNext.GetComponent<DecorDataToLoad>();
        ChangeDecor(decorVarToLoad.decorTxt, decorVarToLoad.ID, true);
    }

    public void ChangeDecor(string name, int ID, bool needToForceCarPos = false) {
        // Reads the decorID of the row with the highest numLevel, which is the farthest decor that
        // has levels. For example, if that row has decorID 2, a request for ID 3 only shows the
        // unavailable popup. Indexing [0] needs at least one row in Levels.
        int maxDecorIDReachable = DatabaseHandler.database.SelectItemFromTable("Levels", "decorID", "numLevel = (SELECT MAX(numLevel) FROM Levels)", 1)[0]["decorID"].AsInt;
        if (ID > maxDecorIDReachable) {
            FindObjectOfType<PopupWorldUnavailable>().ToggleWorldUnavailable();
        } else {
            Debug.LogWarning("==> Go To Decor : " + name + " // ID : " + ID);
            // The loading overlay fades in first. HandleOnGenerationFinished plays it in reverse
            // once the new decor is built.
            loadingBetweenDecorChange.PlayForward();
            // Every handler subscribed here removes itself when it runs, so each decor change
            // fires them only once. The car handler is added before HandleOnGenerationFinished, so
            // the car is placed before the camera is sent to it.
            if (needToForceCarPos) {
                PartialLevelBuilder.OnGenerationFinished += ForceCarPos;
            } else {
                PartialLevelBuilder.OnGenerationFinished += LogicalCarPos;
            }
            PartialLevelBuilder.OnGenerationFinished += HandleOnGenerationFinished;
            FindObjectOfType<DecorMusicHandler>().FadeOut(0f);
            // The decor swap is delayed by the overlay's fade duration.
            CoroutineHelper.ChangeDecorDelay(name, ID, loadingBetweenDecorChange.duration);
        }
    }

    private void LogicalCarPos(string decorName, int decorID) {
        // The car is placed first, so the update starts from a level of this decor.
        GameStatus.carHandler.ForcePosition(GameStatus.lastLevelHandlerReachedInCurrentDecor);
        GameStatus.carHandler.StartCoroutine(GameStatus.carHandler.UpdateCarState(0f, true));
        PartialLevelBuilder.OnGenerationFinished -= LogicalCarPos;
    }

    private void ForceCarPos(string decorName, int decorID) {
        // Puts the car on the first level of the new decor. Unlike LogicalCarPos, it does not
        // start UpdateCarState.
        GameStatus.carHandler.ForcePosition(GameStatus.levelHandlers[0]);
        PartialLevelBuilder.OnGenerationFinished -= ForceCarPos;
	}

    private void HandleOnGenerationFinished(string decorName, int decorID) {	
        // On the base decor, entering a decor that is not the last one reached jumps the view to
        // its first level. In every other case the view centres on the car.
        if (decorName != GameStatus.lastDecorNameReached && GameStatus.isOnBaseDecor) {
            DraggablePanelAdjust.TPToTarget(GameStatus.levelHandlers[0].transform);
        } else {
            DraggablePanelAdjust.GoToCar();
        }
        StarsHandler.ComputeUniverseStars();
        WallChecker.CheckWalls();
        LevelHandler.DisplayThemeNeeded();
        // Decors with an ID above 0 wire both the Next and the Prev button groups. Decor 0 wires
        // only the Next group, and does so without a null check.
        if (decorID > 0) {
            SetDecorButtons();
        } else {
            SetDecorButtonsInNode(PartialLevelBuilder.currentDecorInstance.transform.FindChild("BandesNext/Button"));
        }
        if (GameStatus.isOnBaseDecor) {
            FindObjectOfType<DecorMusicHandler>().FadeIn(0f);
        }
        // Reverses the overlay only after stars, walls, themes and buttons are updated, so the
        // rebuild stays hidden.
        loadingBetweenDecorChange.PlayReverse();
        PartialLevelBuilder.OnGenerationFinished -= HandleOnGenerationFinished;
    }

    public void SetDecorButtons() {
        Debug.LogError("-------------- SetDecorButtons --------------");
        Transform getDecorNextNode = PartialLevelBuilder.currentDecorInstance.transform.FindChild("BandesNext/Button");
        if (getDecorNextNode != null) {
            SetDecorButtonsInNode(getDecorNextNode);
        }

        Transform getDecorPrevNode = PartialLevelBuilder.currentDecorInstance.transform.FindChild("BandesPrev/Button");
        if (getDecorPrevNode != null) {
            SetDecorButtonsInNode(getDecorPrevNode);
        }
    }
    /// <summary>
    /// Each child gets an EventDelegate that calls ChangeDecor by name. Its three parameters are
    /// bound to the child's own DecorDataToLoad fields, so a click passes that child's decorTxt, ID
    /// and needToForceCarPos. Each child needs both a DecorDataToLoad and a UIEventTrigger.
    /// </summary>
    public void SetDecorButtonsInNode(Transform buttonNode) {
        foreach (Transform child in buttonNode) {
            EventDelegate onClickGoDecor = new EventDelegate();
            onClickGoDecor.Set(this, "ChangeDecor");
            DecorDataToLoad dataToLoad = child.GetComponent<DecorDataToLoad>();
            onClickGoDecor.parameters = new EventDelegate.Parameter[] {
                                                                new EventDelegate.Parameter(dataToLoad, "decorTxt"),
                                                                new EventDelegate.Parameter(dataToLoad, "ID"),
                                                                new EventDelegate.Parameter(dataToLoad, "needToForceCarPos")
                                                            };
            child.GetComponent<UIEventTrigger>().onClick.Add(onClickGoDecor);
        }
    }

    private void ActivateGameItems(bool activate) {
		for (int i = 0; i < gameItems.Length; i++){
			gameItems[i].SetActive(activate);
		}
	}

	/// <summary>
	/// Forward fades the items in, resets the coin rotation and fades every coin mesh to alpha 1
	/// over 0.75 s. Reverse does the opposite. Both the TweenAlpha and the mesh fade are needed,
	/// because the coin meshes are not covered by the UI tween.
	/// </summary>
	private void TweenGameItems(bool forward){
		foreach (GameObject item in gameItems){
			if (item.GetComponent<TweenAlpha>() != null){
				if (forward){
					item.GetComponent<TweenAlpha>().PlayForward();
				}else{
					item.GetComponent<TweenAlpha>().PlayReverse();
				}
			}
		}
		
		TweenAlpha coinTween = flipCoinGO.GetComponent<TweenAlpha>();
		if (forward){
			flipCoinGO.GetComponent<DoubleSideText>().ResetRotation();
			coinTween.PlayForward();
			MeshRenderer[] flipCoinMeshRenderer = flipCoinGO.transform.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer item in flipCoinMeshRenderer) {
				iTween.FadeTo(item.gameObject,1f,.75f);
			}

		}else{
			coinTween.PlayReverse();
			MeshRenderer[] flipCoinMeshRenderer = flipCoinGO.transform.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer item in flipCoinMeshRenderer) {
				iTween.FadeTo(item.gameObject,0f,.75f);
			}
		}
	}

	/// <summary>
	/// Snaps every alpha tween back to its start value with tweenFactor 0 and makes the coin
	/// materials transparent right away. The countdown then starts with the items invisible, ready
	/// for TweenGameItems(true).
	/// </summary>
	private void HideGameItem(){
		foreach (GameObject item in gameItems){
			if (item.GetComponent<TweenAlpha>() != null){
				TweenAlpha tAlpha = item.GetComponent<TweenAlpha>();
				tAlpha.value = tAlpha.from;
				tAlpha.tweenFactor = 0f;	
			}
		}
		
		TweenAlpha coinTween = flipCoinGO.GetComponent<TweenAlpha>();
    	coinTween.value = coinTween.from;
    	coinTween.tweenFactor = 0f;
    
    	MeshRenderer[] flipCoinMeshRenderer = flipCoinGO.transform.GetComponentsInChildren<MeshRenderer>();
    	foreach (MeshRenderer item in flipCoinMeshRenderer) {
    		item.material.SetColor("_Color", transparant);
    	}
	}

	/// <summary>
	/// Passing disableThis deactivates this GameObject. In Unity that also stops every coroutine
	/// running on it.
	/// </summary>
	private void ActivateStatItem(bool activate, bool disableThis){
		statItem.SetActive(activate);
		if (disableThis){
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Switches to play and restarts the chrono. A bonus tutorial can then appear only if the level
	/// is the one that unlocks slow or freeze, that step is not yet cleared, and the player is on
	/// the base decor.
	/// </summary>
	private void PlaySolo(){
		ActivateGameItems(true);
		TweenGameItems(true);
		GameStatus.status = GameStatus.Status.Game;
		chrono.ResetChrono();

		if (GameStatus.level.numLvl == BonusHandler.levelWhereYouUnlockSlow && !TutoHandler.TutoStepIsCleared("bonus1") && GameStatus.isOnBaseDecor) {
			// The step is cleared right away so the popup shows only once. The chrono is paused so
			// the timer does not run while the popup is open.
			panelTuto.PopChoosenPopup(panelTutoBonus1, true, 0f);
			semiBackgroundTutoBonus.SetOvers(slowTarget);
			// The hint text depends on whether the player has any slow bonus left.
			if (GameStatus.nbSlow == 0) {
				textTutoSlow.text = "PENSEZ À CHARGER VOS BONUS AVANT DE COMMENCER !";
			} else {
            	textTutoSlow.text = " NOUS VOUS OFFRONS 2 BONUS \" RALENTI       \"";
			}
			semiBackgroundTutoBonus.Appear(1.2f);
			TutoHandler.ClearStep("bonus1");
			chrono.PauseChrono();
		} else if (GameStatus.level.numLvl == BonusHandler.levelWhereYouUnlockFreeze && !TutoHandler.TutoStepIsCleared("bonus2") && GameStatus.isOnBaseDecor) {
			panelTuto.PopChoosenPopup(panelTutoBonus2, true, 0f);
			semiBackgroundTutoBonus.SetOvers(freezeTarget);
			// The same choice as for slow, based on how many freeze bonuses are left.
			if (GameStatus.nbFreeze == 0) {
				textTutoMainFreeze.text = "SAVEZ VOUS QU'IL EST\nPOSSIBLE\u0003 D'ARRÊTER LE CHRONO ?";
				textTutoFreeze.text = "PENSEZ À CHARGER VOS BONUS AVANT DE COMMENCER !";
			} else {
            	textTutoMainFreeze.text = "SAVEZ VOUS QU'IL EST\nPOSSIBLE\u0003 D'ARRÊTER LE CHRONO\nPOUR RÉPONDRE ?";
				textTutoFreeze.text = "UTILISEZ DONC UN \" FREEZE     \"";
			}
			semiBackgroundTutoBonus.Appear(1.2f);
			TutoHandler.ClearStep("bonus2");
			chrono.PauseChrono();
		}
	}

	private void StatsGlobales(){
		GameStatus.statsMode = GameStatus.StatsMode.Global;

		ActivateStatItem(true, true);
	}

	/// <summary>
	/// Moves from the pregame screen to the countdown. isInRebour is set before anything else so
	/// repeated calls are ignored.
	/// </summary>
	public void GoRebour(){
   		if (!isInRebour){
			GameStatus.isInPregame = false;
   			isInRebour = true;
   			plateauUI.SetActive(false);

			AudioController.PlayEffect(rebourSound);

			ActivateGameItems(true);
			// Items are activated but kept invisible, and are faded in only when StartGame runs
			// after the countdown.
			HideGameItem();
			actualRebour = 3;

			// A disruptor popup appears once per disruptor code, 3 s later. The codes "empty" and
			// "hide" never trigger it.
			if (GameStatus.level.perturbateur.code != "empty" && GameStatus.level.perturbateur.code != "hide" && !PerturbateurHandler.HasAlreadyEnconterThisPerturbateur(GameStatus.level.perturbateur.code)){
				panelTuto.PopChoosenPopup(panelTutoPerturbateur, false, 3f);
				PerturbateurHandler.SetThisPerturbateurToAlreadyEncounter(GameStatus.level.perturbateur.code);
			}

			ResetRebour();
			GameMode.mode = GameMode.Mode.Training;
			// If backPanel is not exactly at local y 0, it is moved down 768 world units.
			if (backPanel.transform.localPosition.y != 0f){
				backPanel.transform.Translate(new Vector3(0f,-768f,0f), Space.World);
			}
			// Only tween group 0 on menuItem runs here. Forward tweens are rewound so they replay
			// from the start, and the others play forward from where they are.
			foreach (UITweener item in menuItem.GetComponents<UITweener>()){
				if (item.tweenGroup == 0){
					if (item.direction == AnimationOrTween.Direction.Forward){
						item.ResetToBeginning();
					}
					item.PlayForward();
				}
			}

			pregameSequence.StopSequence();
			// The integer Random.Range excludes its upper bound, so any index from 0 to Count-1
			// can be picked. The list needs at least one sequence.
			lastAudioSequence = gameplaySequences[Random.Range(0, gameplaySequences.Count)];
			lastAudioSequence.LaunchSequence(0f);

	   		LaunchRebour();
	   	}
   	}

	/// <summary>
	/// Stops play music, brings back the decor music, hides the game items, restores the HUD
	/// cameras and clears the countdown guard.
	/// </summary>
	public void AbandonGame(){
		lastAudioSequence.StopSequence();
		decorMusicHandler.ReEnable();
        ActivateGameItems(false);
		TweenGameItems (false);
		HUD.SetActive(true);
		HUD.GetComponentInChildren<Camera>().enabled = true;
		HUD.GetComponentInChildren<UICamera>().enabled = true;
		isInRebour = false;
	}

	/// <summary>
	/// Quits a running game back to the plateau. Stars are recalculated for every level handler
	/// first so the map shows current values.
	/// </summary>
	public void LeaveGameDuringGameplay(){
		Debug.LogWarning("Run, You fool !!");
		Xitti.SetPage("Accueil::Accueil-Appli", "", "", "", "", "");
        TweenGameItems (false);
		ActivateGameItems(false);
		
		for (int i = 0; i < GameStatus.levelHandlers.Count; i++) {
			GameStatus.levelHandlers[i].RecalculateStars();
		}

		lastAudioSequence.StopSequence();
		decorMusicHandler.ReEnable();

		plateauUI.SetActive(true);
		// Reverses the backPanel group 1 fade that GoGameCR played forward.
		foreach (TweenAlpha item in backPanel.GetComponents<TweenAlpha>()) {
			if (item.tweenGroup == 1) {
				item.PlayReverse();
			}
		}

		HUD.SetActive(true);
		HUD.GetComponentInChildren<Camera>().enabled = true;
		HUD.GetComponentInChildren<UICamera>().enabled = true;

		// The car is only updated when the level was finished.
		if (GameStatus.level.finished) {
			StartCoroutine(GameStatus.carHandler.UpdateCarState(1f, false));
		}
	}

	/// <summary>
	/// Quits from the pregame screen. It reverses the group 3 menu slide and the group 1 backPanel
	/// fade that GoGameCR started, and reopens the HUD and the shop HUD.
	/// </summary>
	public void LeaveGameBeforeBeginning(){
		StatsHandler.nextAction = BufferStatAction.NEXT_ACTION.nextNotAuto;
		GameStatus.isInPregame = false;

		Xitti.SetPage("Accueil::Accueil-Appli", "", "", "", "", "");
		Debug.LogWarning("Run, You fool !!");
		TweenGameItems (false);
		ActivateGameItems(false);
		pregameSequence.StopSequence();
		decorMusicHandler.ReEnable();
		plateauUI.SetActive(true);
		
		foreach (TweenPosition item in menuItem.GetComponents<TweenPosition>()) {
			if (item.tweenGroup == 3) {
				item.PlayReverse();
			}
		}

		foreach (TweenAlpha item in backPanel.GetComponents<TweenAlpha>()) {
			if (item.tweenGroup == 1) {
				item.PlayReverse();
			}
		}
		HUD.SetActive(true);
        HUDHider.OpenHUD();
        HUDHider.OpenHUDShop();
		HUD.GetComponentInChildren<Camera>().enabled = true;
		HUD.GetComponentInChildren<UICamera>().enabled = true;
	}

    public void LeaveGameToBonus(ShopCategory s) {
        StartCoroutine(LeaveGameToBonus_CR(s));
    }

    /// <summary>
    /// Waits 1.5 s for the exit animations before opening the shop category.
    /// </summary>
    private IEnumerator LeaveGameToBonus_CR(ShopCategory s) {
        LeaveGameBeforeBeginning();
        yield return new WaitForSeconds(1.5f);
        ShopHandler sh = FindObjectOfType<ShopHandler>();
        sh.OpenCategory(s.category, s.originShop, s.color);
    }

	private void StopMusic(AudioSource source){
		source.Stop();
	}

	/// <summary>
	/// Checks and saves the best time, fills the results cars, then swaps the game UI for the stats
	/// UI. A stored bestTime of 0 means no time yet. For example, with a stored 4200 and a gameTime
	/// of 3900, the row is updated, newRecordTime becomes true and currentBestTime becomes 3900.
	/// With a stored 0, the time is saved but newRecordTime stays false.
	/// </summary>
	public IEnumerator GoStats(float time){
		AudioController.FadeOutMusic(gameObject, lastAudioSequence.source, 1f, 0f);
		AudioController.FadeOutMusic(gameObject, lastAudioSequence.secondSource, 1f, 0f);
		// Is Record Time or not.
		List<SQLiteAPIRow> datas = DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + SqlText(GameStatus.currentDLCHash) + "' AND version = '" + SqlText(GameStatus.level.hash) + "'", -1);
		int currentBestTime = 0;
		if (datas.Count > 0) {
			// Only the first matching row is used, and its value must parse as an integer.
			currentBestTime = int.Parse(datas[0].FindData("bestTime").dataValue.ToString());
		}

		if (currentBestTime > GamePlay.gameTime || currentBestTime == 0) {
			if (currentBestTime != 0){
				GameStatus.newRecordTime = true;
			} else {
				GameStatus.newRecordTime = false;
			}
			DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(){new SQLiteAPIData("bestTime", GamePlay.gameTime)}, "DLCHash = '" + SqlText(GameStatus.currentDLCHash) + "' AND version = '" + SqlText(GameStatus.level.hash) + "'");
			currentBestTime = GamePlay.gameTime;
		} else {
			GameStatus.newRecordTime = false;
		}

		// Results cars are loaded with LoadLastData when FB.IsLoggedIn is true and the network is
		// reachable. In any other case they are built locally from the best time.
		if (FB.IsLoggedIn && SQ.API.Infos.internetReachable) {
			Debug.LogError("Loading last data because of facebook connection, currentBestTime is :" + currentBestTime);
			statCarsHandler.LoadLastData(currentBestTime);
		} else {
			MakeUpDataStat(GameStatus.GetLevelHandler(GameStatus.level.numLvl), currentBestTime);
		}

		// The stats UI is shown only after the caller-given delay, and the game items are turned
		// off 1 s after the stats tweens start.
		yield return new WaitForSeconds(time);

		ActivateStatItem(true, false);
		TweenGameItems(false);
		menuItem.transform.Find("Fond").gameObject.SetActive(false);
		foreach (UITweener item in menuItem.GetComponents<UITweener>()){
			if (item.tweenGroup == 3){
				item.ResetToBeginning();
				item.PlayForward();
			}
		}
		foreach (UITweener item in statItem.GetComponents<UITweener>()){
			if (item.tweenGroup == 0){
				item.ResetToBeginning();
				item.PlayForward();
			}
		}

		yield return new WaitForSeconds(1f);
		ActivateGameItems(false);
	}

	/// <summary>
	/// Runs once the countdown ends: starts play, then plays menuItem tween group 1 from the
	/// beginning.
	/// </summary>
	private void StartGame () {
		PlaySolo();
		foreach (UITweener item in  menuItem.GetComponents<UITweener>()){
			if (item.tweenGroup == 1){
				item.ResetToBeginning();
				item.PlayForward();
			}
		}
	}

	/// <summary>
	/// Tears down the first-launch UI. GameObject.Find only returns active objects, so each lookup
	/// is checked and anything missing is skipped. PlayerPrefs key "backFromGame" is set to "yes"
	/// along the way.
	/// </summary>
	private void CleanPregameFirstLaunch (){
		firstTimeGoMenu = false;
		TopNonFirstTime.SetActive(true);
		TopFirstTime.SetActive(false);

		if (GameObject.Find ("UILoadingBDD/Camera/Anchor/PanelFondLoop") != null) {
			GameObject.Find ("UILoadingBDD/Camera/Anchor/PanelFondLoop").GetComponent<TweenAlpha> ().PlayReverse ();
		}

		PlayerPrefs.SetString ("backFromGame", "yes");
		if (GameObject.Find ("PanelTuto") != null) {
			GameObject.Find ("PanelTuto").SetActive (false);
		}

		if(GameObject.Find("UILoadingBDD")){
			DestroyImmediate(GameObject.Find("UILoadingBDD"));
		}
	}

	/// <summary>
	/// Leaves the results screen for the map. After the first launch it chains straight into
	/// GoGameNext(true).
	/// </summary>
	public void GoMenu(){	
		GameStatus.status = GameStatus.Status.Menu;

		scoreSequence.StopSequence();
		AudioController.PlayEffect(descenteCapotScore);
		StarsHandler.ComputeTotalStars();
		TweenGameItems (false);
		Debug.LogWarning ("GoMenu");
		if (firstTimeGoMenu) {
			Debug.LogWarning ("GoMenu firstLaunch");
			CleanPregameFirstLaunch ();
			GoGameNext (true);
		} else {
			Debug.LogWarning ("GoMenu NOT firstLaunch");
			StartCoroutine (OpenPlateau ());
			plateauUI.SetActive (true);
			GameStatus.carHandler.StartCoroutine (GameStatus.carHandler.UpdateCarState (1f, false));

            decorMusicHandler.ReEnable();

			// Plays statItem group 2, backPanel group 0 and menuItem group 4. GoGameNext plays the
			// same three groups.
			foreach (UITweener item in statItem.GetComponents<UITweener> ()) {
				if (item.tweenGroup == 2) {
					item.ResetToBeginning ();
					item.PlayForward ();
				}
			}

			foreach (TweenAlpha item in backPanel.GetComponents<TweenAlpha> ()) {
				if (item.tweenGroup == 0) {
					item.ResetToBeginning ();
					item.PlayForward ();
				}
			}

			foreach (UITweener item in menuItem.GetComponents<UITweener> ()) {
				if (item.tweenGroup == 4) {
					item.ResetToBeginning ();
					item.PlayForward ();
				}
			}
			plateauUI.transform.GetChild (0).GetComponentInChildren<Camera> ().enabled = true;
			plateauUI.transform.GetChild (0).GetComponentInChildren<UICamera> ().enabled = true;
		}
		// Runs on both branches, so stars are refreshed whichever path was taken.
		LevelHandler[] levelH = plateauUI.GetComponentsInChildren<LevelHandler> ();
		for (int i = 0; i < levelH.Length; i++) {
			levelH [i].RecalculateStars ();
		}
		// The flag is cleared before the request, so a daily reward is asked for at most once per
		// set flag.
		if (SQ.API.Infos.internetReachable && SQ.API.Network.needToCheckDailyReward) {
			SQ.API.Network.needToCheckDailyReward = false;
			SQ.API.USER.GetDailyReward ();
		}
        HUDMajValue.UpdateTxtAll();
	}

	/// <summary>
	/// The HUD comes back at once. One second later the stats panel and root2D, which GoGame turned
	/// on, are turned off.
	/// </summary>
	private IEnumerator OpenPlateau(){
		HUD.SetActive(true);
		HUD.GetComponentInChildren<Camera>().enabled = true;
		HUD.GetComponentInChildren<UICamera>().enabled = true;

		yield return new WaitForSeconds(1f);
		statItem.SetActive(false);

		Debug.Log("GameStatus.root2D : " + GameStatus.root2D.activeSelf);
		GameStatus.root2D.SetActive(false);
		Debug.Log("GameStatus.root2D : " + GameStatus.root2D.activeSelf);
	}

	private void LaunchRebour(){
		StartCoroutine(LaunchRebour_CR());
	}

	/// <summary>
	/// Waits 0.7 s, then starts the first digit step using the current actualRebour.
	/// </summary>
	private IEnumerator LaunchRebour_CR(){
		yield return new WaitForSeconds(.7f);
		StartCoroutine(ProchainChiffre(actualRebour));
		ActivateStatItem(false, false);
	}

	/// <summary>
	/// Each call waits 1 s, hides the current digit, shows the one below it and recurses while
	/// prochain is above 1. Starting from 3, digits 2, 1 and 0 appear one second apart. After 0,
	/// the guard is cleared and StartGame runs. actualRebour must equal prochain at the start, or
	/// the index runs past 0.
	/// </summary>
	private IEnumerator ProchainChiffre(int prochain){
		yield return new WaitForSeconds(1f);
		chiffres[actualRebour].GetComponent<UITexture>().alpha = 0f;
		actualRebour--;
		chiffres[actualRebour].GetComponent<UITexture>().alpha = 1f;
		if (prochain > 1){
			StartCoroutine(ProchainChiffre(prochain - 1));
		}else{
			isInRebour = false;
			StartGame();
		}
	}

	private void ChangeGameStatus(){
		GameStatus.status = GameStatus.Status.Game;
		chrono.ResetChrono();
	}

	/// <summary>
	/// Returns the back panel, chrono, countdown digits and stats panel to their starting state.
	/// </summary>
	public void ResetAll(){
		Debug.Log("Resetting");
		backPanel.GetComponent<UITweener>().ResetToBeginning();
		// Uses Mathf.Approximately to compare the back panel's y with 0, so a tiny offset does not
		// trigger the 768-unit move.
		if (!Mathf.Approximately(backPanel.transform.localPosition.y, 0f)){
			backPanel.transform.Translate(new Vector3(0f,-768f,0f), Space.World);
		}
		chrono.ResetChrono();
		actualRebour = 3;
		ResetRebour();
		ActivateStatItem(false, false);
	}

	/// <summary>
	/// Shows only digit 3, the starting value of actualRebour.
	/// </summary>
	public void ResetRebour(){
		for (int i = 0; i < chiffres.Length; i++){
			UITexture tex = chiffres[i].GetComponent<UITexture>();
			if (i != 3){
				tex.alpha = 0f;
			}else{
				tex.alpha =  1f;
			}
		}
	}

	/// <summary>
	/// Opens the pregame screen from the map. menuItem is turned off here and on again in GoGameCR
	/// after the fades. isInPregame stays true until GoRebour or LeaveGameBeforeBeginning clears
	/// it.
	/// </summary>
	public void GoGame(){
		Debug.LogWarning("GO GAME");
        decorMusicHandler.DisableMusics();

		GameStatus.root2D.SetActive (true);
		menuItem.SetActive(false);
		StartCoroutine(GoGameCR ());
		StatsHandler.nextAction = BufferStatAction.NEXT_ACTION.none;

        HUDHider.HideHUD();
        HUDHider.HideHUDShop();

		GameStatus.isInPregame = true;
		pregameSequence.LaunchSequence(1f);

		StartCoroutine(RenderBackPanel());
    }

	/// <summary>
	/// The waits use Time.realtimeSinceStartup, which Time.timeScale does not affect. The pregame
	/// animation therefore still advances if the game clock is slowed or stopped.
	/// </summary>
	public IEnumerator GoGameCR (){
		Debug.Log("STARTING GO GAME CR");
		foreach (TweenAlpha ta in backPanel.GetComponents<TweenAlpha> ()) {
			if (ta.tweenGroup == 1) {
				if (ta.direction == AnimationOrTween.Direction.Forward){
					ta.ResetToBeginning ();
				}
				ta.PlayForward ();
			}
		}

		if (GameStatus.level.typeLevel != Level.TypeLevel.None) {
			buttonQuestionMark.SetActive(true);
		} else {
			buttonQuestionMark.SetActive(false);
		}

        float time = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - time < 1f) yield return null;

        Debug.Log("GO GAME CR AFTER ALPHA TWEEN");

		menuItem.transform.Find("Fond").gameObject.SetActive(true);
		
		foreach (UITweener ta in statItem.GetComponents<UITweener>()){
			if (ta.tweenGroup == 1){
				ta.ResetToBeginning();
				ta.PlayForward();
			}
		}
		
		menuItem.SetActive(true);

		// The rival tutorial is shown once, on level 4 of the base decor, and only if the rival is
		// going to race.
		if (GameStatus.level.numLvl == 4 && !TutoHandler.TutoStepIsCleared("rival") && pregameCarsHandler.rivalScript.needToRun && GameStatus.isOnBaseDecor) {
			panelTuto.PopChoosenPopup(panelTutoRival, true, 0f);
			semiBackgroundRival.Appear(1.5f);
			TutoHandler.ClearStep("rival");
		}

		Debug.Log("Tweening in Menu Items");
		// Every group 3 tween resets the digits and is waited on one after another.
		// Reverse-direction tweens are forced to their from value through a cast, so every group 3
		// tween of that kind must be a TweenPosition.
		foreach (UITweener ta in menuItem.GetComponents<UITweener>()){
			if (ta.tweenGroup == 3){
				actualRebour = 3;
				ResetRebour();

				if (ta.direction == AnimationOrTween.Direction.Forward) {
					ta.ResetToBeginning();
				} else {
					(ta as TweenPosition).value = (ta as TweenPosition).from;
					(ta as TweenPosition).tweenFactor = 0f;
				}

				ta.PlayForward();

				time = Time.realtimeSinceStartup;
        		while (Time.realtimeSinceStartup - time < ta.duration) yield return null;

        		Debug.Log("FIN ATTENTE TWEEN MENU ITEMS");
			}
		}

		// DLCWindow.canOpenWindow is set to true only after the pregame animations have finished.
		DLCWindow.canOpenWindow = true;

		// Type de niveau
		if (GameStatus.level.typeLevel != Level.TypeLevel.None) {
			// Each level type shows its explanation until a PlayerPrefs key for that type exists.
			// This method only reads those keys.
			switch (GameStatus.level.typeLevel) {
    			case Level.TypeLevel.Endurance: 
        			if (!PlayerPrefs.HasKey("tutoTypeLevel_endurance")) {
        				tutoLevelTypes.DisplayExplanation();
        			}
        			break;
    			case Level.TypeLevel.Vitesse:
        			if (!PlayerPrefs.HasKey("tutoTypeLevel_vitesse")) {
        				tutoLevelTypes.DisplayExplanation();
        			}
        			break;
    			case Level.TypeLevel.Zero:
        			if (!PlayerPrefs.HasKey("tutoTypeLevel_zero")) {
        				tutoLevelTypes.DisplayExplanation();
        			}
        			break;
    			case Level.TypeLevel.Challenge:
        			if (!PlayerPrefs.HasKey("tutoTypeLevel_challenge")) {
        				tutoLevelTypes.DisplayExplanation();
        			}
        			break;
			}
		}
		// The pregame cars are started last, once the screen is in place.
		pregameCarsHandler.Launch();
	}

	public void GoGameReplay(){
		StartCoroutine(GoGameReplayCR());
	}

	/// <summary>
	/// Returns an empty string for null and doubles every single quote, so the value stays inside
	/// its quoted SQL literal. For example, a'b becomes a''b.
	/// </summary>
	private static string SqlText(object value){
		return value == null ? string.Empty : value.ToString().Replace("'", "''");
	}

	/// <summary>
	/// A time of 0 means the stored best time for this DLC and level number is read instead. That
	/// path needs at least one row with an integer bestTime.
	/// </summary>
	public void MakeUpDataPregame(LevelHandler levelH, int time = 0){
		if (time != 0) {
			pregameCarsHandler.MakeUpData (levelH, time);
		} else {
			pregameCarsHandler.MakeUpData(levelH, int.Parse(DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + SqlText(GameStatus.currentDLCHash) + "' AND numLevel = '" + levelH.numLvl + "'", -1)[0].FindData("bestTime").dataValue.ToString()));
		}
	}

	public void MakeUpDataStat(LevelHandler levelH, int time = 0){
		if (time != 0) {
			statCarsHandler.MakeUpData (levelH, time);
		} else {
			statCarsHandler.MakeUpData(levelH, int.Parse(DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + SqlText(GameStatus.currentDLCHash) + "' AND numLevel = '" + levelH.numLvl + "'", -1)[0].FindData("bestTime").dataValue.ToString()));		
		}
	}

	/// <summary>
	/// Replays the same level from the results screen. firstLaunch is stored as 1 first, and the
	/// isInRebour guard blocks a replay that is already starting.
	/// </summary>
	public IEnumerator GoGameReplayCR(){
		if (SQ.API.Infos.firstLaunch){
			PlayerPrefs.SetInt("firstLaunch", 1);
		}
		if (!isInRebour){
			isInRebour = true;
			scoreSequence.StopSequence();
			ActivateGameItems(true);
			actualRebour = 3;
			TweenGameItems(false);
			ResetRebour();

			// statItem is attached to menuItem while group 0 tweens run so that it moves with it,
			// then put back under its previous parent.
			Transform prevParent = statItem.transform.parent;
			statItem.transform.parent = menuItem.transform;
			foreach (UITweener ta in menuItem.GetComponents<UITweener>()){
				if (ta.tweenGroup == 0){
					ta.ResetToBeginning();
					ta.PlayForward();
					// Each wait is 0.25 s shorter than the tween, so the following step starts
					// just before the tween ends.
					yield return new WaitForSeconds(ta.duration - .25f);
				}
			}
			
			statItem.transform.parent = prevParent;
			AudioController.PlayEffect(rebourSound);
			AudioController.PlayEffect(doubleWoosh);

			lastAudioSequence = gameplaySequences[Random.Range(0, gameplaySequences.Count)];
			lastAudioSequence.LaunchSequence(0f);

			LaunchRebour();

			StartCoroutine(RenderBackPanel());
		}
	}

	/// <summary>
	/// Two seconds after the call, the woosh plays and the background panel and its Fond child
	/// appear.
	/// </summary>
	private IEnumerator RenderBackPanel(){
		yield return new WaitForSeconds(2f);
		AudioController.PlayEffect(simpleWoosh);

		menuItem.transform.Find("Fond").gameObject.SetActive(true);
		backPanel.SetActive(true);
	}

	/// <summary>
	/// Advances to the level numbered one above the current one. The scan keeps the last match, and
	/// if there is none the current level stays but the UI still returns to the map.
	/// </summary>
	public void GoGameNext(bool autoLaunch = true){
		// Going on from a level's results ends the first launch, as a replay does (GoGameReplayCR).
		PlayerPrefs.SetInt("firstLaunch", 1);
		scoreSequence.StopSequence();
		AudioController.PlayEffect(descenteCapotScore);
		Debug.LogWarning("GO GAME NEXT");
		GameStatus.status = GameStatus.Status.Menu;
		int numNext = GameStatus.level.numLvl;

		TweenGameItems(false);

		numNext++;
		Level lvlChanged = null;
		for (int i = 0; i < GameStatus.levels.Count; i++) {
			if (GameStatus.levels[i].numLvl == numNext){
				lvlChanged = GameStatus.levels[i];
			}
		}
		
		Debug.LogWarning("Go Game Next => 1");
		if (lvlChanged != null){
			GameStatus.level = lvlChanged;
			// The branches are exclusive and each ends in an UpdateCarState call. In order, they
			// cover the level 2 tutorial, the level 8 fuel tutorial, the review request, the star
			// reward and then the plain update.
			if (GameStatus.level.numLvl == 2 && !TutoHandler.TutoStepIsCleared("firstLevel") && GameStatus.isOnBaseDecor) {
				Debug.LogError("Popup lvl 2");
				Debug.LogWarning("Go Game Next => 2");
				panelTuto.PopChoosenPopup(panelTutoLvl2, true, 0f);
				TutoHandler.ClearStep("firstLevel");
				StartCoroutine(GameStatus.carHandler.UpdateCarState(1f, false));
			} else if (GameStatus.level.numLvl == 8 && !TutoHandler.TutoStepIsCleared("fuel") && GameStatus.isOnBaseDecor) {
				TutoHandler.ClearStep("fuel");
				alertPopup.PopChoosenPopup(panelTutoFuelLoose, true, 0f);
				panelTutoFuelLoose.GetComponent<TutoFuelLoose>().DisplayTuto();
				StartCoroutine(GameStatus.carHandler.UpdateCarState(1f, false));
			} else if (GameStatus.level.numLvl % 21 == 0 && !TutoHandler.TutoStepIsCleared("review") && GameStatus.isOnBaseDecor) {
				TutoHandler.ClearStep("review");
				ReviewAsker.AskSTATIC();
				StartCoroutine(GameStatus.carHandler.UpdateCarState(1f, false));
			} else if (StarsHandler.currentUniverseStars >= StarsHandler.nbStarsUniverseTarget) {
				rewardNbStarReached.StartRewardAnimation(GameStatus.lastStepReached);
				StartCoroutine(GameStatus.carHandler.UpdateCarState(1f, false, true));
			} else if (!autoLaunch) {
				StartCoroutine(GameStatus.carHandler.UpdateCarState(1f, false));
			} else {
				StartCoroutine(GameStatus.carHandler.UpdateCarState(1f, false, true));
			}
		}

		Debug.LogWarning("Go Game Next => 3");
		menuItem.transform.Find("Fond").gameObject.SetActive(false);
		Debug.LogWarning(menuItem.transform.Find("Fond").gameObject.activeInHierarchy);
		foreach (UITweener item in statItem.GetComponents<UITweener>()){
			if (item.tweenGroup == 2){
				item.ResetToBeginning();
				item.PlayForward();
			}
		}
		foreach (UITweener item in menuItem.GetComponents<UITweener>()){
			if (item.tweenGroup == 4){
				item.ResetToBeginning();
				item.PlayForward();
			}
		}

		Debug.LogWarning("Go Game Next => 4");
		StartCoroutine(OpenPlateau ());
		Debug.LogWarning("plateauUI : " + plateauUI.activeSelf);
		plateauUI.SetActive(true);
		Debug.LogWarning("plateauUI : " + plateauUI.activeSelf);

        decorMusicHandler.ReEnable();

		TweenAlpha[] twAlpha = backPanel.GetComponents<TweenAlpha>();
		Debug.LogWarning("Go Game Next => 5");
		foreach (TweenAlpha item in twAlpha){
			if (item.tweenGroup == 0){
				item.ResetToBeginning();
				item.PlayForward();
			}
		}

		LevelHandler[] levelH = plateauUI.GetComponentsInChildren<LevelHandler>();
		for (int j = 0; j < levelH.Length; j++) {
			levelH[j].RecalculateStars();
		}

		HUDMajValue.UpdateTxtAll();

		// The plateau's first child holds the camera that must be turned back on for the map to
		// render and take input.
		plateauUI.transform.GetChild(0).GetComponentInChildren<Camera>().enabled = true;
		plateauUI.transform.GetChild(0).GetComponentInChildren<UICamera>().enabled = true;
		
		HUD.SetActive(true);
		HUD.transform.GetComponentInChildren<Camera>().enabled = true;
		HUD.transform.GetComponentInChildren<UICamera>().enabled = true;

		Debug.LogWarning("Go Game Next => 6");
	}

	public void DisableCollider(Collider col){
		col.enabled = false;
	}
}
