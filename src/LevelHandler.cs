/*
 * Drives one level button on the level map. SetLevel takes a Level, a stored star count and an
 * unlock flag. It spawns star sprites beside the button and hands them to pushedHandler for the
 * press animation. It also styles the button, the theme stickers and the category ribbon.
 * RecalculateStars rebuilds the stars and the lock look from the Levels table rows whose version
 * equals the level hash, and Unlock writes the unlocked state back to that table. LoadLevel starts
 * a coroutine that waits for the car, publishes the level into GameStatus and then shows ranking
 * or pregame data and the login or fuel popups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelHandler : MonoBehaviour {

	public int idTheme;
	public int numLvl = -1;
	public Score score;
	Level level;
	public GameObject star;
	public GameObject sticker;
	public GameObject reflet;
	public UISprite refletSprite;
	public UISprite stickerThemeTop;
	public UILabel labelThemeTop;
	public UISprite stickerThemeBot;
	public UILabel labelThemeBot;
	public GameObject ring;
	bool isLoading;
	/// <summary>
	/// Static, so it is shared by every level button.
	/// </summary>
	public static bool isBlockedAtWall = false;
	
	List<GameObject> listStars = new List<GameObject>();
	
	/// <summary>
	/// Sprite names for the reflet child in the unlocked and locked states.
	/// </summary>
	string ENABLED_SPRITE = "BOUTON NORMAL LEVE";
	string DISABLED_SPRITE = "BOUTON GRIS ENFONCE";
	public float entryAngle;
	public float exitAngle;
	
	public Transform stickers;
	public UILabel labelLevel;
	public PushedHandler pushedHandler;

	public UISprite ruban;
	
	/// <summary>
	/// Reads the unlock state from the BoxCollider, which SetLevel, RecalculateStars and Unlock
	/// enable or disable to match the lock state.
	/// </summary>
	public bool isUnlocked {
		get {
			return GetComponent<BoxCollider>().enabled;
		}
		set {
		} 
	}

	/// <summary>
	/// Falls back to the grandparent and parent when these references were not set in the
	/// inspector.
	/// </summary>
	void Start () {
		if(!stickers) {
			stickers = transform.parent.parent;
		}
		if(!sticker) {
			sticker = transform.parent.gameObject;
		}
	}
	
	/// <summary>
	/// Returns null until SetLevel has run.
	/// </summary>
	public Level GetLevel() {
		return this.level;
	}
	
	public void SetLevel(Level level, int BDDstars, bool unlocked) {

		GameObject tmpChild;
		UISprite tmpSprite;
		UIWidget tmpWidget;
		Vector3 localPosition;

		this.level = level;
		
		this.idTheme = this.level.theme.id;
		this.numLvl = this.level.numLvl;
		this.score = this.level.score;
		
		BoxCollider boxCollider = GetComponent<BoxCollider>();

		pushedHandler.ResetStarsList();

		// Only 1, 2 or 3 become a star count; 0, negative or larger stored values give no stars.
		int stars = 0;
		if(BDDstars == 1 && stars < 1) {
			stars = 1;
		} else if (BDDstars == 2 && stars < 2) {
			stars = 2;
		} else if (BDDstars == 3 && stars < 3) {
			stars = 3;
		}
		// The list is replaced rather than cleared here, so the star objects made by earlier calls
		// are not destroyed.
		listStars = new List<GameObject>();
		for(int i = 0; i < stars; i++) {
			tmpChild = NGUITools.AddChild(this.transform.parent.gameObject, star);

			listStars.Add(tmpChild);

			tmpSprite = tmpChild.GetComponent<UISprite>();
			tmpWidget = tmpChild.GetComponent<UIWidget>();
			tmpChild.transform.localPosition = Vector3.zero;
			tmpSprite.MakePixelPerfect();
			localPosition = tmpChild.transform.localPosition;
			localPosition.y = this.reflet.transform.localPosition.y + 265;
			// Stars are spaced by 45% of the widget width, starting one step left of centre: with
			// width 40 the step is 18, so three stars sit at -18, 0 and 18.
			localPosition.x = ring.transform.localPosition.x  + this.reflet.transform.localPosition.x - tmpWidget.width * 45 / 100 + (tmpWidget.width * 45 / 100 * i);
			tmpChild.transform.localPosition = localPosition;
			tmpSprite.depth = 99;
		}

		pushedHandler.PopulateStars(listStars);
		
		if(unlocked) {
			this.collider.enabled = true;
			// Only the button matching GameStatus.biggestLevelInCurrentDLC replays its fade-in
			// over 0.5 s; every other tween is snapped to its start value and stopped.
			foreach(TweenAlpha tmpTween in this.transform.parent.GetComponentsInChildren<TweenAlpha>()) {
				if(GameStatus.biggestLevelInCurrentDLC == this.level.numLvl) {
					tmpTween.duration = 0.5f;
					tmpTween.ResetToBeginning();
					tmpTween.PlayForward();
				} else {
					tmpTween.Sample(0f, true);
					tmpTween.enabled = false;
				}
			}
			// Asks the grandparent UIPanel to rebuild so the changed collider and sprites take
			// effect.
			transform.parent.parent.GetComponent<UIPanel>().Refresh();
			transform.parent.parent.GetComponent<UIPanel>().SetDirty();
			this.reflet.GetComponent<UISprite>().spriteName = ENABLED_SPRITE;
			pushedHandler.ReleaseShadow();
			labelLevel.alpha = 1f;
		} else {
			this.collider.enabled = false;
			labelLevel.alpha = 0.5f;
			this.reflet.GetComponent<UISprite>().spriteName = DISABLED_SPRITE;
			pushedHandler.Disable();
			foreach(TweenAlpha tmpTween in this.transform.parent.GetComponentsInChildren<TweenAlpha>()) {
				tmpTween.Sample(0f, true);
				tmpTween.enabled = false;
			}
		}

		// Both theme stickers widen by 15 per character of the longer of the two choices: "Oui"
		// and "Non" add 45.
		int offset = this.level.theme.choix[0].Length;
		offset = this.level.theme.choix[1].Length > offset ? this.level.theme.choix[1].Length : offset;
		this.stickerThemeTop.width += offset * 15;
		this.stickerThemeBot.width += offset * 15 ;
		this.labelThemeTop.text = this.level.theme.choix[0].ToUpper();
		this.labelThemeBot.text = this.level.theme.choix[1].ToUpper();
		// Theme stickers start hidden; DisplayThemeNeeded shows them later.
		DisplayTheme(false);

		switch (level.typeLevel){
		case Level.TypeLevel.Vitesse:
			ruban.gameObject.SetActive(true);
			ruban.spriteName = "RUBAN VITESSE";
			break;
		case Level.TypeLevel.Challenge:
			ruban.gameObject.SetActive(true);
			ruban.spriteName = "RUBAN CHALLENGE";
			break;
		case Level.TypeLevel.Endurance:
			ruban.gameObject.SetActive(true);
			ruban.spriteName = "RUBAN ENDURANCE";
			break;
		case Level.TypeLevel.Zero:
			ruban.gameObject.SetActive(true);
			ruban.spriteName = "RUBAN ZERO FAUTE";
			break;
		default:
			ruban.gameObject.SetActive(false);
			break;
		}
	}
	/// <summary>
	/// Pairs GameStatus.levelHandlers and GameStatus.levels by index and shows a handler's theme
	/// once its level's decor is at or before lastDecorReached.
	/// </summary>
	public static void DisplayThemeNeeded(){
		for (int i=0; i<GameStatus.levelHandlers.Count; i++)
			GameStatus.levelHandlers[i].DisplayTheme(GameStatus.levels[i].decorID<=GameStatus.lastDecorReached);
	}
	public void DisplayTheme(bool really=true){
		stickerThemeBot.gameObject.SetActive(really);
		stickerThemeTop.gameObject.SetActive(really);
	}
	
	public void VisualStayUnlock() {
	}
	
	public void VisualBlinkUnlock() {
	}

	public static void RecalculateAllStars() {
		for(int i = 0; i < GameStatus.levelHandlers.Count; i++) {
			GameStatus.levelHandlers[i].RecalculateStars();
		}
	}

	/// <summary>
	/// Runs GameStatus.FetchBiggestLevel first so the fade-in check compares against the current
	/// highest level.
	/// </summary>
	public void RecalculateStars() {
		GameStatus.FetchBiggestLevel();
		bool active = transform.parent.gameObject.activeSelf;
		// Activates the parent for the duration, because GetComponentsInChildren without
		// includeInactive skips inactive objects; the previous state is restored at the end.
		transform.parent.gameObject.SetActive(true);
		// The level hash is matched against the version column, with quotes escaped by EscapeSql.
		List<SQLiteAPIRow> rows = DatabaseHandler.database.SelectItemFromTable("Levels", "stars, unlocked,version", "version = '" + EscapeSql(level.hash) + "'", -1);
		int stars = 0;
		// Keeps the highest value in 1 to 3 across the rows: rows holding 3 then 1 still give 3.
		for(int i = 0; i < rows.Count; i++) {
			if(rows[i].FindData("stars").dataValue != null) {
				int starsDB = (int)rows[i].FindData("stars").dataValue;
				if(starsDB == 1 && stars < 1) {
					stars = 1;
				} else if (starsDB == 2 && stars < 2) {
					stars = 2;
				} else if (starsDB == 3 && stars < 3) {
					stars = 3;
				}
			}
		}
		GameObject tmpChild;
		UISprite tmpSprite;
		UIWidget tmpWidget;
		Vector3 localPosition;

		BoxCollider boxCollider = GetComponent<BoxCollider>();

		// Star objects are destroyed and rebuilt only when the count changed.
		if(stars != listStars.Count) {
			foreach(GameObject tmp in listStars) {
				Destroy(tmp);
			}

			listStars.Clear();
			listStars = new List<GameObject>();

			pushedHandler.ResetStarsList();

			for(int i = 0; i < stars; i++) {
				tmpChild = NGUITools.AddChild(this.transform.parent.gameObject, star);

				listStars.Add(tmpChild);

				tmpSprite = tmpChild.GetComponent<UISprite>();
				tmpWidget = tmpChild.GetComponent<UIWidget>();
				tmpSprite.depth = 15;
				tmpChild.transform.localPosition = Vector3.zero;
				tmpSprite.MakePixelPerfect();
				localPosition = tmpChild.transform.localPosition;
				localPosition.y = this.reflet.transform.localPosition.y + 265;
				localPosition.x = this.ring.transform.localPosition.x + this.reflet.transform.localPosition.x - tmpWidget.width * 45 / 100 + (tmpWidget.width * 45 / 100 * i);
				tmpChild.transform.localPosition = localPosition;
				tmpSprite.depth = 99;
			}
		}

		pushedHandler.PopulateStars(listStars);
		
		// The lock look changes only when a row was found; with no rows the button keeps its
		// current state.
		if(rows.Count > 0) {
			
			SQLiteAPIRow row = rows[0];
			// Unlocked is stored as text, so only the exact string "true" counts as unlocked.
			string unlocked = row.FindData("unlocked").dataValue.ToString();
			
			if(unlocked == "true") {
				foreach(TweenAlpha tmpTween in transform.parent.GetComponentsInChildren<TweenAlpha>()) {
					if(GameStatus.biggestLevelInCurrentDLC == this.level.numLvl) {
						tmpTween.duration = 0.5f;
						tmpTween.ResetToBeginning();
						tmpTween.PlayForward();
					} else {
						tmpTween.Sample(0f, true);
						tmpTween.enabled = false;
					}
				}
				this.collider.enabled = true;
				refletSprite.spriteName = ENABLED_SPRITE;
				pushedHandler.ReleaseShadow();
				labelLevel.alpha = 1f;
			} else {
				foreach(TweenAlpha tmpTween in transform.parent.GetComponentsInChildren<TweenAlpha>()) {
					tmpTween.Sample(0f, true);
					tmpTween.enabled = false;
				}
				this.collider.enabled = false;
				refletSprite.spriteName = DISABLED_SPRITE;
				pushedHandler.Disable();
				labelLevel.alpha = 0.5f;
			}
		}

		
		transform.parent.gameObject.SetActive(active);
	}

	IEnumerator LoadLevel_CR() {
		Debug.Log("Entering LoadLevel_CR");

		// Runs only when no load is in progress and the car is not set to load after moving;
		// otherwise it re-allows the DLC window and does nothing more.
		if(!isLoading && !CarHandler.willLoadAfterMove) {
			DLCWindow.canOpenWindow = false;
			Debug.Log("Load Level As Really Started");

			HideBonusIfNotUnlock.CheckAll();
			isLoading = true;
			
			// Waits until the car has stopped moving before touching GameStatus.
			yield return StartCoroutine(Preload_CR());

			if(numLvl > -1) {

				Debug.Log("Load Level : " + numLvl);

				GameStatus.level = null; //On remet le level à null pour enlever tout reste de la fois d'avant
				GameStatus.level = level;
				GameStatus.level.finished = false;
				GameStatus.nbQuestions = level.nbQuestions;

				ScoreNeededDisplayer.Maj(GameStatus.level);

				// When logged in and online, the friends ranking is requested for the level hash;
				// otherwise pregame data is built from the handler at index idInDecor.
				if (FB.IsLoggedIn && SQ.API.Infos.internetReachable) {
					SQ.API.GAME.GetFriendsRanking(level.hash);
				} else {
					GameNavigation gameNav = GameStatus.root2D.GetComponent<GameNavigation>();
					gameNav.MakeUpDataPregame(GameStatus.levelHandlers[level.idInDecor], 0);
				}

				GameObject UIPopup = GameObject.FindGameObjectWithTag( "UIPopup" );
				PopupHandler popupHandler =  UIPopup.GetComponent<PopupHandler>();
				// The login prompt only applies from level 4 on when online and logged out: after
				// each prompt the counter restarts at 0 and counts up once per open, so the prompt
				// returns on the fifth open, while opens in between show the fuel check instead.
				if (!FB.IsLoggedIn && SQ.API.Infos.internetReachable && numLvl >= 4) {
					if (PlayerPrefs.HasKey("levelOpenSinceConnectionAsk")) {
						if (!FB.IsLoggedIn && PlayerPrefs.GetInt("levelOpenSinceConnectionAsk")>=4) {
							PlayerPrefs.SetInt("levelOpenSinceConnectionAsk",0);
							Debug.LogWarning("POPUP CONNEC");
							if(popupHandler.inputInterceptor != null) {
								popupHandler.inputInterceptor.enabled = true;
							}
							LoginHandler.ResetLoginPopup();
							popupHandler.PopChoosenPopup(popupHandler.panelLogin);
							SpriteAnimationHandler[] animations = popupHandler.GetComponentsInChildren<SpriteAnimationHandler>();
							foreach(SpriteAnimationHandler animationHandler in animations) {
								animationHandler.PlayAnim();
							}
						} else {
							PlayerPrefs.SetInt("levelOpenSinceConnectionAsk",PlayerPrefs.GetInt("levelOpenSinceConnectionAsk")+1);
							popupHandler.CheckFuelPopUp();
						}
					}
					else if (!FB.IsLoggedIn) {
						PlayerPrefs.SetInt("levelOpenSinceConnectionAsk",0);
						popupHandler.PopChoosenPopup(popupHandler.panelLogin);
						SpriteAnimationHandler[] animations = popupHandler.GetComponentsInChildren<SpriteAnimationHandler>();
						foreach(SpriteAnimationHandler animationHandler in animations) {
							animationHandler.PlayAnim();
						}
					} else {
						PlayerPrefs.SetInt("levelOpenSinceConnectionAsk",0);
					}
				}
				else {
					popupHandler.CheckFuelPopUp();
				}
			}
			// isLoading stays set for 0.4 s more, so repeated taps during that window are ignored.
			yield return new WaitForSeconds(0.4f);
			Debug.Log ("Turning level loading to false");
			isLoading = false;
		} else {
			DLCWindow.canOpenWindow = true;
		}
	}

	/// <summary>
	/// Yields once per frame while CarHandler.isMoving is set.
	/// </summary>
	IEnumerator Preload_CR() {

		while(CarHandler.isMoving) {
			yield return null;
		}


	}


	public void LoadLevel() {
		StartCoroutine(LoadLevel_CR());
	}
	
	/// <summary>
	/// Sends StartGame to the InitGame object, then one second later turns off this hierarchy's
	/// Camera and UICamera.
	/// </summary>
	void ChangeCamera(){
		GameObject initGame = GameObject.Find("InitGame");
		initGame.SendMessage("StartGame", SendMessageOptions.DontRequireReceiver);
		StartCoroutine(DisableCam());
	}
	
	IEnumerator DisableCam(){
		yield return new WaitForSeconds(1);
		transform.root.GetComponentInChildren<Camera>().enabled=false;
		transform.root.GetComponentInChildren<UICamera>().enabled=false;
	}
	
	/// <summary>
	/// Marks the row unlocked and also resets its stored stars to 0. The car-state coroutine runs
	/// on the car handler, so it outlives this button. The recalculate option refreshes the biggest
	/// level and then this button's stars.
	/// </summary>
	public void Unlock(bool recalculate = false, bool andLoad = false, bool updateCarState = true) {
		DatabaseHandler.database.UpdateTable(
			"Levels",
			new List<SQLiteAPIData>() {
				new SQLiteAPIData("unlocked","true"),
				new SQLiteAPIData("stars",0)
			},
			"version = '" + EscapeSql(this.level.hash) + "'");
		Debug.LogWarning("Unlocking level " + numLvl);
		GameStatus.level = level;
		this.collider.enabled = true;
		transform.parent.parent.GetComponent<UIPanel>().Refresh();
		transform.parent.parent.GetComponent<UIPanel>().SetDirty();
		if(updateCarState) {
			GameStatus.carHandler.StartCoroutine(GameStatus.carHandler.UpdateCarState(1f, false, andLoad));
		}
		if(recalculate) {
			GameStatus.FetchBiggestLevel();
			this.RecalculateStars();
		}
	}

	/// <summary>
	/// Doubles single quotes so the hash fits in a quoted SQL string: "a'b" becomes "a''b". Null is
	/// passed through.
	/// </summary>
	static string EscapeSql(string value) {
		return value == null ? value : value.Replace("'", "''");
	}
}
