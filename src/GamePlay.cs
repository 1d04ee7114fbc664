/*
 * Runs one round of a two-choice quiz: OnEnable resets the round, logs a StatsParties row, builds
 * the question labels and shows the first question. Each answer goes through AnswerQuestion into
 * HandleAnswer, which adds an entry to the round's JSON record, updates the streak, music speed,
 * fuel and failure counts, then starts RoutineFinQuestion. That coroutine moves to the next
 * question, re-queues wrongly answered ones once the list runs out, or calls EndLevel. EndLevel,
 * PrematureEndLevel and ForceEndParty each finish the record and either send it through the API or
 * queue it in the DatasParties table, then call CreateDataJSON so a fresh record is ready. Bonus
 * and disruptor events subscribed in Awake fill the per-answer buffers, which HandleAnswer empties
 * after every answer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using FenreTorCore;
using SimpleJSON;

/// <summary>
/// Single scene component exposed through the static instance field, which Awake sets, so static
/// members such as gameTime work only once the component has woken.
/// </summary>
public class GamePlay : MonoBehaviour
{
    private List<Theme> themes = null;
    private Theme chosenTheme = null;

    public AudioClip shortFreezeSound;
    public AudioClip mediumFreezeSound;
    public AudioClip longFreezeSound;

    public DevicesPanels devicesPanels = null;

    public Transform redbtn;
    public Transform greenbtn;

    public GameObject yellowButton;

    public GameObject perturbateurFreezeObjectLeft, perturbateurFreezeObjectRight;

    public TweenScale decorTweenScale, chronoTweenScale;

    public List<TweenScale> perturbateurMiniGameTweenScale;
    public List<TweenPosition> perturbateurMiniGameTweenPosition;
    public List<GameObject> perturbateurMiniLabelGameObjectScalable;

    /// <summary>
    /// Number of question objects in totalQuestions that the round walks through; it grows by one
    /// for each wrong question re-queued at the end of the list.
    /// </summary>
    public int nbQuestions = 3;
    /// <summary>
    /// Question count at the start of the round, kept as the denominator for the progress bar even
    /// after wrong questions are re-queued.
    /// </summary>
    private int initialNbQuestions = 3;
    private int saveNbQuestions = -1;
    /// <summary>
    /// Index into totalQuestions of the question on screen; it is -1 until the first NextQuestion
    /// call moves it to 0.
    /// </summary>
    private int currentQuestion = -1;
    public Transform questionStarPanel;    //[non sérialisé]
    private List<GameObject> questionStars = new List<GameObject>();
    //[non sérialisé]
    private UILabel[] labelsQuestions = null;
    private int currentLabelQuestion = 0;
    private GameObject prefabQuestion = null;
    private GameObject parentQuestions = null;
    private List<Question> questions = null;
    private List<Question> tempQuestions = null;
    /// <summary>
    /// Correct answers still needed, counting down from the level's question count; Update turns it
    /// into progress bar progress.
    /// </summary>
    public int nbSuccessToWin = 3;
    public UILabel[] choix = null;
    //[non sérialisé]
    private UITexture[] choixSprites = null;
    public CustomProgressBar progressBar = null;
    private ChronoScript chrono = null;
    private UILabel chronoLabelStrong = null;
    private UILabel chronoLabel = null;
    private Transform goodTransform = null;
    private Transform wrongTransform = null;
    /// <summary>
    /// Question label objects in play order: the shuffled level questions first, then any re-queued
    /// wrong ones.
    /// </summary>
    private List<GameObject> totalQuestions;
    /// <summary>
    /// Questions answered wrongly and not yet answered correctly; HandleAnswer removes the current
    /// question before re-adding it on a new mistake.
    /// </summary>
    private List<GameObject> wrongQuestions;
    /// <summary>
    /// Blocks a second answer to the same question; set on the first press and cleared by CanAnswer
    /// once the next question's tween has had time to run.
    /// </summary>
    private bool answeringQuestion = false;
    private int totalTime = 0;

    /// <summary>
    /// Starts at 5 each round and grows by 2 every time wrong questions are re-queued.
    /// </summary>
    private int malusMultiplier = 5;
    public AudioSource inGameMusicLoop = null;
    public AudioClip[] badAnwserSound = null;
    public AudioSource goodAnswerSound = null;

    /// <summary>
    /// Music speed steps; actualSpeed indexes this array, moves up one on each correct answer and
    /// down one on each wrong one, and stays within its bounds.
    /// </summary>
    public int[] vitesseMusique = {50, 75, 100, 125, 150};
    /// <summary>
    /// OnEnable resets this to the index of the value 100, which is 2 for the default array.
    /// </summary>
    private int actualSpeed = 2;
    private int successiveWin = 0, successiveFail = 0;
    /// <summary>
    /// Wrong answers this round, compared against the level's failLimitQuit in HandleAnswer and
    /// failLimitNoQuit in EndLevel.
    /// </summary>
    public static int nbFailed = 0;
    public static event Action OnNewGame = null;

    public DoubleSideText flipCoin;
    /// <summary>
    /// tempJSON is the round record that gets saved, and originalJSON points at the same node;
    /// bonusJSON and perturbateurJSON hold the bonus and disruptor hashes for the answer in
    /// progress.
    /// </summary>
    private JSONNode originalJSON, tempJSON, bonusJSON, perturbateurJSON;

    /// <summary>
    /// True when the PlayerPrefs key firstLaunch exists and equals 0; while set, running out of
    /// fuel refills the tank instead of ending the round.
    /// </summary>
    private bool firstLaunch = false;

    /// <summary>
    /// Remember whether UpdateAnswerText shrank the answer fonts and by which factor, so the
    /// matching enlargement can be applied later.
    /// </summary>
    private bool fontResized = false, fullResized = false;

    /// <summary>
    /// Score calculate 
    /// </summary>
    public static int idPartie = 0;
    /// <summary>
    /// Last total time stored from the chrono when an answer was handled.
    /// </summary>
    public static int gameTime { get { return instance.totalTime; } }
    /// <summary>
    /// Percentage from the last save callback, filled by HandleOnSaveFinished.
    /// </summary>
    public static int percentBetter;
    private List<SQLiteAPIData> lastRequest = new List<SQLiteAPIData>();

    public DoubleSideText sticker3D;
    /// <summary>
    /// Realtime level
    /// </summary>
    float startLevelTime = 0;

    public ShopHandler shopHandler;
    public MicroPopupHandler carCrashPopupHandler;
    public GameObject carCrashPopup;
    public AudioClip carCrashSound;
    public float timeDisplayReglette;
    /// <summary>
    /// Set in Awake; the static accessors and other scripts reach the running round through it.
    /// </summary>
    public static GamePlay instance;
    public ComboReward comboReward;


    /// <summary>
    /// Raises OnNewGame for any listeners at the start of each round before the state is reset.
    /// </summary>
    private void NewGame()
    {
        if (OnNewGame != null)
            OnNewGame();
    }

    /// <summary>
    /// Marks the record as a success and then runs the normal end-of-level path, so the record is
    /// saved and the stats screen opens.
    /// </summary>
    public void DebugFinishLevel()
    {
        tempJSON["success"].AsInt = 1;
        EndLevel();
    }

    /// <summary>
    /// Converts the save result fraction into a rounded percentage, so 0.734 gives 73; a result of
    /// zero or less is replaced with the fixed value 69.
    /// </summary>
    private void HandleOnSaveFinished(string timestamp, float stat)
    {
        Debug.LogWarning("Better Than " + (stat * 100) + "%");
        percentBetter = Mathf.RoundToInt(stat * 100);
        if(percentBetter <= 0)
            percentBetter = 69;
    }

    private void DisplayTutoBonus()
    {
    }

    /// <summary>
    /// Subscribes to the save callback and to the bonus and disruptor events. Those handlers write
    /// into the JSON buffers that CreateDataJSON creates, so they depend on OnEnable having run
    /// first.
    /// </summary>
    void Awake()
    {
        instance = this;
        SQ.API.GAME.OnSaveFinished += HandleOnSaveFinished;
        BonusHandler.OnFreeze += HandleOnFreeze;
        BonusHandler.OnSlow += HandleOnSlow;
        PerturbateurHandler.OnPerturbateur += HandleOnPerturbateur;

    }

    /// <summary>
    /// Replaces the disruptor buffer with a one-element array holding the current level's disruptor
    /// hash, so the next answer entry records that disruptor once.
    /// </summary>
    void HandleOnPerturbateur()
    {
        perturbateurJSON = JSONNode.Parse("[{hash : " + GameStatus.level.perturbateur.hash + "}]");
    }

    /// <summary>
    /// Appends to bonusJSON the hash of every shop bonus item whose code contains the slow
    /// identifier; assigning at index Count adds to the end of the JSON array.
    /// </summary>
    void HandleOnSlow()
    {
        Debug.LogWarning("HandleOnSlow");
        foreach (SQ_API_ITEM_Bonus sqbonus in shopHandler.listBonusItems)
        {
            Debug.Log("Code : " + sqbonus.code + " // LookingFor : " + ShopHandler.slowLabelIdentifier);
            if (sqbonus.code.Contains(ShopHandler.slowLabelIdentifier))
            {
                bonusJSON[bonusJSON.Count] = sqbonus.hash;
            }
        }
    }

    /// <summary>
    /// Does the same as HandleOnSlow but matches the freeze identifier, adding those item hashes to
    /// the current answer's bonus list.
    /// </summary>
    void HandleOnFreeze()
    {
        Debug.LogWarning("HandleOnFreeze");
        foreach (SQ_API_ITEM_Bonus sqbonus in shopHandler.listBonusItems)
        {
            Debug.Log("Code : " + sqbonus.code + " // LookingFor : " + ShopHandler.slowLabelIdentifier);
            if (sqbonus.code.Contains(ShopHandler.freezeLabelIdentifier))
            {
                bonusJSON[bonusJSON.Count] = sqbonus.hash;
            }
        }
    }

    /// <summary>
    /// Shuffles the list in place with a Fisher-Yates pass. For three items, n goes to 2 and index
    /// 2 swaps with a random index from 0 to 2, then n goes to 1 and index 1 swaps with index 0 or
    /// 1. The list passed from CreateQuestionsUILabels is the level's own list object, so its order
    /// changes too.
    /// </summary>
    public void Shuffle(ref List<Question> list)
    {
        System.Random rnd = new System.Random();
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rnd.Next(n + 1);
            Question value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Builds a new round record from a template, then fills in the level, theme, version and play
    /// date. The success and time fields keep their placeholder text until an end path overwrites
    /// them. The bonus and disruptor buffers are reset as well, so this must run before anything
    /// can fire a disruptor for the new round.
    /// </summary>
    private void CreateDataJSON()
    {
        Debug.LogWarning("CREATE DATA JSON");
        string template = "{levelHash: \" Identifiant du level \", themeHash: \" Identifiant du thème \", versionHash: \" Identifiant de la version \", playDate: \" Date de la partie \", success: \" 1 ou 0 \", finished: \" 1 ou 0 \", totalRealTime: \" Temps total de la partie en miliseconde \",totalBonusTime: \" Temps total de la partie en miliseconde avec les bonus\", answers:[    }";
        originalJSON = tempJSON = JSONNode.Parse(template);

        bonusJSON = JSONNode.Parse("[]");
        perturbateurJSON = JSONNode.Parse("[]");

        tempJSON["levelHash"] = GameStatus.level.hash;
        tempJSON["themeHash"] = GameStatus.level.theme.hash;
        tempJSON["versionHash"] = SQ.API.Infos.App_hash;
        // The play date is UTC, with month and day not zero-padded and the hour in 24-hour form.
        tempJSON["playDate"] = DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss");
        tempJSON["finished"].AsInt = 0;
    }

    /// <summary>
    /// Resets a round whenever the component is enabled. The order matters: AffectPanels must run
    /// before the chrono and answer labels are used, CreateDataJSON must run before NextQuestion so
    /// a disruptor fired there lands in the new buffers, and CreateQuestionsUILabels must run
    /// before NextQuestion indexes totalQuestions.
    /// </summary>
    void OnEnable()
    {
        NewGame();

        startLevelTime = Time.time;

        fontResized = false;
        if (PlayerPrefs.HasKey("firstLaunch") && PlayerPrefs.GetInt("firstLaunch") == 0)
        {
            firstLaunch = true;
        }
        else
        {
            firstLaunch = false;
        }

        progressBar.progress = 0;

        // With no level selected, the first level in the list is used.
        if (GameStatus.level == null) GameStatus.level = GameStatus.levels[0];
        nbQuestions = GameStatus.level.nbQuestions;
        
        AffectPanels();

        // Finds the last step equal to 100, so the music speed starts at normal.
        for (int i = 0; i < vitesseMusique.Length; i++)
        {
            if (vitesseMusique[i] == 100)
            {
                actualSpeed = i;
            }
        }
        chronoLabelStrong.text = "00:00";
        chronoLabel.text = "00:00";
        CalculEcartQuestions();
        chrono.score = 0;
        successiveWin = 0;
        successiveFail = 0;
        nbFailed = 0;
        GameStatus.nbStars = 3;
        answeringQuestion = false;
        // On sauvegarde les infos de la partie (date de la partie)
        List<SQLiteAPIData> actualiserData = new List<SQLiteAPIData>();
        SQLiteAPIData data = new SQLiteAPIData("datePartie", DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss"));
        actualiserData.Add(data);
        actualiserData.Add(new SQLiteAPIData("numLevel", GameStatus.level.numLvl));
        DatabaseHandler.database.InsertValues("StatsParties", actualiserData);


        // On récupère l'idPartie de la partie que l'on vient de sauvegarder
        idPartie = (int)DatabaseHandler.database.SelectItemFromTable("StatsParties", "partieID", "partieID = (SELECT MAX(partieID) FROM StatsParties)", 1)[0].FindData("partieID").dataValue;

        Theme theme = GameStatus.level.theme;
        chosenTheme = theme;
        // Destroy only takes effect at the end of the frame, so last round's labels are still
        // children while the new ones are added.
        for (int i = 0; i < parentQuestions.transform.childCount; ++i)
        {
            Destroy(parentQuestions.transform.GetChild(i).gameObject);
        }
        
        // Both counts start at the level's value; CreateQuestionsUILabels may lower them when the
        // level has fewer questions.
        nbSuccessToWin = GameStatus.level.nbQuestions;
        initialNbQuestions = GameStatus.level.nbQuestions;
        CreateQuestionsUILabels(false);
        QuestionsTweener.InitQuestionsState(parentQuestions.transform);
        malusMultiplier = 5;
        totalTime = 0;
        currentQuestion = -1;
        currentLabelQuestion = 0;

        CreateDataJSON();

        UpdateAnswerText();
        // The first NextQuestion moves currentQuestion from -1 to 0 and enables the answer
        // colliders directly.
        NextQuestion();

        // ON MET A JOUR LE PERTURBATEUR INVERSE
        GameObject answer1 = choix[0].transform.parent.parent.FindChild("Circle").gameObject;
        GameObject answer2 = choix[1].transform.parent.parent.FindChild("Circle").gameObject;
        PerturbateurLight.Execute(totalQuestions[currentQuestion].GetComponent<QuestionProperty>().reponseID, answer1, answer2);

        // Disruptor state is reset after the first question is shown, for every round.
        PerturbateurFreeze.ResetState(this);
        PerturbateurMiniGame.ResetState(this);
        PerturbateurMiniLabel.ResetState(this);
        PerturbateurPermutation.SetQuantity();
        PerturbateurLight.SetQuantity();
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame: with no fuel left outside first launch, the round is abandoned.
        if (GameStatus.fuel <= 0 && !firstLaunch)
        {
            ForceEndParty();
        }

        // Stars follow the chrono only while the level is played, as the chrono does: once the
        // level has ended they are the ones EndLevel settled.
        if (chrono.running && GameStatus.status == GameStatus.Status.Game)
        {
            // Lower chrono scores earn more stars. With thresholds of 30, 45 and 60 for three, two
            // and one star, a score of 50 gives one star and a score of 70 gives none.
            if (chrono.score < GameStatus.level.score.scoreEtoile3)
                GameStatus.nbStars = 3;
            else if (chrono.score < GameStatus.level.score.scoreEtoile2)
                GameStatus.nbStars = 2;
            else if (chrono.score < GameStatus.level.score.scoreEtoile1)
                GameStatus.nbStars = 1;
            else
                GameStatus.nbStars = 0;
        }

        // When the level sets no one-star threshold, at least one star is guaranteed while
        // playing.
        if (GameStatus.level.score.scoreEtoile1 == 0 && GameStatus.status == GameStatus.Status.Game)
            GameStatus.nbStars = Mathf.Max(GameStatus.nbStars, 1);

        // Eases the bar toward the share of correct answers already given. With 5 questions and 2
        // still needed, the target is 0.6, and each frame closes about deltaTime × 10 of the
        // remaining gap.
        progressBar.progress = Mathf.Lerp(progressBar.progress, 1.0f - (float)nbSuccessToWin / (float)initialNbQuestions, Time.deltaTime * 10);
    }

    /// <summary>
    /// Abandons the round: the record is saved with success and finished set to 0, either online or
    /// queued in DatasParties marked as not sent. A fresh record is then built, navigation returns
    /// to the menu and the latest StatsParties row is marked not completed.
    /// </summary>
    private void ForceEndParty()
    {
        tempJSON["totalRealTime"] = ((int)chrono.score).ToString();
        tempJSON["totalBonusTime"] = ((int)chrono.score).ToString();
        tempJSON["success"].AsInt = 0;
        tempJSON["finished"].AsInt = 0;
        GameStatus.gameNav.HUDHider.OpenHUD();
        if (SQ.API.Infos.internetReachable)
            SQ.API.GAME.Save(tempJSON);
        else
            DatabaseHandler.database.InsertValues("DatasParties", new List<SQLiteAPIData>() {
                                                                        new SQLiteAPIData("json", AMTools.EscapeCharacters(tempJSON.ToString())),
                                                                        new SQLiteAPIData("sended", "false"),
                                                                        new SQLiteAPIData("playDate", tempJSON["playDate"].Value) });

        CreateDataJSON();

        // Puts the answer IDs back to 1 on the first button and 0 on the second, because
        // HandleAnswer compares pressed IDs against these values.
        choix[0].GetComponent<AnswerButtonProperty>().answerID = 1;
        choix[1].GetComponent<AnswerButtonProperty>().answerID = 0;

        GameStatus.root2D.GetComponent<GameNavigation>().AbandonGame();
        GameStatus.root2D.SendMessage("GoMenu", SendMessageOptions.DontRequireReceiver);

        SQLiteAPIData data = new SQLiteAPIData("completed", "false");
        DatabaseHandler.database.UpdateTable("StatsParties", new List<SQLiteAPIData>() { data }, "partieID = (SELECT MAX(partieID) FROM StatsParties)");
        // POPUP CrashCar
        if (GameStatus.fuel <= 0)
        {
            // The fuel popup is shown only when the abandon came from an empty tank.
            PopupHandler.CheckFuelPopUpStatic();
        }
        AudioController.PlayEffect(carCrashSound);
        GameStatus.gameNav.HUDHider.OpenHUDShop();
        GameStatus.gameNav.HUDHider.OpenHUD();
    }

    /// <summary>
    /// Marks the latest round row as not completed when the app quits.
    /// </summary>
    void OnApplicationQuit()
    {
        SQLiteAPIData data = new SQLiteAPIData("completed", "false");
        DatabaseHandler.database.UpdateTable("StatsParties", new List<SQLiteAPIData>() { data }, "partieID = (SELECT MAX(partieID) FROM StatsParties)");
    }

    void OnApplicationPause(bool pause)
    {
        // Pausing the app abandons the round, except while the firstLaunch key is missing or 0;
        // resuming does nothing.
        if (pause && PlayerPrefs.HasKey("firstLaunch") && PlayerPrefs.GetInt("firstLaunch") != 0)
        {
            ForceEndParty();
        }
    }

    // [SERAIALIZED]
    private void QuestionRendered()
    {
        choix[0].collider.enabled = true;
        choix[1].collider.enabled = true;
        chrono.ResumeChrono();
    }

    // [SERIALIZED]
    public void AnswerQuestion(int answerPressed)
    {
        if (PerturbateurFreeze.enabled)
            PerturbateurFreeze.Click();

        if (!PerturbateurFreeze.enabled)
            if (nbSuccessToWin > 0)
            {
                if (!answeringQuestion)
                {
                    BonusHandler.UnFreeze();
                    answeringQuestion = true;
                    int id = answerPressed;
                    List<SQLiteAPIData> actualiserData = new List<SQLiteAPIData>();
                    // The pressed button's ID is correct when it matches the reponseID stored on
                    // the current question object.
                    if (id == totalQuestions[currentQuestion].GetComponent<QuestionProperty>().reponseID)
                    {
                        HandleAnswer(true, id);
                    }
                    else
                    {
                        HandleAnswer(false, id);
                    }
                }
                // The freeze disruptor gets a chance to run after every press while answers are
                // still needed, even when the press was ignored.
                PerturbateurFreeze.Execute(this);
            }
    }

    private void HandleAnswer(bool success, int idAnswer)
    {
        SQLiteAPIData data = new SQLiteAPIData("partieID", GamePlay.idPartie);       // On récupère le numéro de la partie dès son ouverture

        // The chrono is ended before timeInt is read, so both time fields hold the answer's final
        // time.
        chrono.SetEnd();
        JSONNode anAnswer = JSON.Parse("{\"questionHash\" : '' , \"realTime\" : '' , \"success\" : '', \"bonus\" : [], \"disruptive\" : []}");
        anAnswer["questionHash"] = totalQuestions[currentQuestion].GetComponent<QuestionProperty>().hash;
        anAnswer["realTime"] = chrono.timeInt.ToString();
        anAnswer["bonusTime"] = chrono.timeInt.ToString();
        // The buffers are attached to the entry and then replaced below with new empty arrays, so
        // each answer carries only the bonuses and disruptors used during it.
        anAnswer["bonus"] = bonusJSON;
        anAnswer["disruptive"] = perturbateurJSON;
        anAnswer["success"] = success ? "1" : "0";

        tempJSON["answers"][tempJSON["answers"].Count] = anAnswer;
        bonusJSON = JSON.Parse("[]");
        perturbateurJSON = JSONNode.Parse("[]");

        // Answering a re-queued question takes it off the wrong list; a new mistake adds it back
        // further down.
        if (wrongQuestions.Count > 0)
        {
            for (int i = 0; i < wrongQuestions.Count; ++i)
            {
                if (wrongQuestions[i].GetComponent<QuestionProperty>().id == totalQuestions[currentQuestion].GetComponent<QuestionProperty>().id)
                {
                    wrongQuestions.RemoveAt(i);
                }
            }
        }

        if (!success)
        {
            // With a factor of 2 the label reads "FAUX : -2 litres"; a factor of 1 or 0 uses
            // "litre", and a negative factor shows only "FAUX".
            string lastS = GameStatus.level.fuelMalusFactor > 1 ? " litres" : " litre";
            if (GameStatus.level.fuelMalusFactor >= 0)
                flipCoin.StartSimpleDisplay("FAUX : -" + (1 * GameStatus.level.fuelMalusFactor) + lastS, timeDisplayReglette);
            else
                flipCoin.StartSimpleDisplay("FAUX", timeDisplayReglette);
        }
        if (success)
        {
            if (actualSpeed < vitesseMusique.Length - 1)
            {
                actualSpeed++;
            }
            nbSuccessToWin--;
            successiveWin++;

            // The combo reward plays on every fourth correct answer in a row: the 4th, 8th, 12th
            // and so on.
            if (successiveWin % 4 == 0)
            {
                comboReward.StartRewardAnimation(0f);
            }

            AudioController.PlayEffect(goodAnswerSound);

            // The green marker moves onto the pressed choice, the other choice's tweens are cut,
            // and the pressed one replays its scale tween.
            redbtn.gameObject.SetActive(false);
            greenbtn.gameObject.SetActive(true);
            for (int i = 0; i < choix.Length; ++i)
            {
                if (choix[i].GetComponent<AnswerButtonProperty>().answerID == idAnswer)
                {
                    greenbtn.position = choixSprites[i].transform.position;
                    if (i == 0)
                        choixSprites[1].transform.GetComponent<TweenEndEventTool>().CutTweens(true);
                    else
                        choixSprites[0].transform.GetComponent<TweenEndEventTool>().CutTweens(true);

                    choixSprites[i].transform.GetComponent<TweenEndEventTool>().PlayTweenGroup(1);
                    TweenScale tween = choix[i].transform.parent.GetComponent<TweenScale>();
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
            }
            totalTime = (int)chrono.score;
            successiveFail = 0;
            // A correct answer moves on with no delay; a wrong one waits about a second so the
            // penalty can be seen.
            StartCoroutine(RoutineFinQuestion(0));
        }
        else
        {
            if (actualSpeed > 0) actualSpeed--;
            successiveWin = 0;
            AudioController.PlayEffect(badAnwserSound[UnityEngine.Random.Range(0, badAnwserSound.Length)]);
            wrongQuestions.Add(totalQuestions[currentQuestion]);
            redbtn.gameObject.SetActive(true);
            greenbtn.gameObject.SetActive(false);
            for (int i = 0; i < choix.Length; ++i)
            {
                if (choix[i].GetComponent<AnswerButtonProperty>().answerID == idAnswer)
                {
                    redbtn.position = choixSprites[i].transform.position;
                    if (i == 0)
                        choixSprites[1].transform.GetComponent<TweenEndEventTool>().CutTweens(true);
                    else
                        choixSprites[0].transform.GetComponent<TweenEndEventTool>().CutTweens(true);

                    choixSprites[i].transform.GetComponent<TweenEndEventTool>().PlayTweenGroup(1);
                    TweenScale tween = choix[i].transform.parent.GetComponent<TweenScale>();
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
            }
            totalTime = (int)chrono.score;
            string datetime = System.DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss");
            int currentFuel = GameStatus.fuel;
            int malus = 0;
            // Fuel is charged only when the level sets a positive factor and some fuel is left.
            // The loss is capped at what remains: with 3 fuel and a factor of 5, the loss is 3 and
            // fuel becomes 0; with 10 fuel, the loss is 5 and fuel becomes 5.
            if (GameStatus.level.fuelMalusFactor > 0 && currentFuel > 0)
            {
                malus = GameStatus.level.fuelMalusFactor;
                // When the tank was full before this loss, the current time is stored under
                // lastUpdateFuel.
                if (GameStatus.isFuelFull)
                {
                    DatabaseHandler.database.UpdateTable("Parametres", new List<SQLiteAPIData>
                        {
                            new SQLiteAPIData("key", "lastUpdateFuel"),
                            new SQLiteAPIData("value", datetime)
                        }, "key = 'lastUpdateFuel'");
                }
                if (currentFuel < malus)
                {
                    malus = currentFuel;
                    currentFuel = 0;
                }
                else
                    currentFuel -= malus;

                SQLiteAPIData DataType = new SQLiteAPIData("type", "wrong_answer_loss");
                SQLiteAPIData DataValue = new SQLiteAPIData("value", malus);
                SQLiteAPIData DataTimestamp = new SQLiteAPIData("timestamp", datetime);
                SQLiteAPIData DataSended = new SQLiteAPIData("sended", "false");
                string questionHash = totalQuestions[currentQuestion].GetComponent<QuestionProperty>().hash;
                SQLiteAPIData DataQuestionHash = new SQLiteAPIData("questionHash", questionHash);

                lastRequest = new List<SQLiteAPIData>() { DataType, DataValue, DataTimestamp, DataSended, DataQuestionHash };

                // The where clause "1" matches every row, so the fuel is written to every Players
                // row.
                DatabaseHandler.database.UpdateTable("Players", new List<SQLiteAPIData>
                        {
                            new SQLiteAPIData("fuel", currentFuel)
                        }, "1");

                // The loss is sent as a negative amount when online; offline, the same transaction
                // row is queued with sended set to false.
                if (SQ.API.Infos.internetReachable)
                    SQ.API.USER.LooseFuel(-malus, questionHash, datetime, lastRequest);
                else
                    DatabaseHandler.database.InsertValues("Transactions", lastRequest);
            }
            GameStatus.fuel = currentFuel;
            FuelBackgroundCalculator fuelCalculator = FindObjectOfType<FuelBackgroundCalculator>();
            fuelCalculator.ComputeAndStartRenderTime();

            // A negative failLimitQuit turns the limit off, and the check is skipped during the
            // API's first launch. With a limit of 2, the third wrong answer abandons the round.
            nbFailed++;
            if (!SQ.API.Infos.firstLaunch && GameStatus.level.failLimitQuit >= 0)
                if (nbFailed > GameStatus.level.failLimitQuit)
                {
                    ForceEndParty();
                }
            StartCoroutine(RoutineFinQuestion(1 * Time.timeScale));
        }
    } 

    /// <summary>
    /// Pauses the chrono, waits, locks both answers, then chooses what comes next: a refill on
    /// first launch, abandoning on empty fuel, the next question, a second pass over wrong
    /// questions, or the end of the level. It then slides the question strip by one spacing step
    /// and reopens answering after the question tween's duration.
    /// </summary>
    private IEnumerator RoutineFinQuestion(float time)
    {
        if (time == 0)
        {
            UpdateChrono(0);
        }
        else
        {
            UpdateChrono(0);
        }
        yield return new WaitForSeconds(time);
        chrono.scaleTime = 1;
        choix[0].collider.enabled = false;
        choix[1].collider.enabled = false;
        if (GameStatus.fuel <= 0)
        {
            if (firstLaunch)
            {
                GameStatus.nbStars = 3;
                GameStatus.fuel = GameStatus.maxFuel;
                Debug.LogError("First question ! Giving fuel and stuff ");
                // If this was the last question, the wrong ones are appended first so NextQuestion
                // has an object to move to.
                if (currentQuestion + 1 == nbQuestions) CreateQuestionsUILabels(true);
                NextQuestion();
            }
            else
            {
                Debug.LogWarning("No More Fuel and not first time");
                FindObjectOfType<GameNavigation>().AbandonGame();
            }
        }
        else
            if (currentQuestion + 1 < nbQuestions)
            {
                PerturbateurPermutation.Execute(this);
                PerturbateurLight.StopTween();
                NextQuestion();
            }
            else if (currentQuestion + 1 == nbQuestions)
            {
                // On the last question, any remaining wrong questions are appended and play goes
                // on; the level ends only when none are left.
                if (wrongQuestions.Count > 0)
                {
                    PerturbateurPermutation.Execute(this);
                    PerturbateurLight.StopTween();
                    CreateQuestionsUILabels(true);
                    NextQuestion();
                }
                else
                {
                    EndLevel();
                }
            }
        // All labels sit one spacing step apart, so sliding the parent right by that amount brings
        // the next label to where the last one was.
        QuestionsTweener.Tween(parentQuestions.transform, new Vector3(GameStatus.ecartQuestions, 0, 0));
        StartCoroutine(CanAnswer(totalQuestions[0].GetComponent<UITweener>().duration));
    }

    /// <summary>
    /// Finishes a completed level: disruptors and bonuses are undone, the mode switches to stats,
    /// and the record is saved with success based on the final star count. A fresh record is then
    /// built and the stats screen opens after one second.
    /// </summary>
    private void EndLevel()
    {
        PerturbateurMiniGame.UnExecute(this);
        PerturbateurMiniLabel.UnExecute(this);
        BonusHandler.UnCool();
        BonusHandler.UnFreeze();

        GameStatus.status = GameStatus.Status.GameStats;
        GameStatus.statsMode = GameStatus.StatsMode.Single;

        firstLaunch = false;

        choix[0].GetComponent<AnswerButtonProperty>().answerID = 1;
        choix[1].GetComponent<AnswerButtonProperty>().answerID = 0;

        // Too many mistakes cost all stars: with failLimitNoQuit at 1 and 2 mistakes, nbStars
        // becomes 0, so success below becomes 0. A negative limit turns this off.
        if (!SQ.API.Infos.firstLaunch && GameStatus.level.failLimitNoQuit >= 0)
            if (nbFailed > GameStatus.level.failLimitNoQuit)
            {
                Debug.LogWarning("0 stars, too much error : " + nbFailed + " / " + GameStatus.level.failLimitNoQuit + " max");
                GameStatus.nbStars = 0;
            }

        tempJSON["totalRealTime"] = totalTime.ToString();
        tempJSON["totalBonusTime"] = totalTime.ToString();
        tempJSON["success"].AsInt = GameStatus.nbStars > 0 ? 1 : 0;
        tempJSON["finished"].AsInt = 1;
        PerturbateurLight.StopTween();

        if (SQ.API.Infos.internetReachable)
            SQ.API.GAME.Save(tempJSON);
        else
            DatabaseHandler.database.InsertValues("DatasParties", new List<SQLiteAPIData>() {
                                                                        new SQLiteAPIData("json", AMTools.EscapeCharacters(tempJSON.ToString())),
                                                                        new SQLiteAPIData("sended", "false"),
                                                                        new SQLiteAPIData("playDate", tempJSON["playDate"].Value) });

        CreateDataJSON();

        GameNavigation gameNav = (GameNavigation)FindObjectOfType(typeof(GameNavigation));
        StartCoroutine(gameNav.GoStats(1f));
    }

    /// <summary>
    /// Leaves a level in progress through the same clean-up and save steps as EndLevel, but always
    /// records success and finished as 0, leaves the stars as they are, and returns through
    /// LeaveGameDuringGameplay with the HUD and shop reopened.
    /// </summary>
    public void PrematureEndLevel()
    {
        PerturbateurMiniGame.UnExecute(this);
        PerturbateurMiniLabel.UnExecute(this);
        BonusHandler.UnCool();
        BonusHandler.UnFreeze();

        GameStatus.status = GameStatus.Status.GameStats;
        GameStatus.statsMode = GameStatus.StatsMode.Single;

        choix[0].GetComponent<AnswerButtonProperty>().answerID = 1;
        choix[1].GetComponent<AnswerButtonProperty>().answerID = 0;

        // ON GERE L'ENVOI SERVEUR ICI 
        tempJSON["totalRealTime"] = totalTime.ToString();
        tempJSON["totalBonusTime"] = totalTime.ToString();
        tempJSON["success"].AsInt =  0;
        tempJSON["finished"].AsInt = 0;
        PerturbateurLight.StopTween();

        if (SQ.API.Infos.internetReachable)
            SQ.API.GAME.Save(tempJSON);
        else
            DatabaseHandler.database.InsertValues("DatasParties", new List<SQLiteAPIData>() {
                                                                        new SQLiteAPIData("json", AMTools.EscapeCharacters(tempJSON.ToString())),
                                                                        new SQLiteAPIData("sended", "false"),
                                                                        new SQLiteAPIData("playDate", tempJSON["playDate"].Value) });

        CreateDataJSON();

        GameNavigation gameNav = (GameNavigation)FindObjectOfType(typeof(GameNavigation));

        gameNav.HUDHider.OpenHUD();
        gameNav.HUDHider.OpenHUDShop();

        gameNav.LeaveGameDuringGameplay();
    }

    /// <summary>
    /// Clears the answer lock once the given delay has passed, normally the duration of the
    /// question tween.
    /// </summary>
    private IEnumerator CanAnswer(float time)
    {
        yield return new WaitForSeconds(time);
        answeringQuestion = false;

        GameObject answer1 = choix[0].transform.parent.parent.FindChild("Circle").gameObject;
        GameObject answer2 = choix[1].transform.parent.parent.FindChild("Circle").gameObject;
    }

    // [SERIALIZED] For Perturbateur Freeze
    public void SetResponseActive(bool enable = true)
    {
        Debug.LogError("SetResponseActive at " + chrono.score + " : " + enable);
        if (enable)
        {
            chrono.ResumeChrono();
        }
        else
        {
            chrono.PauseChrono(0);
        }
    }

    /// <summary>
    /// Moves to the next question and fires the disruptors for it. The mini-game and mini-label
    /// disruptors start on the second question. Shrink and small fire from the second question on,
    /// strobe fires on every question, and reverse fires only on questions marked reversed. On the
    /// first question the colliders are enabled here; later ones wait for QuestionRendered.
    /// </summary>
    private void NextQuestion()
    {
        currentQuestion++;
        if (currentQuestion == 1)
        {
            PerturbateurMiniGame.Execute(this);
            PerturbateurMiniLabel.Execute(this);
        }

        // Only the first question enables its answers here, because later questions slide in and
        // enable them from QuestionRendered.
        if (currentQuestion >= 1)
        {
            if (GameStatus.level.perturbateur.code == "shrink" || GameStatus.level.perturbateur.code == "small")
            {
                PerturbateurHandler.PerturbateurFire();
            }
        }
        else
        {
            choix[0].collider.enabled = true;
            choix[1].collider.enabled = true;
        }

        currentLabelQuestion++;

        // ON MET A JOUR LE PERTURBATEUR INVERSE
        Debug.LogError(choix[0].transform.parent.parent.name);
        GameObject answer1 = choix[0].transform.parent.parent.FindChild("Circle").gameObject;
        GameObject answer2 = choix[1].transform.parent.parent.FindChild("Circle").gameObject;
        PerturbateurLight.Execute(totalQuestions[currentQuestion].GetComponent<QuestionProperty>().reponseID, answer1, answer2);

        if (GameStatus.level.perturbateur.code == "strobe")
        {
            PerturbateurHandler.PerturbateurFire();
        }

        if (GameStatus.level.perturbateur.code == "reverse")
        {
            // A question marked reversed is the one the reverse disruptor affects, so it is fired
            // only then.
            if (totalQuestions[currentQuestion].GetComponent<QuestionProperty>().reversed)
            {
                PerturbateurHandler.PerturbateurFire();
            }
        }


    }

    /// <summary>
    /// Sets the two answer labels from the theme in upper case, restores their base size, then
    /// shrinks the fonts when a label is too wide. The limits double in HD. In SD, a width of 350
    /// is over 300 but not over 400, so the font is scaled by 0.7, for example from 40 to 28;
    /// anything over 400 is scaled by 0.6.
    /// </summary>
    private void UpdateAnswerText()
    {
        choix[0].text = AMTools.UnEscapeCharacters(chosenTheme.choix[0]).ToUpper();
        choix[1].text = AMTools.UnEscapeCharacters(chosenTheme.choix[1]).ToUpper();

        choix[0].GetComponent<HDFont>().RestoreLabelSize();
        choix[1].GetComponent<HDFont>().RestoreLabelSize();

        if (choix[0].width > (AMTools.isHD ? 600 : 300) || choix[1].width > (AMTools.isHD ? 600 : 300))
        {
            Debug.LogError("Resizing to big answers");
            fontResized = true;
            if (choix[0].width > (AMTools.isHD ? 800 : 400) || choix[1].width > (AMTools.isHD ? 800 : 400))
            {
                choix[0].fontSize = Mathf.RoundToInt(choix[0].fontSize * 0.6f);
                choix[1].fontSize = Mathf.RoundToInt(choix[1].fontSize * 0.6f);
                fullResized = true;
            }
            else
            {
                choix[0].fontSize = Mathf.RoundToInt(choix[0].fontSize * 0.7f);
                choix[1].fontSize = Mathf.RoundToInt(choix[1].fontSize * 0.7f);
                fullResized = false;
            }
        }
        else
        {
            // The enlargement factors undo the shrink factors: 1.6666666 undoes 0.6 and 1.4285715
            // undoes 0.7, so 28 × 1.4285715 rounds back to 40.
            if (fontResized)
            {
                fontResized = false;
                if (fullResized)
                {
                    choix[0].fontSize = Mathf.RoundToInt(choix[0].fontSize * 1.6666666f);
                    choix[1].fontSize = Mathf.RoundToInt(choix[1].fontSize * 1.6666666f);
                }
                else
                {
                    choix[0].fontSize = Mathf.RoundToInt(choix[0].fontSize * 1.4285715f);
                    choix[1].fontSize = Mathf.RoundToInt(choix[1].fontSize * 1.4285715f);
                }
            }
        }
    }

    /// <summary>
    /// Pauses the chrono and passes the given penalty.
    /// </summary>
    private void UpdateChrono(int malus)
    {
        chrono.PauseChrono(malus);
    }

    /// <summary>
    /// Restarts the colour tween from the sprite's current colour, so it never jumps back to an
    /// earlier start colour; the tween's object must also carry a UISprite.
    /// </summary>
    private void TweenColorNow(TweenColor colorTween, Color color)
    {
        Color savedcolor = colorTween.GetComponent<UISprite>().color;
        colorTween.ResetToBeginning();
        colorTween.from = savedcolor;
        colorTween.to = color;
        colorTween.PlayForward();
    }

    /// <summary>
    /// Copies the scene references from the device panel; it must run before any other step of
    /// OnEnable uses the chrono, answers or question parent.
    /// </summary>
    private void AffectPanels()
    {
        DevicesPanels panel = devicesPanels;

        prefabQuestion = panel.prefabQuestions;
        parentQuestions = panel.parentQuestions;
        choix = panel.choix;
        chrono = panel.chrono;
        choixSprites = panel.choixSprites;
        goodTransform = panel.goodTransform;
        wrongTransform = panel.wrongTransform;
        chronoLabelStrong = panel.chronoLabelStrong;
        chronoLabel = panel.chronoLabel;
    }

    /// <summary>
    /// The spacing between question labels doubles in HD; the same value sets the label positions
    /// and the slide distance.
    /// </summary>
    private void CalculEcartQuestions()
    {
        if (!AMTools.isHD)
        {
            GameStatus.ecartQuestions = 1400;
        }
        else
        {
            GameStatus.ecartQuestions = 2800;
        }
    }

    /// <summary>
    /// Without dynamic, it shuffles the level's questions, keeps up to nbQuestions of them and
    /// creates a label object for each. With dynamic, it appends the current wrong questions to the
    /// end of the play list for another pass.
    /// </summary>
    private void CreateQuestionsUILabels(bool dynamic)
    {
        if (!dynamic)
        {
            Debug.Log("Remplissage des questions");
            questions = GameStatus.level.listQuestions;
            Shuffle(ref questions);
            tempQuestions = new List<Question>();
            tempQuestions.AddRange(questions);
            // Keeps the last nbQuestions of the shuffled list; if the level has fewer, all of them
            // are used and the counts shrink to match.
            while (tempQuestions.Count > nbQuestions)
            {
                // Drops items from the front, so a level with 10 questions and nbQuestions set to
                // 3 keeps the last three after the shuffle.
                tempQuestions.RemoveAt(0);
            }
            // If the level has fewer questions than requested, every count shrinks to the number
            // actually kept.
            nbQuestions = nbSuccessToWin = initialNbQuestions = tempQuestions.Count;
            totalQuestions = new List<GameObject>();
            wrongQuestions = new List<GameObject>();
            GameObject go = null;
            for (int i = 0; i < tempQuestions.Count; ++i)
            {

                Question q = tempQuestions[i];
                go = UnityEngine.Object.Instantiate(prefabQuestion) as GameObject;
                UILabel label = go.GetComponent<UILabel>();
                QuestionProperty questProp = go.GetComponent<QuestionProperty>();
                UITweener tween = go.GetComponent<UITweener>();
                go.transform.parent = parentQuestions.transform;
                go.transform.localScale = Vector3.one;
                // Question i sits i spacing steps to the left, so each slide of the parent brings
                // the next one into view; the y position doubles in HD.
                go.transform.localPosition = new Vector3(-GameStatus.ecartQuestions * i, !AMTools.isHD ? prefabQuestion.transform.position.y : prefabQuestion.transform.position.y * 2, 0);
                label.text = AMTools.UnEscapeCharacters(q.questionText.ToUpper());
                label.depth = 7;
                if (AMTools.isHD)
                {
                    label.fontSize *= 2;
                    label.width *= 2;
                    label.height *= 2;
                }
                // The tween that finishes a question's entry calls QuestionRendered, which enables
                // answering.
                tween.eventReceiver = this.gameObject;
                tween.callWhenFinished = "QuestionRendered";
                questProp.id = q.questionID;
                questProp.reponseID = q.reponseQuestion;
                questProp.hash = q.hash;
                questProp.CalculatePosition();
                go.name += i;
                totalQuestions.Add(go);
                Debug.Log(q.questionText);
                Debug.Log("Reponse : " + q.reponseQuestion);
            }

            // The reverse disruptor marks its questions only after the whole list exists.
            PerturbateurReverse.Execute(totalQuestions, this);
        }
        else
        {
            // The multiplier grows by 2 on every re-queue pass.
            malusMultiplier += 2;
            GameObject go;
            for (int i = 0; i < wrongQuestions.Count; ++i)
            {
                // With a single wrong question, a copy is placed in the list; with several, the
                // existing objects are moved to the end.
                if (wrongQuestions.Count == 1)
                    go = UnityEngine.Object.Instantiate(wrongQuestions[i]) as GameObject;
                else
                    go = wrongQuestions[i];
                go.transform.parent = parentQuestions.transform;
                go.transform.localScale = Vector3.one;
                go.transform.localEulerAngles = Vector3.zero;
                // The reversed flag is cleared, so a re-queued question does not fire the reverse
                // disruptor again.
                go.GetComponent<QuestionProperty>().reversed = false;
                // Re-queued items go at -spacing × (i + 1) on x and keep their own y.
                go.transform.localPosition = new Vector3(-GameStatus.ecartQuestions * (i + 1), wrongQuestions[i].transform.localPosition.y, 0);
                totalQuestions.Add(go);
                // Each item added raises nbQuestions, so RoutineFinQuestion keeps going until the
                // appended questions have been answered.
                nbQuestions++;
            }
        }
    }
}
