/*
 * Builds and animates a strip of friend cars that show race results. Friend best times come either
 * from the ranking API or from a cached copy, and are turned into per-car ratios between 0 and 1.
 * Each car is then tweened from a shared start point to a position proportional to its ratio.
 * LoadData runs when the ranking request finishes, and LoadLastData reuses the cached response
 * together with a newly raced time. When no friend other than the player is listed, both fall back
 * to MakeUpData, which races the player alone against a rival standing at the one-star time. All
 * three fill listCars and call Prepare, which swaps in car graphics and sets tween targets; Launch
 * then replays the tweens, and Hide parks every car at the start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;

public class FriendCarHandler : MonoBehaviour
{

    #region variables

    /// <summary>
    /// Parent whose child transforms are the friend cars. Every loader resets all of them, and
    /// Launch and Hide walk them directly rather than listCars.
    /// </summary>
    public Transform carsNode;
    /// <summary>
    /// Extra car outside carsNode, with its data in rivalScript. It only runs in MakeUpData's solo
    /// race, because both friend loaders set its needToRun to false.
    /// </summary>
    public Transform rival;

    public FriendCar rivalScript;

    public UIPanel constraintPanel;
    public bool isReady;
    public bool isAlone;



    public string playerSpriteName;
    public string friendSpriteName;

    public Texture2D defaultTexture;

    /// <summary>
    /// Tween duration of a car whose ratio is 1. Each car's duration is its ratio times this value,
    /// so with 1 second a car at ratio 0.4 moves for 0.4 seconds.
    /// </summary>
    public float maxDuration = 1f;

    /// <summary>
    /// Gap kept between neighbouring tween targets. It is read through MinDistanceBetweenCars,
    /// which doubles it on HD, so 50 becomes 100.
    /// </summary>
    public float minDistBetweenCars = 50f;

    private float MinDistanceBetweenCars
    {
        get
        {
            return AMTools.isHD ? minDistBetweenCars * 2f : minDistBetweenCars;
        }
    }

    private float betterPerCent;

    /// <summary>
    /// Local x reached by a car with ratio 1, exposed as range. HD doubles the computed target in
    /// Prepare, not this field.
    /// </summary>
    public float maxLocalX;

    private float range
    {
        get
        {
            return maxLocalX;
        }
    }

    /// <summary>
    /// Shared start and parking position for all cars and the rival, taken from startingTransform
    /// and doubled on HD like the targets in Prepare.
    /// </summary>
    private Vector3 originalPos
    {
        get
        {
            return AMTools.isHD ? startingTransform.localPosition * 2f : startingTransform.localPosition;
        }
    }

    /// <summary>
    /// Cars taking part in the current race, a subset of carsNode's children rebuilt by each
    /// loader. Prepare walks it in sorted order, which its spacing pass relies on.
    /// </summary>
    List<FriendCar> listCars = new List<FriendCar>();
    private bool isPreparing = false;
    /// <summary>
    /// Static, so the player's car found in Prepare stays reachable through myCarInfos without a
    /// handler reference.
    /// </summary>
    private static FriendCar _myCar;

    public static FriendCar myCarInfos
    {
        get
        {
            return _myCar;
        }

        set
        {
            _myCar = value;
        }
    }
    public Transform startingTransform;

    /// <summary>
    /// Last ranking response. It is static so it outlives this instance; LoadData with no argument
    /// and LoadLastData both reuse it.
    /// </summary>
    static private SimpleJSON.JSONNode lastNode;
    private float baseY;

    static private FriendCarHandler instance;

    static Comparison<FriendCar> ix;
    static Comparison<FriendCar> iy;
    #endregion

    #region methods

    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal, so O'Neil becomes
    /// O''Neil; null gives an empty string. The hash values in this file's queries pass through it.
    /// </summary>
    internal static string EscapeSql(object value)
    {
        return value == null ? string.Empty : value.ToString().Replace("'", "''");
    }

    /// <summary>
    /// Subscribes LoadData so that a finished ranking request rebuilds the cars; OnDestroy removes
    /// the handler so the event does not keep calling a destroyed component.
    /// </summary>
    void Awake()
    {
        SQ.API.GAME.OnGetFriendsRankingFinished += LoadData;

        instance = this;
    }

    void OnDestroy()
    {
        SQ.API.GAME.OnGetFriendsRankingFinished -= LoadData;
    }


    /// <summary>
    /// Turns the ratios on listCars and rivalScript into tween settings. A loader must have filled
    /// and sorted listCars first, and Prepare ends with Hide so every car waits at the start until
    /// Launch.
    /// </summary>
    public void Prepare()
    {
        Debug.LogError("Preparing " + transform.parent.name);
        isPreparing = true;

        FriendCar previous = null;
        int currentDepth = 100;
        foreach (FriendCar car in listCars)
        {
            Transform carTransform = car.transform;
            bool parentActive = carTransform.gameObject.activeSelf;
            carTransform.gameObject.SetActive(true);

            // Target x is ratio times maxLocalX, doubled on HD. For example, ratio 0.5 with
            // maxLocalX 400 gives x 200, or 400 on HD.
            Vector3 endPos = new Vector3(AMTools.isHD ? car.ranking_ratio * range * 2f : car.ranking_ratio * range, originalPos.y, 1);
            // The current graphic's world position is saved so the replacement prefab can be put
            // back on the same spot.
            Vector3 graphicPosition = carTransform.GetChild(1).transform.position;
            Vector3 graphicScale = AMTools.isHD ? new Vector3(1, 1, 1) : new Vector3(0.5f, 0.5f, 0.5f);

            // DestroyImmediate, not Destroy, so the old graphic leaves the hierarchy now and the
            // child added below becomes index 1, which every later GetChild(1) expects.
            DestroyImmediate(carTransform.GetChild(1).gameObject);

            // When logged in, the player gets the player's own prefab choice, and a friend gets
            // their chosen prefab or the fallback prefab when none is set. When offline, every car
            // gets the player's prefab.
            if (FB.IsLoggedIn)
            {
                Debug.Log("Connecté à facebook, pret à mettre à jour les voitures");
                if (car.FBID == FB.UserId)
                {
                    Debug.Log("C'est la voiture du joueur, on lui affecte le prefab stocké dans playerPrefCar");
                    NGUITools.AddChild(carTransform.gameObject, GameStatus.carHandler.carsPrefabs[GameStatus.carHandler.playerPrefCar]);
                }
                else
                {
                    Debug.Log("Choosen car :" + car.carChoosed);
                    if (!string.IsNullOrEmpty(car.carChoosed))
                    {
                        Debug.Log("La voiture choisie par l'adversaire n'est pas null:" + car.carChoosed);
                        NGUITools.AddChild(carTransform.gameObject, GameStatus.carHandler.carsPrefabs[car.carChoosed]);
                    }
                    else
                    {
                        Debug.Log("Application de la voiture par défaut");
                        NGUITools.AddChild(carTransform.gameObject, GameStatus.carHandler.carsPrefabs["VOITURE BONBON"]);
                    }
                }
            }
            else
            {
                NGUITools.AddChild(carTransform.gameObject, GameStatus.carHandler.carsPrefabs[GameStatus.carHandler.playerPrefCar]);
            }
            car.MajName();
            carTransform.GetChild(1).transform.position = graphicPosition;
            carTransform.GetChild(1).transform.localScale = graphicScale;
            UISprite carSprite = carTransform.GetChild(1).GetComponent<UISprite>();
            UISprite bg = carTransform.GetChild(0).GetChild(1).GetComponent<UISprite>();
            UILabel timeLabel = carTransform.GetChild(0).GetChild(0).GetComponent<UILabel>();
            
            // The player's widgets get fixed depths 125 to 127, above the first friend's 100 to
            // 102, so the player's car draws on top. Friends step down by 6 each, giving 100, 94,
            // 88 and so on.
            if (car.FBID == FB.UserId)
            {
                carSprite.depth = 125;
                bg.depth = 126;
                timeLabel.depth = 127;
                myCarInfos = car;
            }
            else
            {
                carSprite.depth = currentDepth;

                bg.depth = currentDepth + 1;

                timeLabel.depth = currentDepth + 2;

                currentDepth -= 6;
            }

            TweenPosition tween = carTransform.GetComponent<TweenPosition>();

            Debug.LogWarning("ranking ratio : " + car.ranking_ratio);
            Debug.LogWarning("range : " + range);

            tween.to = endPos;
            Debug.LogError(endPos.x);
            tween.from = originalPos;
            // Duration scales with the same ratio as the distance, so a car with ratio 0 gets
            // duration 0 and a car with ratio 1 runs the full maxDuration. Spacing changes below
            // move the target but keep this duration.
            tween.duration = car.ranking_ratio * maxDuration;
            carTransform.GetChild(0).GetChild(0).GetComponent<UILabel>().text = car.time_str;
            car.MajName();

            // Keeps each target at least MinDistanceBetweenCars away from the previous car's by
            // pushing whichever car is further right further right. For example, with a gap of 50,
            // prev at 120 and cur at 100 moves prev to 150; prev at 100 and cur at 120 moves cur
            // to 150. Only adjacent pairs in list order are compared.
            if (previous != null)
            {
                TweenPosition prev = previous.GetComponent<TweenPosition>();
                TweenPosition cur = car.GetComponent<TweenPosition>();
                if (cur.to.x > prev.to.x)
                {
                    if (cur.to.x - MinDistanceBetweenCars < prev.to.x)
                    {
                        cur.to.x = prev.to.x + MinDistanceBetweenCars;
                    }
                }
                else
                {
                    if (cur.to.x + MinDistanceBetweenCars > prev.to.x)
                    {
                        prev.to.x = cur.to.x + MinDistanceBetweenCars;
                    }
                }
            }
            previous = car;
        }

        // The rival gets the same target and duration rules as a friend car.
        Vector3 rivalEndPos = new Vector3(AMTools.isHD ? rivalScript.ranking_ratio * range * 2f : rivalScript.ranking_ratio * range, originalPos.y, 1);

        TweenPosition rivalTween = rival.GetComponent<TweenPosition>();
        rivalTween.to = rivalEndPos;
        rivalTween.from = originalPos;
        rivalTween.duration = rivalScript.ranking_ratio * maxDuration;
        rival.GetChild(0).GetChild(0).GetComponent<UILabel>().text = rivalScript.time_str;

        // Applies the same push-right spacing between the rival and listCars[0], the fastest car
        // after sorting, but only when both will run.
        if (rivalScript.needToRun && listCars[0].needToRun)
        {
            TweenPosition cur = listCars[0].GetComponent<TweenPosition>();
            if (rivalTween.to.x > cur.to.x)
            {
                if (rivalTween.to.x - MinDistanceBetweenCars < cur.to.x)
                {
                    rivalTween.to.x = cur.to.x + MinDistanceBetweenCars;
                }
            }
            else
            {
                if (rivalTween.to.x + MinDistanceBetweenCars > cur.to.x)
                {
                    cur.to.x = rivalTween.to.x + MinDistanceBetweenCars;
                }
            }
        }



        isReady = true;
        isPreparing = false;
        Hide();
    }

    /// <summary>
    /// Hide resets positions first. Then each car under carsNode marked needToRun replays its tween
    /// from the beginning. The rival runs only on levels other than level 1, and only if its
    /// needToRun is set.
    /// </summary>
    public void Launch()
    {
        Hide();
        foreach (Transform car in carsNode)
        {
            FriendCar fc = car.GetComponent<FriendCar>();
            if (fc.needToRun)
            {
                fc.MajName();
                TweenPosition tp = car.GetComponent<TweenPosition>();
                tp.ResetToBeginning();
                tp.PlayForward();
            }
        }
        if (GameStatus.level.numLvl != 1)
        {
            if (rivalScript.needToRun)
            {
                Debug.LogError("RivalScript Need To Run ");
                TweenPosition tpr = rival.GetComponent<TweenPosition>();
                tpr.ResetToBeginning();
                tpr.PlayForward();
            }
        }
    }

    /// <summary>
    /// Moves every child of carsNode back to originalPos, including those left out of listCars, and
    /// the rival too.
    /// </summary>
    public void Hide()
    {
        foreach (Transform car in carsNode)
        {
            car.localPosition = originalPos;
        }
        rival.localPosition = originalPos;
    }



    /// <summary>
    /// Prepare Datas avec la liste de friends et leurs temps.
    /// Appelle Prepare()
    /// </summary>
    public void LoadData(JSONNode _node = null)
    {
        Debug.LogWarning("LoadData");
        // A null argument reuses the cached response, so a later call can rebuild without a new
        // request; a non-null argument replaces the cache.
        lastNode = (_node == null) ? lastNode : _node;
        isReady = false;
        listCars = new List<FriendCar>();
        listCars.Clear();
        isAlone = false;

        // Solo path, taken when there are no entries or only the player's own entry (matched by
        // email). The server best time is copied into the Levels table when lower, and MakeUpData
        // builds the player-versus-rival race instead.
        if (lastNode.Count == 0 || (lastNode.Count == 1 && lastNode[0]["email"].Value == SQ.API.Infos.userEmail))
        {
            Debug.LogWarning("Data From API Loaded : ==> need to makeUpDatas");
            int bestTime = lastNode[0]["best_time"].AsInt;

            // Reads the stored best time by DLC hash and level number; the update below selects
            // the row by the level hash instead.
            int currentBestime = int.Parse(DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + EscapeSql(GameStatus.currentDLCHash) + "' AND numLevel = '" + GameStatus.level.numLvl + "'")[0].FindData("bestTime").dataValue.ToString());
            // Lower is better: the stored best is overwritten only when the server value is
            // smaller. No entry reads 0, which is no time and overwrites nothing.
            if (bestTime != 0 && currentBestime > bestTime)
            {
                DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(new SQLiteAPIData[] { new SQLiteAPIData("bestTime", bestTime) }), "version = '" + EscapeSql(GameStatus.level.hash) + "'");
            }
            Debug.Log(GameStatus.levelHandlers.Count);
           // The server best time becomes the player's displayed time in the solo race.
           MakeUpData(GameStatus.levelHandlers[GameStatus.level.idInDecor], bestTime);

            return;
        }
        else
        {
            Debug.LogWarning("Data From API Loaded : ==> Loading Datas");
            // Friend mode switches the rival off and resets every car to ratio -1, not running,
            // with the default picture, so cars not configured below stay idle.
            rivalScript.ranking_ratio = -1;
            rivalScript.needToRun = false;
            int myBest = 999999;
            int countNode = 0;

            foreach (Transform carTransform in carsNode)
            {
                FriendCar car = carTransform.GetComponent<FriendCar>();
                car.ranking_ratio = -1;
                car.needToRun = false;
                car.SetDefaultPictureProfile(defaultTexture);
                listCars.Add(car);
            }

            // With no more entries than cars, entry i configures car i and the unused cars are
            // dropped from listCars, staying under carsNode in their reset state. With more
            // entries than cars, only the first listCars.Count entries are used.
            if (lastNode.Count <= listCars.Count)
            {
                for (int i = 0; i < lastNode.Count; i++)
                {
                    Debug.Log("Node Player Friend:" + lastNode[i].ToString());

                    listCars[i].Config(lastNode[i]["facebookId"].Value, lastNode[i]["best_time"].AsInt, lastNode[i]["car"]["label"].Value, lastNode[i]["username"].Value);
                    // For the player's own entry, a server time lower than the stored best
                    // replaces the stored best.
                    if (listCars[i].FBID == FB.UserId && DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + EscapeSql(GameStatus.currentDLCHash) + "' AND numLevel = '" + GameStatus.level.numLvl + "'")[0]["bestTime"].AsInt > lastNode[i]["best_time"].AsInt)
                    {
                        DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(new SQLiteAPIData[] { new SQLiteAPIData("bestTime", lastNode[i]["best_time"].AsInt) }), "version = '" + EscapeSql(GameStatus.level.hash) + "'");
                    }
                    countNode = i + 1;
                }

                // For example, 3 entries and 5 cars remove 2 cars starting at index 3.
                listCars.RemoveRange(lastNode.Count, listCars.Count - lastNode.Count);
            }
            else
            {
                for (int i = 0; i < listCars.Count; i++)
                {
                    Debug.Log("Node Player Friend:" + lastNode[i].ToString());

                    listCars[i].Config(lastNode[i]["facebookId"].Value, lastNode[i]["best_time"].AsInt, lastNode[i]["car"]["label"].Value, lastNode[i]["username"].Value);
                    if (listCars[i].FBID == FB.UserId)
                    {
                        myBest = listCars[i].time_int;

                        if (DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + EscapeSql(GameStatus.currentDLCHash) + "' AND numLevel = '" + GameStatus.level.numLvl + "'")[0]["bestTime"].AsInt > lastNode[i]["best_time"].AsInt)
                        {
                            DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(new SQLiteAPIData[] { new SQLiteAPIData("bestTime", lastNode[i]["best_time"].AsInt) }), "version = '" + EscapeSql(GameStatus.level.hash) + "'");
                        }
                    }
                }
                countNode = listCars.Count;
            }

            // Sorts by ascending time, so listCars[0] is the fastest and gets ratio 1.
            listCars.Sort(delegate(FriendCar x, FriendCar y)
            {
                return x.time_int.CompareTo(y.time_int);
            });

            Debug.LogError("My FBID : " + FB.UserId);

            if (listCars.Count > 0)
            {
                int bestTime = listCars[0].time_int;
                int worstTime = listCars[listCars.Count - 1].time_int;
                // A lone car would make best equal worst and leave a zero range, so the star
                // thresholds widen the scale. For example, with three-star 20000 and one-star
                // 40000: a time of 30000 uses 20000 to 40000, giving ratio (40000 - 30000) / 20000
                // = 0.5; a time of 15000 uses 15000 to 40000, giving 1; a time of 50000 uses 20000
                // to 50000, giving 0.
                if (listCars.Count == 1)
                {
                    //sup 1 avec best = myTime
                    if (listCars[0].time_int < GameStatus.level.score.scoreEtoile3)
                    {
                        bestTime = listCars[0].time_int;
                        worstTime = GameStatus.level.score.scoreEtoile1;
                    }
                    //inferieur l'autre avec worst = myTime
                    if (listCars[0].time_int > GameStatus.level.score.scoreEtoile1)
                    {
                        bestTime = GameStatus.level.score.scoreEtoile3;
                        worstTime = listCars[0].time_int;
                    }
                    if (listCars[0].time_int > GameStatus.level.score.scoreEtoile3 && listCars[0].time_int < GameStatus.level.score.scoreEtoile1)
                    {
                        bestTime = GameStatus.level.score.scoreEtoile3;
                        worstTime = GameStatus.level.score.scoreEtoile1;
                    }
                }
                Debug.LogError("worstTime " + worstTime + " // bestTime " + bestTime);
                float range = worstTime - bestTime;

                for (int i = 0; i < listCars.Count; i++)
                {
                    listCars[i].needToRun = true;
                    listCars[i].RetrieveFacebookPicture();
                    // The ratio is (worst - time) / range, so the fastest car gets 1 and the
                    // slowest 0; times 30000, 40000 and 50000 give 1, 0.5 and 0. Here range is the
                    // float local, not the maxLocalX property, so this is float division.
                    listCars[i].ranking_ratio = -1 * (listCars[i].time_int - worstTime) / range;
                }
            }


            // Any car whose time is 0, including the ones trimmed from listCars, is put back to
            // idle, so an entry without a time never runs.
            foreach (Transform carTransform in carsNode)
            {
                FriendCar car = carTransform.GetComponent<FriendCar>();
                if (car.time_int == 0)
                {
                    car.ranking_ratio = -1;
                    car.needToRun = false;
                }
            }


            Prepare();
        }
    }

    /// <summary>
    /// Cette methode :
    /// 1) construit les datas à partir des dernier resultats
    /// </summary>
    public void LoadLastData(int newTime = 0)
    {
        // Rebuilds the race from the cached response, with newTime as the player's latest time,
        // without a new request. Wherever newTime is smaller than the stored best, it also
        // overwrites the Levels table.
        Debug.LogWarning("LoadLastData");
        // A missing cache, or one whose first entry has no email, is replaced by an empty object,
        // which then takes the solo path below.
        if (lastNode == null || (lastNode.Count >= 0 && lastNode[0] != null && lastNode[0]["email"] == null))
        {
            lastNode = SimpleJSON.JSON.Parse("{}");
        }


        isReady = false;
        listCars = new List<FriendCar>();
        listCars.Clear();
        isAlone = false;
        // Solo path as in LoadData, except that newTime, not a server time, is stored and shown.
        if (lastNode.Count == 0 || (lastNode.Count == 1 && lastNode[0]["email"].Value == SQ.API.Infos.userEmail))
        {
            Debug.Log("Last node count is < 2");

            int currentBestime = int.Parse(DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + EscapeSql(GameStatus.currentDLCHash) + "' AND numLevel = '" + GameStatus.level.numLvl + "'")[0].FindData("bestTime").dataValue.ToString());
            if (currentBestime > newTime)
            {
                DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(new SQLiteAPIData[] { new SQLiteAPIData("bestTime", newTime) }), "version = '" + EscapeSql(GameStatus.level.hash) + "'");
                Debug.LogWarning("Update bestime table");
            }

            MakeUpData(GameStatus.levelHandlers[GameStatus.level.idInDecor], newTime);
            return;
        }
        else
        {
            rivalScript.ranking_ratio = -1;
            rivalScript.needToRun = false;
            int countNode = 0;

            foreach (Transform carTransform in carsNode)
            {
                FriendCar car = carTransform.GetComponent<FriendCar>();
                car.ranking_ratio = -1;
                car.needToRun = false;
                car.SetDefaultPictureProfile(defaultTexture);
                listCars.Add(car);
            }
            // A single friend entry gets a player entry appended at index 1 carrying newTime, so
            // the race has both cars and lastNode.Count becomes 2.
            if (lastNode.Count == 1 && lastNode[0]["email"].Value != SQ.API.Infos.userEmail)
            {
                lastNode[1] = SimpleJSON.JSON.Parse("{hash :" + SQ.API.Infos.User_hash + ",email : " + SQ.API.Infos.userEmail + ",facebookId :" + FB.UserId + ",best_time : " + newTime + " }");
            }
            bool contains = false;
            // A spare car is needed for the player when absent, so as many entries as cars take
            // the branch below.
            if (lastNode.Count < listCars.Count)
            {
                Debug.Log("Last Node count < listCars count");
                for (int i = 0; i < lastNode.Count; i++)
                {
                    // Car i takes entry i's time, id, upper-cased car label and upper-cased name.
                    listCars[i].time_int = lastNode[i]["best_time"].AsInt;
                    listCars[i].FBID = lastNode[i]["facebookId"].Value;
                    listCars[i].carChoosed = lastNode[i]["car"]["label"].Value.ToUpper();
                    listCars[i].userName = lastNode[i]["username"].Value.ToUpperInvariant();

                    Debug.Log("Friend with : " + listCars[i].FBID);

                    if (listCars[i].FBID == FB.UserId)
                    {
                        Debug.Log("This is me");
                        contains = true;

                        // The player's car keeps the smaller of its cached time and newTime.
                        if (listCars[i].time_int > newTime)
                        {
                            Debug.Log("mon ancien temps est supérieur au nouveau, on enregistre le nouveau dans la variable");
                            listCars[i].time_int = newTime;
                        }

                        int currentBestime = int.Parse(DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + EscapeSql(GameStatus.currentDLCHash) + "' AND numLevel = '" + GameStatus.level.numLvl + "'")[0].FindData("bestTime").dataValue.ToString());
                        if (currentBestime > newTime)
                        {
                            DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(new SQLiteAPIData[] { new SQLiteAPIData("bestTime", newTime) }), "version = '" + EscapeSql(GameStatus.level.hash) + "'");
                        }
                    }
                    countNode = i + 1;
                }

                // If the player is absent from the data, the last car, a spare one, is taken over
                // with the new time, and that car is kept when trimming below.
                if (contains == false)
                {
                    Debug.Log("Si le joueur n'était pas dans le json on force son apparition en prenant la dernière voiture");
                    listCars[listCars.Count - 1].time_int = newTime;
                    listCars[listCars.Count - 1].FBID = FB.UserId;

                    int currentBestime = int.Parse(DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + EscapeSql(GameStatus.currentDLCHash) + "' AND numLevel = '" + GameStatus.level.numLvl + "'")[0].FindData("bestTime").dataValue.ToString());
                    if (currentBestime > newTime)
                    {
                        DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(new SQLiteAPIData[] { new SQLiteAPIData("bestTime", newTime) }), "version = '" + EscapeSql(GameStatus.level.hash) + "'");
                    }
                }
                Debug.Log("Suppression à partir de lastNode.Count:" + lastNode.Count + " pendant " + (listCars.Count - lastNode.Count - (contains == true ? 0 : 1)) + " index");

                // For example, with 5 cars, 3 entries and the player absent, 5 - 3 - 1 = 1 car is
                // removed at index 3, leaving cars 0 to 2 plus the spare at index 4. With the
                // player present, 2 cars are removed.
                listCars.RemoveRange(lastNode.Count, listCars.Count - lastNode.Count - (contains == true ? 0 : 1));
            }
            else
            {
                // With at least as many entries as cars, only the first listCars.Count entries are
                // used, and only time and id are copied. If the player is not among them, the last
                // car's friend is overwritten by the player.
                for (int i = 0; i < listCars.Count; i++)
                {
                    listCars[i].time_int = lastNode[i]["best_time"].AsInt;
                    listCars[i].FBID = lastNode[i]["facebookId"].Value;

                    if (listCars[i].FBID == FB.UserId)
                    {
                        contains = true;

                        if (listCars[i].time_int > newTime)
                        {
                            listCars[i].time_int = newTime;
                        }

                        int currentBestime = int.Parse(DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + EscapeSql(GameStatus.currentDLCHash) + "' AND numLevel = '" + GameStatus.level.numLvl + "'")[0].FindData("bestTime").dataValue.ToString());
                        if (currentBestime > newTime)
                        {
                            DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(new SQLiteAPIData[] { new SQLiteAPIData("bestTime", newTime) }), "version = '" + EscapeSql(GameStatus.level.hash) + "'");
                        }
                    }
                }
                countNode = listCars.Count;

                if (contains == false)
                {
                    listCars[listCars.Count - 1].time_int = newTime;
                    listCars[listCars.Count - 1].FBID = FB.UserId;
                    int currentBestime = int.Parse(DatabaseHandler.database.SelectItemFromTable("Levels", "bestTime", "DLCHash = '" + EscapeSql(GameStatus.currentDLCHash) + "' AND numLevel = '" + GameStatus.level.numLvl + "'")[0].FindData("bestTime").dataValue.ToString());
                    if (currentBestime > newTime)
                    {
                        DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(new SQLiteAPIData[] { new SQLiteAPIData("bestTime", newTime) }), "version = '" + EscapeSql(GameStatus.level.hash) + "'");
                    }
                }
            }

            // Ascending time, except that cars with time 0 sort ahead of all others.
            listCars.Sort(delegate(FriendCar x, FriendCar y)
            {
                if (x.time_int == 0 && y.time_int == 0)
                {
                    return 0;
                }
                else if (x.time_int == 0)
                {
                    return -1;
                }

                else if (y.time_int == 0)
                {
                    return 1;
                }
                else return x.time_int.CompareTo(y.time_int);
            });

            if (listCars.Count > 0)
            {

                int bestTime = listCars[0].time_int;
                int worstTime = listCars[listCars.Count - 1].time_int;



                // One car: below the three-star score, the scale runs from its time to the
                // one-star score; above it, between the two thresholds. Unlike LoadData, no case
                // stretches the scale past the one-star score.
                if (listCars.Count == 1)
                {
                    //sup 1 avec best = myTime
                    if (listCars[0].time_int < GameStatus.level.score.scoreEtoile3)
                    {
                        bestTime = listCars[0].time_int;
                        worstTime = GameStatus.level.score.scoreEtoile1;
                    }
                    if (listCars[0].time_int > GameStatus.level.score.scoreEtoile3)
                    {
                        bestTime = GameStatus.level.score.scoreEtoile3;
                        worstTime = GameStatus.level.score.scoreEtoile1;
                    }
                }

                float range = worstTime - bestTime;


                for (int i = 0; i < listCars.Count; i++)
                {
                    Debug.Log("parcourt des cars:" + listCars[i].FBID);
                    Debug.Log(listCars[i].carChoosed);
                    listCars[i].needToRun = true;
                    Debug.Log("Récupération photo facebook");
                    listCars[i].RetrieveFacebookPicture();
                    // Same ratio as in LoadData: (worst - time) / range, with the fastest car at 1
                    // and the slowest at 0.
                    listCars[i].ranking_ratio = -1 * (listCars[i].time_int - worstTime) / range;
                }
            }

            Prepare();
        }

    }

    /// <summary>
    /// Builds the solo race: only the last car under carsNode is kept, for the player, and the
    /// rival stands for the one-star time. myBestTime starts at the one-star score and worstTime at
    /// the three-star score, so the ratio is 0 at the one-star end and 1 at the three-star end.
    /// </summary>
    public void MakeUpData(LevelHandler levelH, float time = 0)
    {
        Debug.LogWarning("MakeUpData");
        isReady = false;
        listCars = new List<FriendCar>();
        listCars.Clear();
        isAlone = true;



        foreach (Transform carTransform in carsNode)
        {
            FriendCar car = carTransform.GetComponent<FriendCar>();
            car.ranking_ratio = -1;
            car.needToRun = false;
            car.SetDefaultPictureProfile(defaultTexture);
            listCars.Add(car);
        }

        // Drops all but the last car; for example, 5 cars lose indices 0 to 3.
        listCars.RemoveRange(0, listCars.Count - 1);

        int myBestTime = levelH.score.scoreEtoile1;

        int worstTime = levelH.score.scoreEtoile3;

        if (GameStatus.level.numLvl == 1)
        {
            // On level 1 the one-star end is moved 10000 further out, which lifts the rival's
            // ratio above 0. With one-star 40000 and three-star 20000, the rival's ratio is (40000
            // - 50000) / (20000 - 50000), about 0.33.
            myBestTime = levelH.score.scoreEtoile1 + 10000;
        }

        float rangeStandBy = worstTime - myBestTime;

        // A time past either end stretches that end to it, keeping the player's ratio within 0 to
        // 1. With one-star 40000 and three-star 20000, a time of 30000 gives (30000 - 40000) /
        // (20000 - 40000) = 0.5. A time of 15000 moves the three-star end and gives 1, and a time
        // of 50000 moves the one-star end and gives 0.
        if (time != 0)
        {
            if (time > myBestTime)
            {
                myBestTime = (int)time;
            }
            else if (time < worstTime)
            {
                worstTime = (int)time;
            }
        }

        float range = worstTime - myBestTime;

        float totalTimeRateRange = ((float)StarsHandler.totalStars / (GameStatus.biggestLevel - 1));

        if (GameStatus.biggestLevel == 1)
        {
            totalTimeRateRange = 2;
        }

        if (time != 0)
        {
            if (FB.IsLoggedIn)
                listCars[0].RetrieveFacebookPicture();
            listCars[0].time_int = (int)time;
            listCars[0].ranking_ratio = (time - myBestTime) / range;
            listCars[0].needToRun = true;
        }
        else
        {
            // With no time, the player's car stays idle: ratio -1, and needToRun left false from
            // the reset.
            listCars[0].time_int = 0;
            listCars[0].ranking_ratio = -1;
        }

        // When logged in, the car is tied to the player's Facebook id, which Prepare uses to pick
        // the player's depths and prefab; otherwise it gets a fixed label.
        if (FB.IsLoggedIn)
        {
            listCars[0].FBID = FB.UserId;
        }
        else
        {
            listCars[0].userName = "MOI";
        }

        // The rival sits at the one-star time on the same scale, clamped to 0..1. Its ratio is 0
        // unless the one-star end was moved, as on level 1 or by a slower player time.
        rivalScript.ranking_ratio = ((float)levelH.score.scoreEtoile1 - (float)myBestTime) / (range);
        rivalScript.time_int = levelH.score.scoreEtoile1;
        rivalScript.needToRun = true;

        if (rivalScript.ranking_ratio > 1)
        {
            rivalScript.ranking_ratio = 1;
        }

        if (rivalScript.ranking_ratio < 0)
        {
            rivalScript.ranking_ratio = 0;
        }


        Debug.LogError("MakeUpData : Rival : " + rivalScript.ranking_ratio + " /// myself : " + listCars[0].ranking_ratio);




        Prepare();

    }

    #endregion
}
