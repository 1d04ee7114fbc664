/*
 * Runs the game's startup. Start shows the logo, checks the network, and then either shows the
 * server alert or plays the opening tween. After that, CreateDB_CR, InitFB_CR and Init_CR run in
 * turn: they prepare the local SQLite database, log in or register an anonymous user, request
 * level data, load the main scene additively and hand over to AfterLoad_CR, which flushes queued
 * data and reveals the board or the first-launch menu. Level data raised through SQ.API.GAME
 * events is merged into the Levels, Themes, Wall, Questions and Perturbateurs tables by
 * UpdateDatasInBDD, which reports completion through the static LDUpdated flag and the
 * OnUpateLDFinished event. The coroutines and callbacks never call each other directly at these
 * points; instead they hand off through the flags levelLoaded, LDUpdated, BDDUpdated and
 * canContinue, so each flag has exactly one side that sets it and one loop that waits on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Facebook;
using LitJson;
using UnityEngine;
using ChartboostSDK;

/// <summary>
/// A single component holds both the inspector references of the loading screen and every coroutine
/// of the launch, so its instance fields are shared state between those coroutines and the event
/// and ad callbacks.
/// </summary>
public class GeneralLoading : MonoBehaviour
{
    public AudioSource loadingMusic;
    public AudioClip doubleCapotSound;
    public AudioClip simpleCapotSound;
    /// <summary>
    /// Rough progress of the API phase: Init_CR sets it to 0, 0.5, 0.7 and 1 at fixed points, and
    /// adds 0.0005 per frame while it waits on BDDUpdated.
    /// </summary>
    public float APILoadProgress;
    /// <summary>
    /// Name of the scene that LoadScene loads additively once the API phase is over.
    /// </summary>
    public string levelName = "SpeedQuizzMain_1024";
    public TweenAlpha alphaLogo;
    public GameObject panelRoot;
    /// <summary>
    /// Handle of the additive scene load; LoadScene raises its priority and then yields on it.
    /// </summary>
    public AsyncOperation async;
    public LoginHandler loginHandler;
    /// <summary>
    /// LoadScene replaces this with the object named PlateauRoot found after the additive load, so
    /// the inspector value only matters until then; Init_CR and AfterLoad_CR both use the replaced
    /// object.
    /// </summary>
    public GameObject plateauRoot;
    public MainDatabase mainDatabase;
    /// <summary>
    /// Set only at the end of LoadScene; UpdateDatasInBDD loops on it, so no database merge starts
    /// before the main scene exists.
    /// </summary>
    public bool levelLoaded = false;
    /// <summary>
    /// Gate for Init_CR after PubPop: PubPop clears it and an ad callback sets it back, or PubPop
    /// sets it back itself when no ad is due.
    /// </summary>
    bool canContinue = true;
    /// <summary>
    /// Set by MajPlayerLocalBDD; Init_CR waits on it only when a level-data update was requested.
    /// </summary>
    private bool BDDUpdated = false;
    /// <summary>
    /// Set true by interstitialDidLoadAdEvent and false by interstitialDidExpireEvent.
    /// </summary>
    private bool MoPubAdLoaded;
    /// <summary>
    /// Starting fuel and gold. They are written to GameStatus, and to the new Players row, when no
    /// local user exists.
    /// </summary>
    private int initialFuel = 10;
    private int initialFuelCapacity = 10;
    private int initialGold = 100;
    public MicroPopupHandler alertPopupHandler;
    public GameObject alertPanel;
    public UILabel textAlert;
    public MicroPopupHandler popUpHandler;
    /// <summary>
    /// Popup shown when InitFB_CR times out; after that stop, ReInitFB and SkipInitFB are the
    /// public ways to go on.
    /// </summary>
    public GameObject fbFailPanel;
    List<Level> listLevel = new List<Level>();
    /// <summary>
    /// Both pools are handed to GameStatus in Start, after the half-second pause.
    /// </summary>
    public List<GameObject> levelPool;
    public List<GameObject> wallPool;

    /// <summary>
    /// Widget whose width tween and child label show sync and update progress; UpdateDatasInBDD
    /// skips every label step when this is null.
    /// </summary>
    public UISprite stickerLoading;

    /// <summary>
    /// Signature of OnUpateLDFinished; the string is the DLC hash that UpdateDatasInBDD ended with,
    /// where "0" stands for base content.
    /// </summary>
    public delegate void OnUpdateLDDelegate(string DLCHash);

    public static event OnUpdateLDDelegate OnUpateLDFinished;

    /// <summary>
    /// Static, so it lives beyond this component. UpdateDatasInBDD sets it false while it runs and
    /// true at its end, and Init_CR sets it true directly when no update is requested or there is
    /// no network.
    /// </summary>
    public static bool LDUpdated = false;

    /// <summary>
    /// Detaches the DLC handler from the static SQ.API.GAME event, so that event no longer holds a
    /// reference to this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        SQ.API.GAME.OnGetDLCUpdateFinished -= this.UpdateDLCInBDD;
    }

    /// <summary>
    /// Unity lets Start return IEnumerator and runs it as a coroutine. The level and DLC handlers
    /// are subscribed first, so updates that Init_CR requests later reach UpdateDatasInBDD.
    /// </summary>
    private IEnumerator Start()
    {
        Debug.Log("FIRST FIRST --- realtimeSinceStartup : " + Time.realtimeSinceStartup);

        SQ.API.GAME.OnGetLevelsUpdateFinished += UpdateLDInBDD;
        SQ.API.GAME.OnGetDLCUpdateFinished += UpdateDLCInBDD;

        // AMTools.isHD selects which texture pool prefab is created; only one of the two is ever
        // instantiated.
        if (AMTools.isHD)
        {
            Instantiate(Resources.Load<GameObject>("Prefabs/HDTexturePool"));
        }
        else
        {
            Instantiate(Resources.Load<GameObject>("Prefabs/SDTexturePool"));
        }

        yield return new WaitForSeconds(0.5f);

        GameStatus.levelPool = levelPool;
        GameStatus.wallPool = wallPool;

        alphaLogo.PlayForward();
        // Waits out the whole logo fade, delay included; for example, a 0.5 s delay plus a 1.5 s
        // duration gives a 2 s wait.
        yield return new WaitForSeconds(alphaLogo.duration + alphaLogo.delay);

        // After the fade, the logo's texture and material references are dropped and a collection
        // is forced, so that memory can be reclaimed before the heavier loading begins.
        alphaLogo.GetComponent<UITexture>().mainTexture = null;
        alphaLogo.GetComponent<UITexture>().material = null;
        System.GC.Collect();

        #region Get ALert
        Debug.Log("Before 1er checkInternet --- realtimeSinceStartup : " + Time.realtimeSinceStartup);
        // Polls two flags each frame until the ping has timed out or the check has finished;
        // internetReachable is read only after that.
        SQ.API.Network.CheckInternet();
        while (!SQ.API.Infos.pingHasTimeOut && !SQ.API.Infos.connectionHasBeenChecked)
        {
            yield return null;
        }
        Debug.Log("After 1er checkInternet --- realtimeSinceStartup : " + Time.realtimeSinceStartup);

        if (SQ.API.Infos.internetReachable)
        {
            // Version and alert are fetched only when online. Offline, alertText keeps whatever
            // value it already had, and an empty value leads straight to the opening tween.
            yield return SQ.API.APP.GetVersion();
            yield return SQ.API.APP.GetLastAlert();
        }

        Debug.Log("After Get Alert et Version --- realtimeSinceStartup : " + Time.realtimeSinceStartup);
        // With no alert text, the launch continues through TweenCapotIn. With alert text, the
        // alert popup is shown and Start itself goes no further, so the chain only resumes if
        // TweenCapotIn is called from elsewhere.
        if (string.IsNullOrEmpty(SQ.API.APP.alertText))
        {
            TweenCapotIn();
        }
        else
        {
            Debug.LogError("Alert Lvl" + SQ.API.APP.alertLevel + " : " + SQ.API.APP.alertText);
            AlertHandler.PopAlert(SQ.API.APP.alertLevel, SQ.API.APP.alertText, SQ.API.APP.alertUrl);
        }
        #endregion
    }

    /// <summary>
    /// Public entry to the opening tween and to the rest of the launch chain.
    /// </summary>
    public void TweenCapotIn()
    {
        StartCoroutine(TweenCapotIN_CR());
    }

    /// <summary>
    /// Holds the tween that TweenCapotIN_CR is playing, across its yields.
    /// </summary>
    UITweener tweenTemp;

    /// <summary>
    /// Walks panelRoot's tweeners in component order and plays each one in group 1, waiting out its
    /// duration before moving to the next. For example, two such tweens of 0.4 s and 0.6 s take 1 s
    /// in total before Init runs.
    /// </summary>
    private IEnumerator TweenCapotIN_CR()
    {
        UITweener[] tweens = panelRoot.GetComponents<UITweener>();

        for (int i = 0; i < tweens.Length; i++)
        {
            tweenTemp = tweens[i];

            if (tweenTemp.tweenGroup == 1)
            {
                AudioController.RegisterMusic(loadingMusic);

                // Music plays when MusicEnabled is 1 or has never been set, so music is on by
                // default for a fresh install.
                if (PlayerPrefs.GetInt("MusicEnabled") == 1 || !PlayerPrefs.HasKey("MusicEnabled"))
                {
                    AudioController.PlayEffect(loadingMusic);
                }

                // Reset before PlayForward so the tween replays from its start even if it has
                // already run.
                tweenTemp.ResetToBeginning();
                tweenTemp.PlayForward();

                yield return new WaitForSeconds(tweenTemp.duration);
            }
        }

        Init();
    }

    #region Init

    /// <summary>
    /// Starts the chain CreateDB_CR, then InitFB_CR, then Init_CR; each step launches the next one
    /// as a new coroutine.
    /// </summary>
    public void Init()
    {
        Debug.Log("INIT");
        StartCoroutine(CreateDB_CR());
    }

    /// <summary>
    /// Restarts at InitFB_CR, so FB.Init and the five-second wait run again.
    /// </summary>
    public void ReInitFB()
    {
        Debug.Log("re INIT FB");
        StartCoroutine(InitFB_CR());
    }

    /// <summary>
    /// Goes straight to Init_CR without waiting for FB.IsInitialized.
    /// </summary>
    public void SkipInitFB()
    {
        Debug.Log("skip INIT FB");
        StartCoroutine(Init_CR());
    }

    /// <summary>
    /// Calls mainDatabase.UpdateDB and then waits frame by frame for SQLiteAPI.databaseCreated, so
    /// that no table is read before the database exists.
    /// </summary>
    private IEnumerator CreateDB_CR()
    {
        mainDatabase.UpdateDB();

        while (!SQLiteAPI.databaseCreated)
        {
            yield return null;
        }
        StartCoroutine(InitFB_CR());
    }

    /// <summary>
    /// FB.Init is started every time, but the wait only happens when Players has a row whose stored
    /// facebookID is not "0"; otherwise Init_CR starts at once.
    /// </summary>
    private IEnumerator InitFB_CR()
    {
        Debug.Log("Initing FB ... ");
        FB.Init(FacebookHandler.OnInitComplete, null, null);

        // The deadline is five seconds ahead on scaled game time; for example, Time.time 3.2 gives
        // a cutoff at 8.2.
        float endTime = Time.time + 5.0f;
        if (DatabaseHandler.database.CountLinesFromTable("Players", "facebookID", string.Empty) > 0 && DatabaseHandler.database.SelectItemFromTable("Players", "facebookID", string.Empty)[0].FindData("facebookID").dataValue.ToString() != "0")
        {
            while (!FB.IsInitialized)
            {
                if (Time.time > endTime)
                {
                    Debug.LogError("FB Init Timeout");
                    // On timeout the fail popup is shown and the coroutine ends without starting
                    // Init_CR.
                    popUpHandler.PopChoosenPopup(fbFailPanel, true, 0);
                    yield break;
                }
                yield return null;
            }
        }
        StartCoroutine(Init_CR());
    }

    /// <summary>
    /// Main launch sequence. Online, it logs in or registers, sends friends, loads user data and
    /// bonuses, and requests level data if needed. Offline, it only sets defaults. It then loads
    /// the scene, waits for the level data and the board build, handles the start ad, and runs
    /// AfterLoad.
    /// </summary>
    private IEnumerator Init_CR()
    {
        // True once a level-data update was requested; it later triggers the rewrite of the
        // Players row.
        bool justMaj = false;
        Xitti.SetPage("Lancement::Splashscreen");

        APILoadProgress = 0;

        LoadLevelIndicator.StartUpdate();

        if (SQ.API.Infos.internetReachable)
        {
            // User infos are fetched only when the user is logged in, FB is initialised and no
            // late sync is pending. Login is called first when needMajPermission is set, and the
            // loop waits for FacebookHandler to set fullrequestDone.
            if (FB.IsLoggedIn && FB.IsInitialized && !FacebookHandler.needLateSync)
            {
                if (FacebookHandler.needMajPermission)
                {
                    FacebookHandler.Login();
                }
                FacebookHandler.fullrequestDone = false;
                FacebookHandler.GetUserInfos();
                while (!FacebookHandler.fullrequestDone)
                {
                    yield return null;
                }
            }
            Debug.LogError("Facebook Logged in : " + FB.IsLoggedIn);
            Debug.LogError("Facebook Inited : " + FB.IsInitialized);

            // LoadUserInfos reports whether a local user exists. If one does, its stored hash is
            // used, after fetching the hash by user name when it is "0" or empty.
            if (DatabaseHandler.LoadUserInfos())
            {
                if (SQ.API.Infos.User_hash == "0" || string.IsNullOrEmpty(SQ.API.Infos.User_hash))
                {
                    yield return SQ.API.USER.GetHash(SQ.API.Infos.userName);
                }

                yield return SQ.API.USER.Login(SQ.API.Infos.User_hash, SQ.API.Infos.userPassword, false);

                // One retry on failLogin: the hash is fetched again by name and the login is
                // repeated; a second failure is only logged below.
                if (SQ.API.Infos.failLogin)
                {
                    Debug.LogWarning("===> failLogin");
                    yield return SQ.API.USER.GetHash(SQ.API.Infos.userName);
                    yield return SQ.API.USER.Login(SQ.API.Infos.User_hash, SQ.API.Infos.userPassword, false);
                }
            }
            else
            {
                // With no local user, an anonymous account is registered with a generated
                // password, stored in Players together with the starting fuel and gold, and then
                // logged in.
                Debug.LogError("No User founded in local database => Register anonymous");
                SQ.API.Infos.userName = "anonymous";
                // The password is AMTools.HashStringArray over the text of Time.time and a 32-byte
                // random seed, so two installs launched at the same game time still get different
                // inputs.
                SQ.API.Infos.userPassword = AMTools.HashStringArray(new[] { Time.time.ToString(), RandomSeed() });

                yield return SQ.API.USER.Register(SQ.API.Infos.userName, SQ.API.Infos.userPassword);

                List<SQLiteAPIData> playerInfos = new List<SQLiteAPIData>();
                playerInfos.Add(new SQLiteAPIData("playerName", SQ.API.Infos.userName));
                playerInfos.Add(new SQLiteAPIData("playerPassword", SQ.API.Infos.userPassword));
                playerInfos.Add(new SQLiteAPIData("playerEmail", SQ.API.Infos.userEmail));
                playerInfos.Add(new SQLiteAPIData("playerHash", SQ.API.Infos.User_hash));
                // facebookID 0 matches the "0" test in InitFB_CR, so the next launch does not wait
                // for FB initialisation.
                playerInfos.Add(new SQLiteAPIData("facebookID", 0));
                playerInfos.Add(new SQLiteAPIData("fuel", initialFuel));
                playerInfos.Add(new SQLiteAPIData("gold", initialGold));

                GameStatus.gold = initialGold;
                GameStatus.fuel = initialFuel;

                DatabaseHandler.database.InsertValues("Players", playerInfos);

                yield return SQ.API.USER.Login(SQ.API.Infos.User_hash, SQ.API.Infos.userPassword, false);
            }

            if (SQ.API.Infos.failLogin)
            {
                Debug.LogError("FAIL LOGIN");
            }

            // Friends are sent only when logged in with no late sync pending; when a late sync is
            // pending, AfterLoad_CR runs it and then fetches friends' progress.
            if (FB.IsLoggedIn && !FacebookHandler.needLateSync)
            {
                yield return SQ.API.USER.SetFBFriends(FacebookHandler.facebookFriends);
            }
            yield return SQ.API.USER.GetUserDatas("all");
            yield return SQ.API.GAME.GetBonus();

            APILoadProgress = 0.5f;
            Debug.LogWarning("UpToDate ? : " + SQ.API.Infos.UpToDate);
            // Chooses the update request: "0" when not UpToDate, "1" when the app has just been
            // updated, and otherwise no request, with LDUpdated set at once. The merge itself
            // happens in UpdateLDInBDD when OnGetLevelsUpdateFinished is raised.
            if (!SQ.API.Infos.UpToDate)
            {
                Debug.LogWarning("Local LD is not up to date => LD Update");
                yield return SQ.API.GAME.GetLevelsUpdate("0");
                justMaj = true;
            }
            else if (SQ.API.Infos.hasJustUpdate)
            {
                Debug.LogWarning("Has Just Update Appli => Force LD Update ( hash = 1 ) ");
                yield return SQ.API.GAME.GetLevelsUpdate("1");
                justMaj = true;
            }
            else
            {
                LDUpdated = true;
            }
        }
        else
        {
            // Offline, no update can arrive, so LDUpdated is set now. Starting values apply only
            // when there is no local user, and an app that has just been updated recomputes decor
            // and wall IDs from the existing tables.
            LDUpdated = true;
            if (!DatabaseHandler.LoadUserInfos())
            {
                GameStatus.gold = initialGold;
                GameStatus.fuel = initialFuel;
            }
            if (SQ.API.Infos.hasJustUpdate)
            {
                PartialLevelBuilder.RecalculateDecorID();
                PartialLevelBuilder.RecalculateWallsID();
            }
        }

        APILoadProgress = 0.7f;

        // MajPlayerLocalBDD sets BDDUpdated before it returns, so the loop normally ends on its
        // first check; each frame it does wait adds 0.0005 to the progress.
        if (justMaj)
        {
            MajPlayerLocalBDD();
            while (!BDDUpdated)
            {
                APILoadProgress += 0.0005f;
                yield return null;
            }
        }

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        #region Place et faut all tweens
      	// Yields on the Coroutine returned by TweenOutAndLoadScene, so after this line the scene,
      	// the DLC list and plateauRoot are all in place.
      	yield return TweenOutAndLoadScene(levelName);
        Debug.LogWarning("Scene Loaded !!");
        #endregion

        // If internetReachable reads false at this point, no merge will be awaited, so the wait
        // below is released.
        if(!SQ.API.Infos.internetReachable)
        {
            LDUpdated = true;
        }

        // Waits for UpdateDatasInBDD when an update was requested; that coroutine was itself held
        // on levelLoaded, which LoadScene has just set.
        while (!LDUpdated)
        {
            yield return null;
        }
        // The board is built under AnchorPaysages of the plateauRoot found by LoadScene, starting
        // from the last decor reached, and the loop waits for PartialLevelBuilder.LDbuilded.
        PartialLevelBuilder.Init(plateauRoot.transform.FindChild("Anchor/PlateauPanel/DragablePanel/AnchorPaysages").gameObject);
        PartialLevelBuilder.GenerateDecorAndLD(GameStatus.lastDecorNameReached, GameStatus.lastDecorReached);
        while (!PartialLevelBuilder.LDbuilded)
        {
            yield return null;
        }
        Debug.LogWarning("LD Generated !! ( j'espere )");

        APILoadProgress = 1;

        // PubPop clears canContinue and an ad callback sets it back; when no ad is due, PubPop
        // sets it back immediately.
        PubPop();
        while (!canContinue)
        {
            yield return null;
        }
        // The Chartboost handlers added by PubFailCallBack are detached once the start ad is over,
        // so later interstitials do not reach these startup handlers.
        DisableChartboostEvents();

        yield return AfterLoad();

        yield return new WaitForEndOfFrame();
    }

    #endregion

    /// <summary>
    /// Returns LoadScene's Coroutine so the caller can yield on it. On first launch, each group-1
    /// TweenPosition under the UIPopup-tagged object plays only while its local y still equals
    /// from.y, so a tween that has already moved is not played again.
    /// </summary>
    private Coroutine TweenOutAndLoadScene(string scene)
    {
        if (SQ.API.Infos.firstLaunch)
        {
            GameObject popupObject = GameObject.FindGameObjectWithTag("UIPopup");
            foreach (TweenPosition tween in popupObject.GetComponentsInChildren<TweenPosition>())
            {
                if (tween.tweenGroup == 1)
                {
                    if (Mathf.Approximately(tween.gameObject.transform.localPosition.y, tween.from.y))
                    {
                        tween.PlayForward();
                    }
                }
            }
        }

        Resources.UnloadUnusedAssets();

        return StartCoroutine(LoadScene(scene));
    }

    #region Levels and world gestion

    /// <summary>
    /// Runs the optional loginHandler login first, then pauses 0.1 s, then starts the additive
    /// load.
    /// </summary>
    private IEnumerator LoadScene(string scene)
    {
        if (loginHandler)
        {
            loginHandler.gameObject.SetActive(true);
            Debug.LogWarning("Login Handler LOGIN");
            yield return loginHandler.Login();
        }

        yield return new WaitForSeconds(0.1f);

        Debug.LogWarning("Loading " + scene);
        async = Application.LoadLevelAdditiveAsync(scene); 
		// Priority 9999 is set on the AsyncOperation right after the load is started.
		async.priority = 9999;
        yield return async;

        // The DLC list comes from the DLCManager found by type, so the loaded scene must contain
        // an active DLCManager.
        yield return FindObjectOfType<DLCManager>().GetDLCList();
		
        plateauRoot = GameObject.Find("PlateauRoot");
		
        // Setting this releases any UpdateDatasInBDD coroutine that is waiting on it.
        levelLoaded = true;
		
        Debug.Log("Load scene terminated");
		
    }

	#endregion
	
    /// <summary>
    /// Wraps AfterLoad_CR in a Coroutine so Init_CR can yield until it has finished.
    /// </summary>
    private Coroutine AfterLoad()
    {
        return StartCoroutine(AfterLoad_CR());
    }

    /// <summary>
    /// Waits for the loading indicator, checks the network again and flushes queued data, then
    /// shows the board or the first-launch menu, and finally records the launch time and refreshes
    /// the shop, decor buttons and HUD.
    /// </summary>
    private IEnumerator AfterLoad_CR()
    {
        RotationalLoadingIndicator progressBar = (RotationalLoadingIndicator)FindObjectOfType(typeof(RotationalLoadingIndicator));

        // Nothing else happens until the RotationalLoadingIndicator found by type reaches 0.95.
        while (progressBar.value < 0.95f)
        {
            yield return null;
        }

        SQ.API.Network.CheckInternet();
        while (!SQ.API.Infos.pingHasTimeOut && !SQ.API.Infos.connectionHasBeenChecked)
        {
            yield return null;
        }

        if (SQ.API.Infos.internetReachable)
        {
            UILabel labelLoading = stickerLoading.GetComponentInChildren<UILabel>();
            // The sticker and label animate only when data is queued; with nothing queued, sending
            // still runs but nothing is shown.
            bool needToDisplaySendingData = SQ.API.Network.nbWaitingDataTotal > 0;
            if (needToDisplaySendingData)
            {
                Debug.LogError("TotalDatas to send : " + SQ.API.Network.nbWaitingDataTotal);
                stickerLoading.GetComponent<TweenWidth>().PlayForward();
                yield return new WaitForSeconds(stickerLoading.GetComponent<TweenWidth>().duration);

                TweenAlpha labelTweener = labelLoading.GetComponent<TweenAlpha>();
                // The label fades out, its text is swapped, and it fades back in, so the change is
                // never seen mid-edit.
                labelTweener.PlayForward();
                yield return new WaitForSeconds(labelTweener.duration);
                labelLoading.text = "SYNCHRONISATION DE VOS DONNEES : 0%";
                labelTweener.PlayReverse();
                yield return new WaitForSeconds(labelTweener.duration);
            }

            // isSendingData is set true before SendAllWaitingDatas, so the loop below waits until
            // the flag turns false again.
            SQ.API.Network.isSendingData = true;
            SQ.API.Network.SendAllWaitingDatas();

            while (SQ.API.Network.isSendingData)
            {
                if (needToDisplaySendingData)
                {
                    // The text is rebuilt every frame; for example, a WaitingDataSendedPercent of
                    // 40 shows "SYNCHRONISATION DE VOS DONNEES : 40%".
                    labelLoading.text = "SYNCHRONISATION DE VOS DONNEES : " + SQ.API.Network.WaitingDataSendedPercent + "%";
                }
                yield return null;
            }
            // The daily reward is requested only online and never on first launch.
            if (SQ.API.Infos.internetReachable && !SQ.API.Infos.firstLaunch)
            {
                SQ.API.USER.GetDailyReward();
            }
        }
        else
        {
            // Offline, FuelBackgroundCalculator.ComputeAndStartRenderTimeSTATIC runs instead of
            // the send.
            FuelBackgroundCalculator.ComputeAndStartRenderTimeSTATIC();
        }

        Debug.Log("Fading to plateau");

        Debug.LogError("First Launch : " + SQ.API.Infos.firstLaunch);

        #region placefinalobjects

        // plateauRoot is switched on just long enough for FindObjectOfType, which skips inactive
        // objects, to find the CarHandler. Its Init is started on this component, so that
        // coroutine keeps running after plateauRoot is switched off again.
        if (!plateauRoot.activeInHierarchy)
        {
            plateauRoot.SetActive(true);
        }
        StartCoroutine(FindObjectOfType<CarHandler>().Init());
        if (plateauRoot.activeInHierarchy)
        {
            plateauRoot.SetActive(false);
        }

        #endregion

        if (!SQ.API.Infos.firstLaunch)
        {
            Debug.LogWarning("NOT FIRST LAUCH");
            //Si ce n'est pas la 1ere fois que le joueur se connecte
            while (GameStatus.root2D == null)
            {
                yield return null;
            }
            // The 2D root is hidden and the board with its camera is shown.
            GameStatus.root2D.SetActive(false);
            plateauRoot.SetActive(true);
            plateauRoot.GetComponentInChildren<Camera>().enabled = true;

            Debug.LogWarning("needLateSync : " + FacebookHandler.needLateSync);
            // The late Facebook sync runs only online and when logged in and initialised; friends'
            // progress and the car picture follow once needLateSync has cleared.
            if (FB.IsLoggedIn && FB.IsInitialized && SQ.API.Infos.internetReachable)
            {
                if (FacebookHandler.needLateSync)
                {
                    FindObjectOfType<LoginHandler>().LateFacebookLogin();
                }
                while (FacebookHandler.needLateSync)
                {
                    yield return null;
                }
                SQ.API.GAME.GetFriendsProgress();
                GameStatus.carHandler.MajFBPicture();
            }

            // Here -1 is passed to ComputeUniverseStars, while the first-launch branch passes
            // lastStepReached.
            StarsHandler.ComputeUniverseStars(-1);
            WallChecker.CheckWalls();
            WallChecker.MajDisplayAll();

            yield return new WaitForSeconds(2);

            // Plays the group-0 TweenPosition and group-99 TweenAlpha tweens of this object's
            // children.
            foreach (TweenPosition tween in GetComponentsInChildren<TweenPosition>())
            {
                if (tween.tweenGroup == 0)
                {
                    tween.PlayForward();
                }
            }

            foreach (TweenAlpha tween in GetComponentsInChildren<TweenAlpha>())
            {
                if (tween.tweenGroup == 99)
                {
                    tween.PlayForward();
                }
            }

            // dur keeps the duration of the last group-0 tween on panelRoot, and the final wait is
            // dur plus one second; for example, 0.8 s gives 1.8 s before UILoadingBDD is removed.
            float dur = 0;
            foreach (UITweener tween in panelRoot.GetComponents<UITweener>())
            {
                if (tween.tweenGroup == 0)
                {
                    tween.ResetToBeginning();
                    tween.PlayForward();
                    dur = tween.duration;
                }
            }

            // Effects play only when EffectEnabled is exactly 1; unlike music, a missing key
            // counts as off here.
            if (PlayerPrefs.GetInt("EffectEnabled") == 1)
            {
                AudioController.PlayEffect(simpleCapotSound);
            }

            GameObject panelFondLoop = GameObject.Find("PanelFondLoop");
            foreach (UITweener tween in panelFondLoop.GetComponents<UITweener>())
            {
                if (tween.tweenGroup == 0)
                {
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
            }

            // The loading music fades out over 1.5 s while the decor music fades in over the same
            // time.
            AudioController.FadeOutMusic(gameObject, loadingMusic, 1.5f, 0);
            FindObjectOfType<DecorMusicHandler>().FadeIn(1.5f);

            yield return new WaitForSeconds(dur + 1f);

            // Destroys the UILoadingBDD object if one exists in the scene.
            if (GameObject.Find("UILoadingBDD"))
            {
                Destroy(GameObject.Find("UILoadingBDD"));
            }
        }
        else
        {
            Debug.LogWarning("FIRST LAUCH");
            //Si  c'est la 1ere fois que le joueur se connecte
            while (GameStatus.root2D == null)
            {
                yield return null;
            }
            // First launch: the menu is prepared over the board instead of revealing the board.
            GameObject root2D = GameStatus.root2D;
            //mise a jour du fond menu pour premiere fosi ( arbre )
            root2D.transform.Find("Camera/Anchor/MenuPanel/Fond").GetComponent<UITexture>().alpha = 1;
            root2D.transform.Find("Camera/Anchor/MenuPanel/Fond/Top").gameObject.SetActive(false);
            root2D.transform.Find("Camera/Anchor/MenuPanel/Fond/TopFirstTime").gameObject.SetActive(true);

            // Both the shop HUD and the main HUD are hidden for the first-launch menu.
            GameStatus.gameNav.HUDHider.HideHUDShop();
            GameStatus.gameNav.HUDHider.HideHUD();

            root2D.GetComponentInChildren<Camera>().enabled = true;
            StarsHandler.ComputeUniverseStars(GameStatus.lastStepReached);
            WallChecker.MajDisplayAll();
            yield return new WaitForSeconds(.3f);

            // The board is switched off after the 0.3 s pause, if it exists.
            if (plateauRoot)
            {
                plateauRoot.SetActive(false);
            }
            GameNavigation gameNav = root2D.GetComponent<GameNavigation>();

            GameObject panelFondLoop = GameObject.Find("PanelFondLoop");
            foreach (UITweener tween in panelFondLoop.GetComponents<UITweener>())
            {
                if (tween.tweenGroup == 0)
                {
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
            }

            foreach (UITweener tween in panelRoot.GetComponents<UITweener>())
            {
                if (tween.tweenGroup == 0)
                {
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
            }

            // Group-3 tweens on MenuPanel play alongside the group-0 tweens of PanelFondLoop and
            // panelRoot.
            GameObject menuPanel = GameStatus.root2D.transform.FindChild("Camera/Anchor/MenuPanel").gameObject;

            foreach (UITweener tween in menuPanel.GetComponents<UITweener>())
            {
                if (tween.tweenGroup == 3)
                {
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
            }

            if (PlayerPrefs.GetInt("EffectEnabled") == 1)
            {
                AudioController.PlayEffect(doubleCapotSound);
            }

            AudioController.FadeOutMusic(gameObject, loadingMusic, 1.5f, 0);

            // The pregame audio sequence is started with 2.0 passed to LaunchSequence.
            AudioSequence pregame = GameObject.Find("PreGameSequence/Sequence").GetComponent<AudioSequence>();
            pregame.LaunchSequence(2.0f);
        }

        // launchTime is replaced by the difference between now and its stored value; for example,
        // a stored 1.2 at Time.time 9.7 gives 8.5, which is then passed to GA.API.Design.NewEvent.
        GameStatus.launchTime = Time.time - GameStatus.launchTime;
        GA.API.Design.NewEvent("Launch Time", GameStatus.launchTime); // Statistiques.

        if (SQ.API.Infos.internetReachable)
        {
            // Shop data is fetched only online.
            ShopHandler.FetchShopDataFromAPI();
        }

        GameStatus.root2D.GetComponent<GameNavigation>().SetDecorButtons();

        HUDMajValue.UpdateTxtAll();
        Xitti.SetPage("Accueil::Accueil-Appli");
    }

    private void StopMusic(AudioSource source)
    {
        source.Stop();
    }

    /// <summary>
    /// The Players table is emptied and then refilled with one row from the values now in memory
    /// and the stored facebookID. Local columns not listed here are not carried over.
    /// </summary>
    private void MajPlayerLocalBDD()
    {
        Debug.LogWarning("========== Goind to update Local Player BDD ... ==========");
        List<SQLiteAPIData> newDatas = new List<SQLiteAPIData>();
        newDatas.Add(new SQLiteAPIData("playerName", SQ.API.Infos.userName));
        newDatas.Add(new SQLiteAPIData("playerEmail", SQ.API.Infos.userEmail));
        newDatas.Add(new SQLiteAPIData("playerPassword", SQ.API.Infos.userPassword));
        newDatas.Add(new SQLiteAPIData("playerHash", SQ.API.Infos.User_hash));
        newDatas.Add(new SQLiteAPIData("freeze", GameStatus.nbFreeze));
        newDatas.Add(new SQLiteAPIData("slow", GameStatus.nbSlow));
        newDatas.Add(new SQLiteAPIData("gold", GameStatus.gold));
        newDatas.Add(new SQLiteAPIData("fuel", GameStatus.fuel));
        // facebookID is the only value taken from the old row, so it is read before the DELETE
        // below and must stay ahead of it.
        newDatas.Add(new SQLiteAPIData("facebookID", DatabaseHandler.database.SelectItemFromTable("Players", "facebookID", string.Empty)[0].FindData("facebookID").dataValue));
        Debug.LogWarning("Deleting old Player in BDD");
        // Delete then insert leaves one Players row holding the values now in memory.
        DatabaseHandler.database.ExecuteNonQuery("DELETE FROM Players");
        Debug.LogWarning("Recreating Player in BDD");
        DatabaseHandler.database.InsertValues("Players", newDatas);
        // Releases the wait loop in Init_CR.
        BDDUpdated = true;
    }

    /// <summary>
    /// Rebuilds the level tables from a full JSON tree with no version matching: it keeps the
    /// progress of unlocked levels, empties every table and refills it.
    /// </summary>
    public void SaveLDToBDD(JsonData node)
    {
        Debug.LogError("========== Goind to save LD to Local BDD ... ==========");
        string s_id = "id";
        string s_hash = "hash";
        string s_stars = "stars";
        string s_questions = "questions";
        string s_choices = "choices";

        // Stars of unlocked levels, keyed by numLevel, are read before the tables are cleared so
        // progress survives; for example, level 4 with 2 stars keeps them and stays unlocked.
        Dictionary<int, int> starsByLevel = new Dictionary<int, int>();
        List<SQLiteAPIRow> unlockedRows = DatabaseHandler.database.SelectAllFromTable("Levels", "unlocked = 'true'", -1);
        for (int r = 0; r < unlockedRows.Count; r++)
        {
            int numLevel = int.Parse(unlockedRows[r].FindData("numLevel").dataValue.ToString());
            starsByLevel[numLevel] = int.Parse(unlockedRows[r].FindData("stars").dataValue.ToString());
        }

        List<List<SQLiteAPIData>> listOfLevels = new List<List<SQLiteAPIData>>();
        List<List<SQLiteAPIData>> listOfThemes = new List<List<SQLiteAPIData>>();
        List<List<SQLiteAPIData>> listOfWalls = new List<List<SQLiteAPIData>>();
        List<List<SQLiteAPIData>> listOfQuestions = new List<List<SQLiteAPIData>>();
        List<List<SQLiteAPIData>> listOfPerturbateurs = new List<List<SQLiteAPIData>>();

        // decorID starts at 0 and only moves forward when a following step has endStep 1.
        int decorID = 0;

        for (int i = 0; i < node["steps"].Count; i++)
        {
            List<SQLiteAPIData> wallDatas = new List<SQLiteAPIData>();
            JsonData nodeI = node["steps"][i];

            for (int j = 0; j < nodeI["levels"].Count; j++)
            {
                JsonData nodeLevel = nodeI["levels"][j];
                JsonData themeNode = nodeLevel["theme"];

                for (int k = 0; k < themeNode[s_questions].Count; k++)
                {
                    List<SQLiteAPIData> questionDatas = new List<SQLiteAPIData>();
                    JsonData questionNode = themeNode[s_questions][k];
                    questionDatas.Add(new SQLiteAPIData("questionID", (int)questionNode[s_id]));
                    questionDatas.Add(new SQLiteAPIData("questionTheme", (int)themeNode[s_id]));
                    questionDatas.Add(new SQLiteAPIData("questionText", AMTools.EscapeCharacters((string)questionNode["label"])));
                    questionDatas.Add(new SQLiteAPIData("reponseQuestion", (int)questionNode["answer"]));
                    questionDatas.Add(new SQLiteAPIData("version", (string)questionNode[s_hash]));
                    listOfQuestions.Add(questionDatas);
                }

                List<SQLiteAPIData> themeDatas = new List<SQLiteAPIData>();
                themeDatas.Add(new SQLiteAPIData("themeID", (int)themeNode[s_id]));
                themeDatas.Add(new SQLiteAPIData("themeName", AMTools.EscapeCharacters((string)themeNode["label"])));
                // Only entries 0 and 1 of choices are read, so choices needs at least two entries.
                themeDatas.Add(new SQLiteAPIData("themeChoix1", AMTools.EscapeCharacters((string)themeNode[s_choices][0])));
                themeDatas.Add(new SQLiteAPIData("themeChoix2", AMTools.EscapeCharacters((string)themeNode[s_choices][1])));
                themeDatas.Add(new SQLiteAPIData("version", AMTools.EscapeCharacters((string)themeNode[s_hash])));
                listOfThemes.Add(themeDatas);

                JsonData disruptiveNode = nodeLevel["disruptive"];
                List<SQLiteAPIData> perturbateurDatas = new List<SQLiteAPIData>();
                // A level with no disruptive entry still gets a Perturbateurs row, with code
                // "empty" and zero values, so every level gets exactly one row.
                if (disruptiveNode.Count <= 0)
                {
                    perturbateurDatas.Add(new SQLiteAPIData("code", "empty"));
                    perturbateurDatas.Add(new SQLiteAPIData("quantity", 0));
                    perturbateurDatas.Add(new SQLiteAPIData("starModifier", 0));
                    perturbateurDatas.Add(new SQLiteAPIData("themeID", 0));
                    perturbateurDatas.Add(new SQLiteAPIData("hash", 0));
                }
                else
                {
                    perturbateurDatas.Add(new SQLiteAPIData("code", (string)disruptiveNode["code"]));
                    perturbateurDatas.Add(new SQLiteAPIData("quantity", (int)disruptiveNode["quantity"]));
                    perturbateurDatas.Add(new SQLiteAPIData("starModifier", (int)disruptiveNode["starModifier"]));
                    perturbateurDatas.Add(new SQLiteAPIData("themeID", (int)themeNode[s_id]));
                    perturbateurDatas.Add(new SQLiteAPIData("hash", (string)disruptiveNode[s_hash]));
                }
                listOfPerturbateurs.Add(perturbateurDatas);

                // levelID and numLevel both take the level's order, and universeID is the step
                // index.
                int curNumLevel = (int)nodeLevel["order"];
                List<SQLiteAPIData> levelDatas = new List<SQLiteAPIData>();
                levelDatas.Add(new SQLiteAPIData("levelID", curNumLevel));
                levelDatas.Add(new SQLiteAPIData("themeID", (int)themeNode[s_id]));
                levelDatas.Add(new SQLiteAPIData("universeID", i));
                levelDatas.Add(new SQLiteAPIData("nbQuestions", (int)nodeLevel["questionNumber"]));
                levelDatas.Add(new SQLiteAPIData("numLevel", curNumLevel));
                levelDatas.Add(new SQLiteAPIData("uneEtoile", (int)nodeLevel[s_stars]["1"]));
                levelDatas.Add(new SQLiteAPIData("deuxEtoile", (int)nodeLevel[s_stars]["2"]));
                levelDatas.Add(new SQLiteAPIData("troisEtoile", (int)nodeLevel[s_stars]["3"]));
                levelDatas.Add(new SQLiteAPIData("fuelMalus", (int)nodeLevel["errorCost"]));
                levelDatas.Add(new SQLiteAPIData("decorID", decorID));
                levelDatas.Add(new SQLiteAPIData("version", (string)nodeLevel[s_hash]));

                // A level keeps its stored stars and stays unlocked; otherwise level 1 is unlocked
                // with 0 stars, and any other level is locked.
                if (starsByLevel.ContainsKey(curNumLevel))
                {
                    levelDatas.Add(new SQLiteAPIData("stars", starsByLevel[curNumLevel]));
                    levelDatas.Add(new SQLiteAPIData("unlocked", "true"));
                }
                else if (curNumLevel == 1)
                {
                    levelDatas.Add(new SQLiteAPIData("stars", 0));
                    levelDatas.Add(new SQLiteAPIData("unlocked", "true"));
                }
                else
                {
                    levelDatas.Add(new SQLiteAPIData("stars", 0));
                    levelDatas.Add(new SQLiteAPIData("unlocked", "false"));
                }
                listOfLevels.Add(levelDatas);
            }

            // Walls sit between steps: step i's wall is built from step i+1, so n steps give n-1
            // walls, and its nextLevel is the order of that step's first level.
            if (i < node["steps"].Count - 1)
            {
                string rewardValue = "";
                string rewardType = "";
                JsonData nodeIP1 = node["steps"][i + 1];
                JsonData rewardNode = nodeIP1["reward"];
                if (rewardNode.Count > 0)
                {
                    rewardValue = (string)rewardNode[0]["value"];
                    rewardType = (string)rewardNode[0]["type"];
                }
                wallDatas.Add(new SQLiteAPIData("nbStars", (int)nodeIP1["stars"]));
                wallDatas.Add(new SQLiteAPIData("nextLevel", (int)nodeIP1["levels"][0]["order"]));
                wallDatas.Add(new SQLiteAPIData("price", (int)nodeIP1["price"]));
                wallDatas.Add(new SQLiteAPIData("endStep", (int)nodeIP1["endStep"]));
                wallDatas.Add(new SQLiteAPIData("version", (string)nodeIP1[s_hash]));
                wallDatas.Add(new SQLiteAPIData("rewardType", rewardType));
                wallDatas.Add(new SQLiteAPIData("rewardValue", rewardValue));
                listOfWalls.Add(wallDatas);

                // decorID advances after step i's levels when step i+1 has endStep 1; for example,
                // with endStep 1 on step 1, step 0 gets decor 0 and steps 1 and 2 get decor 1.
                if ((int)nodeIP1["endStep"] == 1)
                {
                    decorID++;
                }
            }
        }

        #region effacement et reconstruction de la BDD
        Debug.LogWarning("Deleting old BDD");
        // Every table is emptied before any insert; Reponses is cleared too, though nothing is
        // inserted into it here.
        DatabaseHandler.database.ExecuteNonQuery("DELETE FROM Levels");
        DatabaseHandler.database.ExecuteNonQuery("DELETE FROM Themes");
        DatabaseHandler.database.ExecuteNonQuery("DELETE FROM Wall");
        DatabaseHandler.database.ExecuteNonQuery("DELETE FROM Questions");
        DatabaseHandler.database.ExecuteNonQuery("DELETE FROM Perturbateurs");
        DatabaseHandler.database.ExecuteNonQuery("DELETE FROM Reponses");
        // Removing the Themes entry from sqlite_sequence resets that table's AUTOINCREMENT
        // counter.
        DatabaseHandler.database.ExecuteNonQuery("DELETE FROM sqlite_sequence WHERE name = 'Themes'");
        Debug.LogWarning("Recreating BDD");
        // 150 is passed as the batch argument of each insert.
        DatabaseHandler.database.InsertValues("Levels", listOfLevels, 150);
        DatabaseHandler.database.InsertValues("Themes", listOfThemes, 150);
        DatabaseHandler.database.InsertValues("Wall", listOfWalls, 150);
        DatabaseHandler.database.InsertValues("Questions", listOfQuestions, 150);
        DatabaseHandler.database.InsertValues("Perturbateurs", listOfPerturbateurs, 150);
        #endregion
    }

    /// <summary>
    /// DLC updates carry their own hash into the merge.
    /// </summary>
    private void UpdateDLCInBDD(JsonData node, string DLCHash)
    {
        StartCoroutine(UpdateDatasInBDD(node, DLCHash));
    }

    /// <summary>
    /// Base level updates pass "0", which selects the content wording and a question batch of 150.
    /// </summary>
    private void UpdateLDInBDD(JsonData node)
    {
        StartCoroutine(UpdateDatasInBDD(node, "0"));
    }

    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example, l'eau
    /// becomes l''eau, and null is returned as null.
    /// </summary>
    private static string EscapeSqlValue(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// 32 random bytes from RNGCryptoServiceProvider, returned as 44 base64 characters.
    /// </summary>
    private static string RandomSeed()
    {
        byte[] bytes = new byte[32];
        new RNGCryptoServiceProvider().GetBytes(bytes);
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Met à jour l'ensemble de datas dans la BDD, en comparant la version stocké en BDD avec celle renvoyée par l'API
    /// </summary>
    private IEnumerator UpdateDatasInBDD(JsonData node, string DLCHash)
    {
        Debug.LogError("========== Goind to Update LD in Local BDD ... ==========");
        // LDUpdated goes false first, so Init_CR keeps waiting until this merge has finished.
        LDUpdated = false;
        while (!levelLoaded)
        {
            yield return null;
        }

        #region Variables Declaration

        string loadingString = "";
        // DLCHash "0" means base content; any other value uses the second label text.
        if (DLCHash == "0")
        {
            loadingString = "MISE À JOUR DU CONTENU";
        }
        else
        {
            loadingString = "MISE À JOUR DES QUIZZ COMP.";
        }

        List<List<SQLiteAPIData>> listOfLevels = new List<List<SQLiteAPIData>>(); // Batch des levels à insérer
        List<List<SQLiteAPIData>> listOfThemes = new List<List<SQLiteAPIData>>(); // Batch des thèmes à insérer
        List<List<SQLiteAPIData>> listOfWalls = new List<List<SQLiteAPIData>>(); // Batch des murs à insérer
        List<List<SQLiteAPIData>> listOfQuestions = new List<List<SQLiteAPIData>>(); // Batch des questions à insérer
        List<List<SQLiteAPIData>> listOfPerturbateurs = new List<List<SQLiteAPIData>>(); // Batch des perturbateurs à insérer
        
        List<List<SQLiteAPIData>> listOfLevelsUpdate = new List<List<SQLiteAPIData>>(); // Batch des levels à mettre à jour
        List<List<SQLiteAPIData>> listOfThemesUpdate = new List<List<SQLiteAPIData>>(); // Batch des thèmes à mettre à jour
        List<List<SQLiteAPIData>> listOfWallsUpdate = new List<List<SQLiteAPIData>>(); // Batch des murs à mettre à jour
        List<List<SQLiteAPIData>> listOfQuestionsUpdate = new List<List<SQLiteAPIData>>(); // Batch des questions à mettre à jour
        List<List<SQLiteAPIData>> listOfPerturbateursUpdate = new List<List<SQLiteAPIData>>(); // Batch des perturbateurs à mettre à jour

        int uniID = 0;
        string s_id = "id";
        string s_hash = "hash";
        string s_stars = "stars";
        string s_questions = "questions";
        string s_choices = "choices";

        float timer = Time.realtimeSinceStartup;

        #endregion

        #region Initialize loading messages and required variables
        // Placeholder objects so both variables are assigned when stickerLoading is null; every
        // later label write is guarded by the same null check.
        UILabel labelLoading = new UILabel();
        TweenAlpha labelTweener  = new TweenAlpha();

        if (stickerLoading != null)
        {
            stickerLoading.GetComponent<TweenWidth>().PlayForward();
            yield return new WaitForSeconds(stickerLoading.GetComponent<TweenWidth>().duration);

            labelLoading = stickerLoading.GetComponentInChildren<UILabel>();
            labelTweener = labelLoading.GetComponent<TweenAlpha>();
            labelTweener.PlayForward();
            yield return new WaitForSeconds(labelTweener.duration);
            // The label counts one unit per step plus five table writes; for example, 3 steps show
            // 1/8 here, 1/8, 2/8 and 3/8 during the loop, and 4/8 through 8/8 during the writes.
            labelLoading.text = loadingString + " : 1/" + (node["steps"].Count + 5);
            labelTweener.PlayReverse();
            yield return new WaitForSeconds(labelTweener.duration);
        }
        #endregion

        #region Define which QType, Theme, Perturbateur, Level and Wall are already in LDB
        // Stored rows are read once, before any write, and the Any checks below compare against
        // these snapshots, so rows inserted during this run are not seen.
        List<SQLiteAPIRow> intermQuestionsRow = DatabaseHandler.database.SelectItemFromTable("Questions", "version", string.Empty);
        List<SQLiteAPIRow> intermThemesRow = DatabaseHandler.database.SelectItemFromTable("Themes", "version", string.Empty);
        List<SQLiteAPIRow> intermPerturbRow = DatabaseHandler.database.SelectItemFromTable("Perturbateurs", "themeID", string.Empty);
        List<SQLiteAPIRow> intermLevelRow = DatabaseHandler.database.SelectItemFromTable("Levels", "version", string.Empty);
        List<SQLiteAPIRow> intermWallRow = DatabaseHandler.database.SelectItemFromTable("Wall", "version", string.Empty);
        #endregion

        #region Get Local LDB Datas to store transfers in a list of SQLiteAPIData
        for (int i = 0; i < node["steps"].Count; i++)
        {
            List<SQLiteAPIData> wallDatas = new List<SQLiteAPIData>();

            #region définition de dlc_hash commun au tous les niveaux et step
            JsonData nodeI = node["steps"][i];
            
            for (int j = 0; j < nodeI["levels"].Count; j++)
            {
                JsonData nodeLevel = nodeI["levels"][j];

                // When a level has a non-null dlc_hash, DLCHash takes it, with empty text becoming
                // "0"; the value left after the loop then drives the batch size, the unlock query
                // and the event.
                if (nodeLevel["dlc_hash"] != null)
                {
                    if (nodeLevel["dlc_hash"].ToString() == "")
                    {
                        DLCHash = "0";
                    }
                    else
                    {
                        DLCHash = nodeLevel["dlc_hash"].ToString();
                    }
                }
                #endregion

                JsonData themeNode = nodeLevel["theme"];

                for (int k = 0; k < themeNode["questions"].Count; k++)
                {
                    List<SQLiteAPIData> questionDatas = new List<SQLiteAPIData>();
                    JsonData questionNode = themeNode[s_questions][k];
                    questionDatas.Add(new SQLiteAPIData("questionTheme", (int)themeNode[s_id]));
                    questionDatas.Add(new SQLiteAPIData("questionText", AMTools.EscapeCharacters((string)questionNode["label"])));
                    questionDatas.Add(new SQLiteAPIData("reponseQuestion", (int)questionNode["answer"]));
                    questionDatas.Add(new SQLiteAPIData("version", (string)questionNode[s_hash]));
                    questionDatas.Add(new SQLiteAPIData("enabled", (int)questionNode["enabled"] == 1 ? "true" : "false"));

					// A question whose hash equals a stored version goes to the update batch,
					// matched on version; any other goes to the insert batch with the current
					// DLCHash added, so only inserted rows carry DLCHash.
					if(intermQuestionsRow.Any(item => item["version"].AsString == (string)questionNode[s_hash]))
					{ 
						listOfQuestionsUpdate.Add(questionDatas); 
					}
					else
					{
						questionDatas.Add(new SQLiteAPIData("DLCHash", DLCHash));
						listOfQuestions.Add(questionDatas);
					}
                }

                List<SQLiteAPIData> themeDatas = new List<SQLiteAPIData>();
                themeDatas.Add(new SQLiteAPIData("themeID", (int)themeNode[s_id]));
                themeDatas.Add(new SQLiteAPIData("themeName", AMTools.EscapeCharacters((string)themeNode["label"])));
                themeDatas.Add(new SQLiteAPIData("themeChoix1", AMTools.EscapeCharacters((string)themeNode[s_choices][0])));
                themeDatas.Add(new SQLiteAPIData("themeChoix2", AMTools.EscapeCharacters((string)themeNode[s_choices][1])));
                themeDatas.Add(new SQLiteAPIData("version", AMTools.EscapeCharacters((string)themeNode[s_hash])));

				// Themes follow the same version match: an update keyed on version, or an insert
				// carrying DLCHash.
				if(intermThemesRow.Any(item => item["version"].AsString == (string)themeNode[s_hash]))
				{ 
					listOfThemesUpdate.Add(themeDatas); 
				}
				else
				{ 
					themeDatas.Add(new SQLiteAPIData("DLCHash", DLCHash));
					listOfThemes.Add(themeDatas);
				}

                JsonData disruptiveNode = nodeLevel["disruptive"];
                // Only levels that have a disruptive entry touch Perturbateurs here, unlike
                // SaveLDToBDD, which writes an "empty" row for the others.
                if (disruptiveNode.Count > 0)
                {
                    List<SQLiteAPIData> perturbateurDatas = new List<SQLiteAPIData>();
                    perturbateurDatas.Add(new SQLiteAPIData("code", (string)disruptiveNode["code"]));
                    perturbateurDatas.Add(new SQLiteAPIData("quantity", (int)disruptiveNode["quantity"]));
                    perturbateurDatas.Add(new SQLiteAPIData("starModifier", (int)disruptiveNode["starModifier"]));
                    perturbateurDatas.Add(new SQLiteAPIData("themeID", (int)themeNode[s_id]));
                    perturbateurDatas.Add(new SQLiteAPIData("hash", (string)disruptiveNode[s_hash]));

                    // Finds stored rows of this theme whose hash differs from the incoming one,
                    // and deletes them before the insert-or-update choice; the hash is escaped
                    // because it goes inside a quoted literal.
                    List<SQLiteAPIRow> rows = DatabaseHandler.database.SelectItemFromTable("Perturbateurs", "themeID, hash",
                        "hash != '" + EscapeSqlValue((string)disruptiveNode[s_hash]) + "' AND themeID = " + (int)themeNode[s_id]);
                    if (rows.Count > 0)
                    {
                        DatabaseHandler.database.ExecuteNonQuery("DELETE FROM Perturbateurs WHERE hash != '" + EscapeSqlValue((string)disruptiveNode[s_hash]) + "' AND themeID = " + (int)themeNode[s_id] + ";");
                    }

					// Perturbateurs are matched by themeID, not by hash, and updates use themeID
					// as the key. A theme whose old row was just deleted gets the new one inserted.
					if(rows.Count == 0 && intermPerturbRow.Any(item => item["themeID"].AsInt == (int)themeNode[s_id]))
					{ 
						// For example, theme 7 stored with hash a and received with hash b has its
						// row deleted and goes to insert; received with hash a, it goes to update;
						// a theme never stored goes to insert.
						listOfPerturbateursUpdate.Add(perturbateurDatas); 
					}
					else
					{ 
						perturbateurDatas.Add(new SQLiteAPIData("DLCHash", DLCHash));
						listOfPerturbateurs.Add(perturbateurDatas);
					}
                }

                int curNumLevel = (int)nodeLevel["order"];
                List<SQLiteAPIData> newDatas = new List<SQLiteAPIData>();
                // levelID comes from the level's id and numLevel from its order; decorID is
                // written as 0 and recomputed by RecalculateDecorID at the end.
                newDatas.Add(new SQLiteAPIData("levelID", (int)nodeLevel["id"]));
                newDatas.Add(new SQLiteAPIData("themeID", (int)themeNode[s_id]));
                // Step order 1 maps to universe 0, order 2 to universe 1, and so on.
                newDatas.Add(new SQLiteAPIData("universeID", (int)nodeI["order"] - 1));
                newDatas.Add(new SQLiteAPIData("nbQuestions", (int)nodeLevel["questionNumber"]));
                newDatas.Add(new SQLiteAPIData("numLevel", curNumLevel));
                newDatas.Add(new SQLiteAPIData("uneEtoile", (int)nodeLevel[s_stars]["1"]));
                newDatas.Add(new SQLiteAPIData("deuxEtoile", (int)nodeLevel[s_stars]["2"]));
                newDatas.Add(new SQLiteAPIData("troisEtoile", (int)nodeLevel[s_stars]["3"]));
                newDatas.Add(new SQLiteAPIData("fuelMalus", (int)nodeLevel["errorCost"]));
                newDatas.Add(new SQLiteAPIData("decorID", 0));
                // A missing or empty category is stored as "none".
                newDatas.Add(new SQLiteAPIData("category", string.IsNullOrEmpty((string)nodeLevel["category"]) ? "none" : (string)nodeLevel["category"]));
                newDatas.Add(new SQLiteAPIData("rewardAmount", (int)nodeLevel["reward_amount"]));
                newDatas.Add(new SQLiteAPIData("errorMaxFirstStar", (int)nodeLevel["error"]["firstStar"]));
                newDatas.Add(new SQLiteAPIData("errorMaxTotal", (int)nodeLevel["error"]["max"]));
                newDatas.Add(new SQLiteAPIData("version", (string)nodeLevel[s_hash]));

				if(intermLevelRow.Any(item => item["version"].AsString == (string)nodeLevel[s_hash]))
				{ 
					listOfLevelsUpdate.Add(newDatas); 
				}
				else
				{ 
					newDatas.Add(new SQLiteAPIData("DLCHash", DLCHash));
					listOfLevels.Add(newDatas);
				}
            }
			
			if (i <= node["steps"].Count - 1)
			{
				string rewardValue = "";
				string rewardType = "";
				// The step with order 1 gets no wall; every other step gets one built from its own
				// fields.
				if ((int)nodeI["order"] != 1)
				{
					// nextLevel is the smallest level order in the step; for example, orders 12,
					// 10 and 11 give 10.
					int nextLevel = int.MaxValue;
					int order = 0;
					for	(int j = 0 ; j	< nodeI["levels"].Count ; j++)
					{
						order = (int)nodeI["levels"][j]["order"];
						if(order< nextLevel)
						{
							nextLevel = order;
						}
					}		
					
					JsonData rewardNode = nodeI["reward"];
					if (rewardNode.Count > 0)
					{
						rewardValue = (string)rewardNode[0]["value"];
						rewardType = (string)rewardNode[0]["type"];
					}
					wallDatas.Add(new SQLiteAPIData("nbStars", (int)nodeI["stars"]));
					wallDatas.Add(new SQLiteAPIData("nextLevel",  nextLevel));
					wallDatas.Add(new SQLiteAPIData("price", (int)nodeI["price"]));
					wallDatas.Add(new SQLiteAPIData("endStep", (int)nodeI["endStep"]));
					wallDatas.Add(new SQLiteAPIData("version", (string)nodeI[s_hash]));
					wallDatas.Add(new SQLiteAPIData("rewardType", rewardType));
					wallDatas.Add(new SQLiteAPIData("rewardValue", rewardValue));
					// Unlike SaveLDToBDD, each wall row also stores its universeID, as order minus
					// one.
					wallDatas.Add(new SQLiteAPIData("universeID", (int)nodeI["order"] - 1));
					
					if(intermWallRow.Any(item => item["version"].AsString == (string)nodeI[s_hash]))
					{ 
						listOfWallsUpdate.Add(wallDatas); 
					}
					else
					{ 
						wallDatas.Add(new SQLiteAPIData("DLCHash", DLCHash));
						listOfWalls.Add(wallDatas);
					}
				}
				
			}
			if (stickerLoading != null)
			{
				labelLoading.text = loadingString + " : " + (i + 1) + "/" + (node["steps"].Count + 5);
			}
			// One yield per step spreads the parsing over frames and lets the label redraw.
			yield return null;
        }
		int initCount = node["steps"].Count;
        #endregion
        // batchSize is used only by the Questions insert: 150 for base content and 50 when the
        // final DLCHash is not "0"; question updates use 40 and every other write uses 150.
        int batchSize = 150;
		if( DLCHash != "0")
		{
			batchSize = 50;
		}
		
		#region Fill local BDD with previously computed Datas
		// Tables are written in the order Themes, Perturbateurs, Wall, Questions, Levels, with a
		// yield after each so the label can update.
		if (listOfThemes.Count > 0)
		{
			DatabaseHandler.database.InsertValues("Themes", listOfThemes, 150);
		}
		if (listOfThemesUpdate.Count > 0)
		{
			DatabaseHandler.database.MutlipleUpdateTable("Themes", listOfThemesUpdate, "version", 150);
		}

		if (stickerLoading != null)
		{
			labelLoading.text = loadingString + " : " + (initCount + 1) + "/" + (initCount + 5);
		}
		yield return null;

		if (listOfPerturbateurs.Count > 0)
		{
			DatabaseHandler.database.InsertValues("Perturbateurs", listOfPerturbateurs, 150);
		}
		if (listOfPerturbateursUpdate.Count > 0)
		{
			// Perturbateur updates are keyed on themeID, and every other table's updates on
			// version.
			DatabaseHandler.database.MutlipleUpdateTable("Perturbateurs", listOfPerturbateursUpdate, "themeID", 150);
		}
		
		if (stickerLoading != null)
		{
			labelLoading.text = loadingString + " : " + (initCount + 2) + "/" + (initCount + 5);
		}
		yield return null;
		
		if (listOfWalls.Count > 0)
		{
			DatabaseHandler.database.InsertValues("Wall", listOfWalls, 150);
		}
		if (listOfWallsUpdate.Count > 0)
		{
			DatabaseHandler.database.MutlipleUpdateTable("Wall", listOfWallsUpdate, "version", 150);
		}

		if (stickerLoading != null)
		{
			labelLoading.text = loadingString + " : " + (initCount + 3) + "/" + (initCount + 5);
		}
		yield return null;

		if (listOfQuestions.Count > 0)
		{
			DatabaseHandler.database.InsertValues("Questions", listOfQuestions, batchSize);
		}
		if (listOfQuestionsUpdate.Count > 0)
		{
			DatabaseHandler.database.MutlipleUpdateTable("Questions", listOfQuestionsUpdate, "version", 40);
		}

		if (stickerLoading != null)
		{
			labelLoading.text = loadingString + " : " + (initCount + 4) + "/" + (initCount + 5);
		}
		yield return null;

		if (listOfLevels.Count > 0)
		{
			DatabaseHandler.database.InsertValues("Levels", listOfLevels, 150);
		}
		if (listOfLevelsUpdate.Count > 0)
		{
			DatabaseHandler.database.MutlipleUpdateTable("Levels", listOfLevelsUpdate, "version", 150);
		}
		
		if (stickerLoading != null)
		{
			labelLoading.text = loadingString + " : " + (initCount + 5) + "/" + (initCount + 5);
		}
		#endregion

		// Unlocks level 1 of this DLCHash; the hash is escaped because it sits inside a quoted
		// literal.
		DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>( ){ new SQLiteAPIData( "unlocked","true") }, "DLCHash = '" + EscapeSqlValue(DLCHash) + "' AND numLevel = 1" );
        
        Debug.LogError("========== End of Update LD in Local BDD ... ==========");
        // Recomputed here because the rows above were written with decorID 0.
        PartialLevelBuilder.RecalculateDecorID();
        PartialLevelBuilder.RecalculateWallsID();
        // LDUpdated is set before the Parametres write and the event, which releases Init_CR.
        LDUpdated = true;
        // Stores App_hash as the value of the distantID key in Parametres.
        DatabaseHandler.database.UpdateTable("Parametres", new List<SQLiteAPIData>{ new SQLiteAPIData("key", "distantID"), new SQLiteAPIData("value", SQ.API.Infos.App_hash) }, "key = 'distantID'");

        UpdateLDFinished(DLCHash);
    }

    /// <summary>
    /// The null check makes raising the event with no subscribers do nothing.
    /// </summary>
    public void UpdateLDFinished(string DLCHash)
    {
        if (OnUpateLDFinished != null)
        {
            OnUpateLDFinished(DLCHash);
        }
    }


    #region Pub

    /// <summary>
    /// Decides whether the start ad is shown: never on first launch, and otherwise not once two
    /// have been counted within a day of LastStartAD.
    /// </summary>
    private void PubPop()
    {
        canContinue = false;

        if (SQ.API.Infos.firstLaunch)
        {
            SQ.API.Infos.needToSeeAds = false;
        }
        else
        {
            // Defaults for the first non-first launch: now as the last ad time, and zero ads
            // counted.
            if (!PlayerPrefs.HasKey("LastStartAD"))
            {
                PlayerPrefs.SetString("LastStartAD", DateTime.Now.ToString());
            }
            if (!PlayerPrefs.HasKey("NBStartAD"))
            {
                PlayerPrefs.SetInt("NBStartAD", 0);
            }

            DateTime lastStartAd = DateTime.Parse(PlayerPrefs.GetString("LastStartAD"));
            int nbPubShowned = PlayerPrefs.GetInt("NBStartAD");
            // For example, a last ad 10 h ago with a count of 2 skips the ad, while 30 h ago
            // resets the count to 0; needToSeeAds is only ever set false here, never true.
            if ((DateTime.Now - lastStartAd).TotalDays < 1 && nbPubShowned >= 2)
            {
                SQ.API.Infos.needToSeeAds = false;
            }
            else if ((DateTime.Now - lastStartAd).TotalDays >= 1)
            {
                PlayerPrefs.SetInt("NBStartAD", 0);
            }
        }

        if (SQ.API.Infos.needToSeeAds)
        {
            // Sound is muted while the ad runs; each callback that releases canContinue restores
            // it.
            AudioListener.volume = 0;

            // Both AD2Play handlers are detached inside each of them, so each PubPop gets one
            // result.
            AD2Play.OnAdClosed += PubSuccedCallBack;
            AD2Play.OnErrorOccured += PubFailCallBack;

            // Configure gets a different first argument when Xitti.IsTablet reports a tablet.
            if (!Xitti.IsTablet())
            {
                AD2Play.Configure("www.phone-app.example/start", SQ.API.Infos.myAppHash, "SpeedQuizz");
            }
            else
            {
                AD2Play.Configure("www.tablet-app.example/start", SQ.API.Infos.myAppHash, "SpeedQuizz");
            }

            AD2Play.showAd(AD2Play.Positions.FullScreen, "");
        }
        else
        {
            this.canContinue = true;
        }
    }

    /// <summary>
    /// Counts the ad and stamps LastStartAD, which feeds the two-per-day check in PubPop.
    /// </summary>
    private void PubSuccedCallBack()
    {
        AudioListener.volume = 1;

        Xitti.SetPage("Lancement::Publicite-Interstitiel");

        PlayerPrefs.SetInt("NBStartAD", PlayerPrefs.GetInt("NBStartAD") + 1);
        PlayerPrefs.SetString("LastStartAD", DateTime.Now.ToString());
        canContinue = true;
        AD2Play.OnAdClosed -= PubSuccedCallBack;
        AD2Play.OnErrorOccured -= PubFailCallBack;
    }

    /// <summary>
    /// On error, falls back to a Chartboost interstitial at the Startup location; the handlers it
    /// adds are the ones that release canContinue.
    /// </summary>
    private void PubFailCallBack(string error, AD2Play.ErrorCode errorCode)
    {
        Debug.LogError(errorCode + " : " + error);

        Chartboost.didFailToLoadInterstitial += HandledidFailToLoadInterstitial;
        Chartboost.didCloseInterstitial += HandledidCloseInterstitial;
        Chartboost.didClickInterstitial += HandledidClickInterstitial;
        Chartboost.didDismissInterstitial += HandledidDismissInterstitial;
        Chartboost.didDisplayInterstitial += DidDisplayInterstitial;

        CBHandler.ShowInterstitial(CBLocation.Startup);

        AD2Play.OnAdClosed -= PubSuccedCallBack;
        AD2Play.OnErrorOccured -= PubFailCallBack;
    }

    // Unable to present interstitial
    void HandledidFailToLoadInterstitial(CBLocation location, CBImpressionError error)
    {
        // Each of the four Chartboost outcomes restores the volume and releases canContinue;
        // DisableChartboostEvents detaches them once Init_CR moves on.
        Debug.Log("Failed to load " + location + " with error " + error);
        AudioListener.volume = 1;
        canContinue = true;
    }

    // Interstitial get dismissed !
    void HandledidDismissInterstitial(CBLocation location)
    {
        Debug.Log("Dismissed " + location);
        AudioListener.volume = 1;
        canContinue = true;
    }

    void HandledidClickInterstitial(CBLocation location)
    {
        Debug.Log("Clicked " + location);
        AudioListener.volume = 1;
        canContinue = true;
    }

    void HandledidCloseInterstitial(CBLocation location)
    {
        Debug.Log("Closed " + location);
        AudioListener.volume = 1;
        canContinue = true;
    }

    void DidDisplayInterstitial(CBLocation location)
    {
        // Counts the impression the same way as PubSuccedCallBack, but leaves canContinue to the
        // close, dismiss, click or fail handlers.
        Debug.Log("Should display " + location);
        AudioListener.volume = 0;

        Xitti.SetPage("Lancement::Publicite-Interstitiel");

        PlayerPrefs.SetInt("NBStartAD", PlayerPrefs.GetInt("NBStartAD") + 1);
        PlayerPrefs.SetString("LastStartAD", DateTime.Now.ToString());
    }

    private void DisableChartboostEvents()
    {
        Debug.Log("DISABLE CHARTBOOST EVENTS FOR STARTUP");

        Chartboost.didFailToLoadInterstitial -= HandledidFailToLoadInterstitial;
        Chartboost.didCloseInterstitial -= HandledidCloseInterstitial;
        Chartboost.didClickInterstitial -= HandledidClickInterstitial;
        Chartboost.didDismissInterstitial -= HandledidDismissInterstitial;
        Chartboost.didDisplayInterstitial -= DidDisplayInterstitial;
    }

    #region Moplub Delegates
    /// <summary>
    /// These handlers share canContinue and the NBStartAD and LastStartAD counters with the ad
    /// callbacks above.
    /// </summary>
    private void interstitialDidLoadAdEvent()
    {
        MoPubAdLoaded = true;
        Debug.Log("AD Loaded");
    }

    // Unable to present interstitial
    private void interstitialDidFailToLoadAdEvent()
    {
        // A failed load restores the volume and releases canContinue without counting an ad.
        Debug.Log("Ad fail to load");
        AudioListener.volume = 1;
        canContinue = true;
    }

    // Interstitial get dismissed !
    private void interstitialDidDismissEvent()
    {
        // Counts the ad and stamps LastStartAD, like PubSuccedCallBack, before releasing
        // canContinue.
        Debug.Log("User closed ad");
        AudioListener.volume = 0;

        Xitti.SetPage("Lancement::Publicite-Interstitiel");

        PlayerPrefs.SetInt("NBStartAD", PlayerPrefs.GetInt("NBStartAD") + 1);
        PlayerPrefs.SetString("LastStartAD", DateTime.Now.ToString());
        canContinue = true;
    }

    //presented but not loaded ad anymore
    private void interstitialDidExpireEvent()
    {
        // Clears MoPubAdLoaded, restores the volume and releases canContinue.
        Debug.Log("Ad expired");
        MoPubAdLoaded = false;
        AudioListener.volume = 1;
        canContinue = true;
    }

    #endregion
    #endregion
}
