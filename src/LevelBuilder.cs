/*
 * Turns level data from a LitJson object, a SimpleJSON step array or the local SQLite tables into
 * Level and WallItem lists. These lists are stored in GameStatus.levels and GameStatus.walls, with
 * GameStatus.level set to the first level. GenerateLD then starts a coroutine that reads each
 * level's stars and unlock flag and clears the board. It lays out one object per level and adds a
 * wall wherever the universe ID rises, moving and trimming landscapes as worlds end. GenerateLD
 * and its coroutine set plateauRoot and the prefabs, which CreateLevelGO and CreateWallGO need,
 * and Awake must have set instance first.
 */
using FullInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Scene component whose inspector references are handed to every wall built by CreateWallGO;
/// everything else in the class is static and reached through instance.
/// </summary>
public class LevelBuilder : MonoBehaviour
{
    /// <summary>
    /// This and the following popup, panel and label references are copied onto each Wall in
    /// CreateWallGO.
    /// </summary>
    public MicroPopupHandler alertPopupHandler;
    public GameObject noMoreCoinPanel;
    public GameObject panelFriendRequestAlready;
    public MicroPopupHandler roundPopupHandler;

    public MicroPopupHandler sizeOnePopup;
    public GameObject roundPanel;
    public GameObject unlockedCar;
    public GameObject stepGiveGoldPanel;
    public UILabel roundPanelLabel;

    #region alone level vars
    /// <summary>
    /// Layout stops at the first level whose number exceeds this cap, so entries after it in the
    /// list get no object.
    /// </summary>
    public static int LAST_LEVEL_TO_LOAD = 140;
    /// <summary>
    /// After layout, holds the most recently created level object.
    /// </summary>
    public static GameObject LastLevelGO;
    #endregion

    /// <summary>
    /// Stars and unlocked cells from the Levels table, ordered by numLevel so that row n-1 belongs
    /// to level n. GenerateLD_CR fills it at its start and CreateLevelGO reads it.
    /// </summary>
    public static List<SQLiteAPIRow> levelsRows;

    /// <summary>
    /// Per-universe shift in the layout: each level moves left by twice this per universe ID, and
    /// each wall grid moves left by once this.
    /// </summary>
    public static float gridOffset = 0.2f;
    /// <summary>
    /// Horizontal spacing per level; GenerateLD_CR overwrites it with the grid sprite's texture
    /// width.
    /// </summary>
    public static float offsetBetweenLevels = 258f;
    /// <summary>
    /// Width reserved for each wall; GenerateLD_CR overwrites it with the wall prefab's widget
    /// width.
    /// </summary>
    public static float offsetOfAWall = 300f;
    /// <summary>
    /// Distance from an end-of-world wall to where the next landscape is placed.
    /// </summary>
    public static float paysageWidth = 4075f;

    /// <summary>
    /// Set true once GenerateLD_CR has finished the layout.
    /// </summary>
    public static bool LDbuilded = false;

    /// <summary>
    /// Set in Awake; CreateWallGO and GenerateLD go through it, so this component must have awoken
    /// before they run.
    /// </summary>
    public static LevelBuilder instance;
    // Use this for initialization
    void Awake()
    {
        instance = this;
    }

    private static Dictionary<int, int> listStarsWall = new Dictionary<int, int>();
    private static List<Level> _listLevels = new List<Level>();
    public static List<Level> listLevels { set { _listLevels = value; } }

    /// <summary>
    /// Step and world counters stamped on each wall as numStep and numWorld; CreateWallGO advances
    /// them after each wall.
    /// </summary>
    private static int curStepID = 1;
    private static int curWorldID = 1;

    /// <summary>
    /// Builds levels from a LitJson object whose "steps" array holds steps, each with levels, a
    /// theme with questions and two choices, star thresholds and an optional disruptor. Each step
    /// after the first also yields a WallItem, built while the loop is on the step before it. So N
    /// steps give N-1 walls, and wall k guards step k+1. GameStatus.levels and walls refer to these
    /// lists from the start.
    /// </summary>
    public static List<Level> CreateListLevels(ref JsonData node)
    {
        Debug.LogWarning("Creating List Level From API");

        List<Level> tempList = new List<Level>();
        List<Question> tempQuestions = new List<Question>();
        List<WallItem> tempWalls = new List<WallItem>();

        GameStatus.levels = tempList;
        GameStatus.walls = tempWalls;

        JsonData stepI;
        JsonData stepNext;
        JsonData stepLevelJ;
        JsonData themeK;
        JsonData themeQuestionI;
        JsonData perturbateurL;

        string STR_ID = "id";
        string STR_HASH = "hash";
        string STR_STARS = "stars";
        string STR_QUESTIONS = "questions";
        string STR_CHOICES = "choices";

        // Counts end-of-world walls seen so far; each level is stamped with it.
        int worldID = 0;

        for (int i = 0; i < node["steps"].Count; i++)
        {
            // The last step has no successor, so no wall is made while on it.
            if (i < node["steps"].Count - 1)
            {
                string rewardValue = string.Empty;
                string rewardtype = string.Empty;
                stepNext = node["steps"][i + 1];
                JsonData rewardDat = stepNext["reward"];

                // Only the first reward entry is read; with none, both strings stay empty.
                if (rewardDat.Count > 0)
                {
                    rewardValue = (string)rewardDat[0]["value"];
                    rewardtype = (string)rewardDat[0]["type"];
                }

                // Wall arguments are the star cap, the order of the next step's first level,
                // whether that step ends a world, its hash, its price and the reward.
                tempWalls.Add(new WallItem((int)stepNext["stars"], (int)stepNext["levels"][0]["order"], ((int)stepNext["endStep"] == 1) ? true : false, (string)stepNext[STR_HASH], (int)stepNext["price"], rewardtype, rewardValue));

                // The increment happens before step i's own levels are added. Example: with steps
                // 0, 1 and 2 where step 1 ends a world, step 0's levels already get world 1.
                if ((int)stepNext["endStep"] == 1)
                {
                    worldID++;
                }
            }

            stepI = node["steps"][i];

            for (int j = 0; j < stepI["levels"].Count; j++)
            {
                stepLevelJ = stepI["levels"][j];
                // A fresh question list per level, so levels never share one.
                tempQuestions = new List<Question>();
                themeK = stepLevelJ["theme"];

                // Each question records the theme's ID along with its own ID, label, answer and
                // hash.
                for (int k = 0; k < themeK[STR_QUESTIONS].Count; k++)
                {
                    themeQuestionI = themeK[STR_QUESTIONS][k];
                    tempQuestions.Add(new Question((int)themeQuestionI[STR_ID], (int)themeK[STR_ID], (string)themeQuestionI["label"], (int)themeQuestionI["answer"], (string)themeQuestionI[STR_HASH]));
                }

                // The theme needs at least two entries in choices; only the first two are used.
                Theme theme = new Theme((int)themeK[STR_ID], (string)themeK["label"], (string)themeK[STR_CHOICES][0],
                    (string)themeK[STR_CHOICES][1], (string)themeK[STR_HASH]);

                perturbateurL = stepLevelJ["disruptive"];

                PerturbateurData disruptor;

                // An empty disruptive object gives the placeholder code "empty" with zero quantity
                // and star modifier.
                if (perturbateurL.Count <= 0)
                    disruptor = new PerturbateurData("empty", 0, 0, "0");
                else
                    disruptor = new PerturbateurData((string)perturbateurL["code"], (int)perturbateurL["quantity"], (int)perturbateurL["starModifier"], (string)perturbateurL["hash"]);

                // Star thresholds come from keys "1", "2" and "3" of the level's stars object.
                Score score = new Score((int)stepLevelJ[STR_STARS]["1"], (int)stepLevelJ[STR_STARS]["2"], (int)stepLevelJ[STR_STARS]["3"]);

                // The step index i goes where the database path passes universeID, and the world
                // ID counted above follows the hash.
                tempList.Add(new Level((int)stepLevelJ["order"], score,
                   (int)stepLevelJ["questionNumber"], i, tempQuestions,
                   theme, disruptor, (int)stepLevelJ["errorCost"], (string)stepLevelJ[STR_HASH],
                                       worldID, 0, -1, -1, "none", 0, false));
            }
        }

        GameStatus.levels = tempList;
        GameStatus.walls = tempWalls;

        // GameStatus.level is left unchanged when no level was built.
        if (GameStatus.levels.Count > 0)
            GameStatus.level = GameStatus.levels[0];

        return tempList;
    }

    /// <summary>
    /// Same construction as the LitJson overload, except that the node itself is the step array and
    /// values are read through SimpleJSON's AsInt and Value accessors.
    /// </summary>
    public static List<Level> CreateListLevels(ref JSONNode node)
    {
        Debug.LogWarning("Creating List Level From API");

        List<Level> tempList = new List<Level>();
        List<Question> tempQuestions = new List<Question>();
        List<WallItem> tempWalls = new List<WallItem>();

        JSONNode stepI;
        JSONNode stepNext;
        JSONNode stepLevelJ;
        JSONNode themeK;
        JSONNode themeQuestionI;
        JSONNode perturbateurL;

        string STR_ID = "id";
        string STR_HASH = "hash";
        string STR_STARS = "stars";
        string STR_QUESTIONS = "questions";
        string STR_CHOICES = "choices";

        int worldID = 0;

        for (int i = 0; i < node.Count; i++)
        {
            if (i < node.Count - 1)
            {
                string rewardValue = string.Empty;
                string rewardtype = string.Empty;
                stepNext = node[i + 1];
                JSONNode rewardDat = stepNext["reward"];

                // An absent reward node compares equal to null in SimpleJSON, leaving both strings
                // empty; here reward is read as one object, not an array.
                if (rewardDat != null)
                {
                    rewardValue = rewardDat["value"].Value;
                    rewardtype = rewardDat["type"].Value;
                }

                // In this path, the wall's second argument is the id of the next step's first
                // level rather than its order.
                tempWalls.Add(new WallItem(stepNext["stars"].AsInt, stepNext["levels"][0][STR_ID].AsInt, stepNext["endStep"].AsInt == 1 ? true : false, stepNext[STR_HASH].Value, stepNext["price"].AsInt, rewardtype, rewardValue));

                if (stepNext["endStep"].AsInt == 1)
                {
                    worldID++;
                }
            }

            stepI = node[i];

            for (int j = 0; j < stepI["levels"].Count; j++)
            {
                stepLevelJ = stepI["levels"][j];
                tempQuestions = new List<Question>();
                themeK = stepLevelJ["theme"];

                for (int k = 0; k < themeK[STR_QUESTIONS].Count; k++)
                {
                    themeQuestionI = themeK[STR_QUESTIONS][k];
                    tempQuestions.Add(new Question(themeQuestionI[STR_ID].AsInt, themeK[STR_ID].AsInt, (string)themeQuestionI["label"],
                        themeQuestionI["answer"].AsInt, themeQuestionI[STR_HASH].Value));
                }

                Theme theme = new Theme(themeK[STR_ID].AsInt, (string)themeK["label"], (string)themeK[STR_CHOICES][0],
                    (string)themeK[STR_CHOICES][1], themeK[STR_HASH].Value);

                perturbateurL = stepLevelJ["disruptive"];

                PerturbateurData disruptor;

                // A disruptor counts as absent when its code is empty or missing, rather than by
                // member count.
                if (String.IsNullOrEmpty(perturbateurL["code"].Value))
                    disruptor = new PerturbateurData("empty", 0, 0, "0");
                else
                    disruptor = new PerturbateurData(perturbateurL["code"].Value, perturbateurL["quantity"].AsInt, perturbateurL["starModifier"].AsInt, perturbateurL["hash"].Value);

                Score score = new Score(stepLevelJ[STR_STARS]["1"].AsInt, stepLevelJ[STR_STARS]["2"].AsInt, stepLevelJ[STR_STARS]["3"].AsInt);

                tempList.Add(new Level(stepLevelJ["order"].AsInt, score,
                   stepLevelJ["questionNumber"].AsInt, i, tempQuestions,
                   theme, disruptor, stepLevelJ["errorCost"].AsInt, stepLevelJ[STR_HASH].Value,
                                       worldID, 0, -1, -1, "none", 0, false));
            }
        }
        GameStatus.levels = tempList;
        GameStatus.walls = tempWalls;

        if (GameStatus.levels.Count > 0)
            GameStatus.level = GameStatus.levels[0];

        return tempList;
    }

    /// <summary>
    /// Builds levels from the local tables Levels, Questions, Themes, Perturbateurs and Wall, each
    /// read in full. Rows are first wrapped with their theme ID parsed once. Every level row is
    /// then joined to its questions, theme and disruptor by theme ID. A wall is added whenever a
    /// level's universe ID exceeds the highest one seen so far.
    /// </summary>
    public static List<Level> CreateListLevels()
    {
        Debug.LogWarning("Creating List Level From Local BDD");
        List<Level> tempList = new List<Level>();
        List<Question> tempQuestions = new List<Question>();
        List<WallItem> tempWalls = new List<WallItem>();

        List<SQLiteAPIRow> dataLevel = DatabaseHandler.database.SelectItemFromTable("Levels", "numLevel, uneEtoile, deuxEtoile, troisEtoile, nbQuestions, universeID, themeID, version, fuelMalus,stars,unlocked,nbQuestions,levelID", "", -1);
        List<SQLiteAPIRow> dataQuestion = DatabaseHandler.database.SelectItemFromTable("Questions", "questionTheme, questionID, questionText, reponseQuestion, version", "", -1);
        List<SQLiteAPIRow> dataTheme = DatabaseHandler.database.SelectItemFromTable("Themes", "themeID, themeName, themeChoix1, themeChoix2, version", "", -1);
        List<SQLiteAPIRow> dataPerturbateurs = DatabaseHandler.database.SelectItemFromTable("Perturbateurs", "code,quantity,starModifier,hash,themeID", "", -1);
        List<SQLiteAPIRow> dataWall = DatabaseHandler.database.SelectItemFromTable("Wall", "rowid,nbStars,nextLevel,price,endStep,version,rewardType,rewardValue", "", -1);

        // Highest universe ID that already has a wall; universe 0 starts covered, so it never gets
        // one.
        int universe = 0;


        int numLvl;
        Score score;

        int nbQuestion;
        int uID;

        int themeID;

        string questionVersion;
        int malus;

        //--- Create List of Level Struct

        List<LevelBuild> levelBuilding = new List<LevelBuild>();

        for (int i = 0; i < dataLevel.Count; i++)
        {

            // Theme IDs are converted once here so that the join loops below compare ints.
            LevelBuild level = new LevelBuild(Convert.ToInt32(dataLevel[i].FindData("themeID").dataValue), dataLevel[i]);
            levelBuilding.Add(level);
        }

        ////--- Create List of Question Struct

        List<QuestionBuild> questionBuilding = new List<QuestionBuild>();

        for (int i = 0; i < dataQuestion.Count; i++)
        {
            QuestionBuild question = new QuestionBuild(Convert.ToInt32(dataQuestion[i].FindData("questionTheme").dataValue), dataQuestion[i]);
            questionBuilding.Add(question);
        }

        ////--- Create List of Theme Struct

        List<ThemeBuild> themeBuilding = new List<ThemeBuild>();

        for (int i = 0; i < dataTheme.Count; i++)
        {
            ThemeBuild theme = new ThemeBuild(Convert.ToInt32(dataTheme[i].FindData("themeID").dataValue), dataTheme[i]);
            themeBuilding.Add(theme);
        }

        List<PerturbateurBuild> perturbateursBuilding = new List<PerturbateurBuild>();

        for (int i = 0; i < dataPerturbateurs.Count; i++)
        {
            PerturbateurBuild pertub = new PerturbateurBuild(Convert.ToInt32(dataPerturbateurs[i].FindData("themeID").dataValue), dataPerturbateurs[i]);
            perturbateursBuilding.Add(pertub);
        }

        // Position of the level row in the order the Levels rows were returned, used as the wall's
        // next-level value. It advances once per row even when the row adds no level or several.
        int index = 0;
        //--- Construct Level Struct

        foreach (LevelBuild row in levelBuilding)
        {
            // Level cells are parsed from their string form with int.Parse, which throws on a
            // non-numeric cell and stops the build.
            uID = int.Parse(row.row.FindData("universeID").dataValue.ToString());
            numLvl = int.Parse(row.row.FindData("numLevel").dataValue.ToString());

            score = new Score(int.Parse(row.row.FindData("uneEtoile").dataValue.ToString()),
                int.Parse(row.row.FindData("deuxEtoile").dataValue.ToString()),
                int.Parse(row.row.FindData("troisEtoile").dataValue.ToString()));

            nbQuestion = int.Parse(row.row.FindData("nbQuestions").dataValue.ToString());
            themeID = row.themeID;

            questionVersion = row.row.FindData("version").dataValue.ToString();

            malus = int.Parse(row.row.FindData("fuelMalus").dataValue.ToString());

            // Collects every question of the level's theme, in Questions row order; a theme with
            // none leaves the list empty.
            tempQuestions = new List<Question>();

            //Fill level question List
            foreach (QuestionBuild question in questionBuilding)
            {
                if (question.questionThemeID == themeID)
                {
                    // Question text and version pass through AMTools.UnEscapeCharacters; IDs and
                    // the answer are parsed as ints.
                    tempQuestions.Add(new Question(int.Parse(question.row.FindData("questionID").dataValue.ToString()),
                                                        int.Parse(question.row.FindData("questionTheme").dataValue.ToString()),
                                                        AMTools.UnEscapeCharacters(question.row.FindData("questionText").dataValue.ToString()),
                                                        int.Parse(question.row.FindData("reponseQuestion").dataValue.ToString()),
                                                        AMTools.UnEscapeCharacters(question.row.FindData("version").dataValue.ToString())));
                }
            }

            //--- Find Theme for construction using theme ID
            if (dataTheme.Count > 0)
            {
                foreach (ThemeBuild data in themeBuilding)
                {
                    if (data.themeID == themeID)
                    {
                        SQLiteAPIRow themeRow = data.row;

                        Theme tempTheme = new Theme(
                            themeID,
                            AMTools.UnEscapeCharacters(themeRow.FindData("themeName").dataValue.ToString()),
                            AMTools.UnEscapeCharacters(themeRow.FindData("themeChoix1").dataValue.ToString()),
                            AMTools.UnEscapeCharacters(themeRow.FindData("themeChoix2").dataValue.ToString()),
                            AMTools.UnEscapeCharacters(themeRow.FindData("version").dataValue.ToString()));

                        // A level is added once per theme match. With no Perturbateurs row for
                        // its theme, the level gets the "empty" disruptor.
                        PerturbateurData disruptor = new PerturbateurData("empty", 0, 0, "0");

                        if (dataPerturbateurs.Count > 0)
                        {
                            foreach (PerturbateurBuild pertubateur in perturbateursBuilding)
                            {
                                // Disruptor rows are paired with levels by theme; the first
                                // matching row is used.
                                if (pertubateur.themeID == themeID)
                                {
                                    SQLiteAPIRow perturbateurRow = pertubateur.row;
                                    disruptor = new PerturbateurData(
                                        perturbateurRow.FindData("code").dataValue.ToString(),
                                        int.Parse(perturbateurRow.FindData("quantity").dataValue.ToString()),
                                        int.Parse(perturbateurRow.FindData("starModifier").dataValue.ToString()),
                                        perturbateurRow.FindData("hash").dataValue.ToString()
                                        );
                                    break;
                                }
                            }
                        }

                        // questionVersion, from the level row's version column, goes in the hash
                        // position, and every level built here gets world ID 0.
                        tempList.Add(new Level(numLvl, score,
                            nbQuestion, uID, tempQuestions,
                            tempTheme, disruptor, malus, questionVersion, 0, 0, -1, -1, "none", 0, false));
                    }
                }
            }
            else
            {
                // With an empty Themes table no row adds a level, but the walls below are still
                // created.
                Debug.LogError("Theme not founded");
            }

            // Example: rows with universe IDs 0, 0, 1, 1, 2 add the wall whose rowid is 1 at index
            // 2 and the one whose rowid is 2 at index 4.
            if (universe < uID)
            {
                for (int i = 0; i < dataWall.Count; i++)
                {
                    // The Wall table's rowid is matched against the universe ID.
                    if (Convert.ToInt32(dataWall[i].FindData("rowid").dataValue) == uID)
                    {
                        SQLiteAPIRow dataRow = dataWall[i];
                        WallItem wall = new WallItem(int.Parse(dataRow.FindData("nbStars").dataValue.ToString()),
                                                 index,
                                                 (int.Parse(dataRow.FindData("endStep").dataValue.ToString()) == 1) ? true : false,
                                                 (dataRow.FindData("version").dataValue.ToString()),
                                                 int.Parse(dataRow.FindData("price").dataValue.ToString()),
                                                 dataRow.FindData("rewardType").dataValue.ToString(),
                                                 dataRow.FindData("rewardValue").dataValue.ToString()
                                                 );
                        tempWalls.Add(wall);
                        universe = uID;
                    }
                }
            }

            index++;
        }

        GameStatus.levels = tempList;
        GameStatus.walls = tempWalls;

        if (GameStatus.levels.Count > 0)
            GameStatus.level = GameStatus.levels[0];

        return tempList;
    }

    /// <summary>
    /// Creates or reuses the board object for one level and names it after the level number. It
    /// sizes and nudges the number label, then hands the level, its saved stars and its unlock
    /// state to its LevelHandler, which is appended to GameStatus.levelHandlers. It needs
    /// plateauRoot, prefabLevel and levelsRows, which GenerateLD and its coroutine set.
    /// </summary>
    public static GameObject CreateLevelGO(ref Level lvl)
    {

        // Unless the disruptor code is "hide", its star modifier is added to all three thresholds.
        // Example: thresholds 10, 20 and 30 with modifier -2 become 8, 18 and 28.
        if (lvl.perturbateur.code != "hide")
        {
            lvl.score.scoreEtoile1 += lvl.perturbateur.starModifier;
            lvl.score.scoreEtoile2 += lvl.perturbateur.starModifier;
            lvl.score.scoreEtoile3 += lvl.perturbateur.starModifier;
        }

        GameObject newLevelRoot;

        // Level n reuses pool slot n-1 when the pool holds it; otherwise a new prefab instance is
        // added under Levels and appended to the pool.
        if (lvl.numLvl <= GameStatus.levelPool.Count)
        {
            newLevelRoot = GameStatus.levelPool[lvl.numLvl - 1];
            newLevelRoot.transform.parent = plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Levels");
        }
        else
        {
            newLevelRoot = NGUITools.AddChild(plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Levels").gameObject, prefabLevel);
            GameStatus.levelPool.Add(newLevelRoot);
        }

        newLevelRoot.name = lvl.numLvl.ToString();

        GameObject numLvlGO = newLevelRoot.transform.FindChild("numLevel").gameObject;
        numLvlGO.GetComponent<UIWidget>().width = 113;
        numLvlGO.GetComponent<UIWidget>().height = 146;

        // Numbers whose first digit is 1 have their anchor shifted left by 9.46 for 100 and above,
        // and by 3.5 for 1 and for 10 to 19. The shift is subtracted from the current offset, and
        // the anchor is enabled to apply it.
        if (lvl.numLvl.ToString()[0] == '1')
        {
            if (lvl.numLvl >= 100)
                numLvlGO.GetComponent<UIAnchor>().pixelOffset.x -= 9.46f;
            else
                numLvlGO.GetComponent<UIAnchor>().pixelOffset.x -= 3.5f;

            numLvlGO.GetComponent<UIAnchor>().enabled = true;
        }

        UILabel numLabel = numLvlGO.GetComponent<UILabel>();
        numLvlGO.name = numLabel.text = lvl.numLvl.ToString();

        // The child must be renamed before the lookup on the next line, which finds it by a name
        // built from the root's name, itself the level number.
        newLevelRoot.transform.FindChild("LevelX").name = "Level" + lvl.numLvl;
        LevelHandler lvlHandler = newLevelRoot.transform.FindChild("Level" + newLevelRoot.name).GetComponent<LevelHandler>();
        lvlHandler.sticker = newLevelRoot;
        // Saved row n-1 belongs to level n, and its unlocked cell counts only when it is the exact
        // string "true". Without a row, the level starts with 0 stars and locked.
        if (levelsRows.Count > lvl.numLvl - 1)
        {
            lvlHandler.SetLevel(lvl, int.Parse(levelsRows[lvl.numLvl - 1].FindData("stars").dataValue.ToString()), (levelsRows[lvl.numLvl - 1].FindData("unlocked").dataValue.ToString() == "true") ? true : false);
        }
        else
            lvlHandler.SetLevel(lvl, 0, false);

        GameStatus.levelHandlers.Add(lvlHandler);
        return newLevelRoot;
    }

    public static void EmptyLevels()
    {
        // Any child of Levels not itself named "Levels" is destroyed. Pooled objects in
        // GameStatus.levelPool are destroyed too, so the pool is emptied.
        foreach (Transform prop in plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Levels"))
        {
            if (prop.name != "Levels")
                Destroy(prop.gameObject);
        }
        GameStatus.levelPool.Clear();
    }

    /// <summary>
    /// Creer un GO Wall lié a un level (donc a un numéro de level) au depart le prochain level a débloquer sera le premier level du lot
    /// </summary>
    /// <param name="nextLevel">nextLevel est le premier level du lot</param>
    public static GameObject CreateWallGO(LevelHandler nextLevel, int starCap, bool endOfWorld, string hash, int price, string rewardType, string rewardValue, int wallIndex)
    {
        // Wall slot wallIndex is reused when the pool already holds it; otherwise a new wall
        // prefab is added under Walls and appended.
        GameObject newWallRoot;

        if (wallIndex >= GameStatus.wallPool.Count)
        {
            newWallRoot = NGUITools.AddChild(plateauRoot.transform.Find
            ("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Walls").gameObject, prefabWall);
            GameStatus.wallPool.Add(newWallRoot);
        }
        else
        {
            newWallRoot = GameStatus.wallPool[wallIndex];
            newWallRoot.transform.parent = plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Walls");
        }

        newWallRoot.name = "Wall";
        Wall newWall = newWallRoot.GetComponent<Wall>();
        newWall.endOfWorld = endOfWorld;
        newWall.alertCoinPopupHandler = instance.alertPopupHandler;
        newWall.noMoreCoinPanel = instance.noMoreCoinPanel;
        newWall.shaked = plateauRoot.transform.Find("Anchor/Camera").GetComponent<Camera>();
        newWall.nextLevel = nextLevel;
        newWall.starsCap = starCap;
        newWall.hash = hash;
        newWall.price = price;
        newWall.sizeOnePopup = instance.sizeOnePopup;
        newWall.unlockedCar = instance.unlockedCar;
        newWall.roundPopupHandler = instance.roundPopupHandler;
        newWall.roundPanel = instance.roundPanel;
        newWall.roundPanelLabel = instance.roundPanelLabel;
        newWall.stepGiveGold = instance.stepGiveGoldPanel;
        newWall.panelFriendRequestAlready = instance.panelFriendRequestAlready;

        newWall.rewardType = rewardType;
        newWall.rewardValue = rewardValue;
        // The wall takes the counters' current values, and they advance only afterwards. Example:
        // if the first wall ends a world, it gets step 1 and world 1, and the next wall gets step
        // 2 and world 2.
        newWall.numStep = curStepID;
        newWall.numWorld = curWorldID;

        newWall.labelGoldPrice.text = price.ToString();
        // Scale is reset to the prefab's, as it is for level objects.
        newWall.transform.localScale = prefabWall.transform.localScale;

        newWall.gameObject.SetActive(true);
        newWall.MajDisplay();

        if (endOfWorld)
            curWorldID++;

        curStepID++;

        return newWallRoot;
    }

    /// <summary>
    /// Detruit tous les murs
    /// </summary>
    public static void EmptyWalls()
    {
        // Destroys every child except one named "Walls", then empties the pool so that later walls
        // are created new.
        foreach (Transform prop in plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Walls"))
        {
            if (prop.name != "Walls")
            {
                Destroy(prop.gameObject);
            }
        }
        GameStatus.wallPool.Clear();
    }

    /// <summary>
    /// GenerateLD and GenerateLD_CR set these. The create and empty methods all navigate from
    /// plateauRoot, so they need GenerateLD to have run.
    /// </summary>
    private static GameObject plateauRoot;
    private static GameObject prefabWall;
    private static GameObject prefabLevel;

    /// <summary>
    /// Stores the board root and starts the layout coroutine on the scene instance. The board is
    /// built over several frames, and LDbuilded turns true when it is done.
    /// </summary>
    public static void GenerateLD(ref GameObject plateau)
    {
        plateauRoot = plateau;
        instance.StartCoroutine(instance.GenerateLD_CR(plateauRoot));
    }

    public IEnumerator GenerateLD_CR(GameObject plateau)
    {
        // The "1" condition selects every row; ordering by numLevel is what lets CreateLevelGO
        // index rows by level number minus one.
        levelsRows = DatabaseHandler.database.SelectItemFromTable("Levels", "stars, unlocked", "1 ORDER BY numLevel ASC", -1);

        Debug.LogWarning("Emptying Plateau ( Levels / Walls )");
        // Existing walls and levels are destroyed and both pools cleared, so this pass
        // instantiates fresh objects.
        EmptyWalls();
        EmptyLevels();

        Debug.LogWarning("Creating Plateau ( Levels / Walls )");

        int numLevelInUniverse = 0;
        int curUniID = 0;

        UI2DSprite lastGrid = plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Grids/Grid").GetComponent<UI2DSprite>();
        prefabWall = Resources.Load<GameObject>("Prefabs/WallRootPrefab");
        prefabLevel = Resources.Load<GameObject>("Prefabs/LevelRootPrefab");

        // The board is activated during layout and its prior state remembered. That state is
        // restored near the end and then overridden by the first-launch check.
        bool panelActive = plateauRoot.activeInHierarchy;
        plateauRoot.SetActive(true);

        // Spacing comes from the assets themselves: wall width from the wall prefab, and level
        // spacing from the grid sprite's texture width.
        offsetOfAWall = prefabWall.GetComponent<UIWidget>().width;
        offsetBetweenLevels = lastGrid.GetComponent<UI2DSprite>().sprite2D.texture.width;

        int paysageID = 0;

        // Six landscapes keyed 0 to 5, each with a tint; paysageID steps through them as
        // end-of-world walls are passed.
        Dictionary<int, GameObject> dicoIDUnivers = new Dictionary<int, GameObject>();
        Dictionary<int, Color> dicoIDRVB = new Dictionary<int, Color>();

        dicoIDUnivers.Add(0, plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/FutureCity").gameObject);
        dicoIDRVB.Add(0, new Color(4f / 255f, 101f / 255f, 172f / 255f));

        dicoIDUnivers.Add(1, plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Feerique").gameObject);
        dicoIDRVB.Add(1, new Color(254f / 255f, 59f / 255f, 225f / 255f));

        dicoIDUnivers.Add(2, plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Jungle").gameObject);
        dicoIDRVB.Add(2, new Color(148f / 255f, 228f / 255f, 93f / 255f));

        dicoIDUnivers.Add(3, plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Western").gameObject);
        dicoIDRVB.Add(3, new Color(229f / 255f, 157f / 255f, 67f / 255f));

        dicoIDUnivers.Add(4, plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Banquise").gameObject);
        dicoIDRVB.Add(4, new Color(194f / 255f, 245f / 255f, 1f));

        dicoIDUnivers.Add(5, plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Mars").gameObject);
        dicoIDRVB.Add(5, new Color(106f / 255f, 201f / 255f, 0f));

        for (int i = 0; i < GameStatus.levels.Count; i++)
        {
            Level currentLevel = GameStatus.levels[i];

            // Layout ends at the first level past the cap, so entries after it are skipped even if
            // their numbers are lower.
            if (currentLevel.numLvl > LAST_LEVEL_TO_LOAD)
                break;

            GameObject LevelGO = CreateLevelGO(ref currentLevel);

            LastLevelGO = LevelGO;

            // x = (numLvl - universeID) * spacing + universeID * wallWidth - universeID * 2 *
            // gridOffset, at y -74. Example: with spacing 258, wall width 300 and gridOffset 0.2,
            // level 10 in universe 1 sits at 9 * 258 + 300 - 0.4 = 2621.6.
            LevelGO.transform.localPosition = new Vector3((currentLevel.numLvl - currentLevel.universeID) * offsetBetweenLevels + (offsetOfAWall * currentLevel.universeID) - (currentLevel.universeID * (gridOffset * 2f)), -74, LevelGO.transform.localPosition.z);
            LevelGO.transform.localScale = prefabLevel.transform.localScale;

            // A rise in universe ID puts one wall before this level, whatever the size of the
            // rise, using GameStatus.walls[new ID - 1].
            if (curUniID < currentLevel.universeID)
            {
                curUniID = currentLevel.universeID;

                // Closes the previous grid: its width is the number of levels counted since the
                // last wall, excluding the level that triggered that wall, times the spacing.
                if (lastGrid != null)
                    lastGrid.transform.GetComponent<UIWidget>().width = Mathf.RoundToInt(numLevelInUniverse * offsetBetweenLevels);

                // Waits 0.1 s at each wall, spreading the layout over frames, then activates this
                // level before its wall is built.
                yield return new WaitForSeconds(0.1f);

                LevelGO.SetActive(true);

                GameObject WallGO = CreateWallGO(
                    LevelGO.transform.FindChild("Level" + LevelGO.name).GetComponent<LevelHandler>(),
                    GameStatus.walls[curUniID - 1].nbStars,
                    GameStatus.walls[curUniID - 1].endWorld,
                    GameStatus.walls[curUniID - 1].hash,
                    GameStatus.walls[curUniID - 1].price,
                    GameStatus.walls[curUniID - 1].rewardType,
                    GameStatus.walls[curUniID - 1].rewardValue,
                    currentLevel.universeID);

                // The wall sits at the end of the previous grid plus half a wall width, rounded to
                // whole pixels.
                WallGO.transform.localPosition = new Vector3(Mathf.RoundToInt(lastGrid.transform.localPosition.x + lastGrid.transform.GetComponent<UIWidget>().width + (offsetOfAWall * 0.5f)),
                    0, WallGO.transform.localPosition.z);

                // The wall's own Grid child becomes the next grid. It is shifted left by
                // universeID * gridOffset, rounded, and moved under Grids, so its width is set at
                // the next wall and widened with the others at the end.
                lastGrid = WallGO.transform.FindChild("Grid").GetComponent<UI2DSprite>();

                Vector3 temp = lastGrid.transform.localPosition;
                temp.x -= currentLevel.universeID * gridOffset;

                temp.x = Mathf.RoundToInt(temp.x);
                lastGrid.transform.localPosition = temp;

                lastGrid.transform.parent = plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Grids");

                // The wall's Rajout texture takes the tint of the current landscape.
                WallGO.transform.FindChild("Rajout").GetComponent<UITexture>().color = dicoIDRVB[paysageID];

                WallChecker.walls.Add(WallGO.GetComponent<Wall>());

                numLevelInUniverse = 0;

                // At an end-of-world wall, the next landscape, if any, is placed paysageWidth to
                // the right of the wall, converted into the landscapes' local space. The current
                // landscape is then trimmed beyond the wall.
                if (GameStatus.walls[currentLevel.universeID - 1].endWorld)
                {
                    if (dicoIDUnivers.Count > paysageID + 1)
                    {
                        Vector3 npos = dicoIDUnivers[paysageID + 1].transform.localPosition;

                        Vector3 tempPos = dicoIDUnivers[paysageID + 1].transform.parent.InverseTransformPoint(WallGO.transform.position);
                        npos.x = tempPos.x + paysageWidth;

                        dicoIDUnivers[paysageID + 1].transform.localPosition = npos;
                    }

                    CleanWorld(dicoIDUnivers[paysageID].transform, ref WallGO);

                    paysageID++;
                }
            }
            else
            {
                numLevelInUniverse++;
            }

            // Each level object is left inactive after placement, including one activated for its
            // wall.
            LevelGO.SetActive(false);
        }

        // Landscapes after the current one were never reached, so they are logged and hidden.
        for (int i = paysageID + 1; i < dicoIDUnivers.Count; i++)
        {
            Debug.LogError("Forget Level : " + dicoIDUnivers[i].gameObject.name + " ID : " + i);
            dicoIDUnivers[i].gameObject.SetActive(false);
        }

        // Each grid under Grids gets one unit of extra width.
        foreach (Transform gridchild in plateauRoot.transform.Find("Anchor/PlateauPanel/DragablePanel/AnchorPaysages/Grids"))
        {
            UIWidget wTemp = gridchild.GetComponent<UIWidget>();
            wTemp.width++;
        }

        yield return new WaitForSeconds(0.1f);

        // Restores the board's earlier active state, rebuilds the visibility lists and lets
        // VisibilityHandler update, then shows the board only when this is not a first launch.
        plateauRoot.SetActive(panelActive);

        VisibilityHandler.MajWidgetsLists();
        Debug.LogError("LEVEL HANDLER SIZE:" + GameStatus.levelHandlers.Count);
        FindObjectOfType<VisibilityHandler>().canUpdate = true;
        plateauRoot.SetActive(!SQ.API.Infos.firstLaunch);

        WallChecker.CheckWalls();

        LDbuilded = true;

        Destroy(GameObject.Find("UI Pool"));
        yield return null;
    }


    /// <summary>
    /// Removes every mesh child, outside "Item1", whose scaled left edge lies right of the wall in
    /// that child's space. A child with a null sharedMesh is logged and kept.
    /// </summary>
    public static void CleanWorld(Transform world, ref GameObject WallGO)
    {
        Debug.LogError("Cleaning : " + world.name);

        foreach (Transform child in world)
        {
            // Children named "Item1" are left untouched.
            if (child.name != "Item1")
            {
                foreach (Transform grandChild in child)
                {
                    if (grandChild.GetComponent<MeshFilter>() != null)
                    {
                        if (grandChild.GetComponent<MeshFilter>().sharedMesh == null)
                        {
                            Debug.LogError(grandChild.transform.parent);
                            continue;
                        }

                        // Bounds are recomputed from the shared mesh's vertices before being read;
                        // this changes the shared mesh itself.
                        grandChild.GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();

                        // Example: local x 50, bounds min x -10 and scale 2 give 30, so the
                        // grandchild is destroyed when the wall lies left of 30 in the child's
                        // space.
                        float xMax = grandChild.localPosition.x + (grandChild.GetComponent<MeshFilter>().sharedMesh.bounds.min.x * grandChild.localScale.x);

                        // The wall is converted into the child's space, the same space as the
                        // grandchild's local position.
                        Vector3 tempPos = child.InverseTransformPoint(WallGO.transform.position);

                        if (xMax > tempPos.x)
                            Destroy(grandChild.gameObject);
                    }

                }

            }
        }
    }
}

/// <summary>
/// Pairs a Questions row with its theme ID, parsed once for the join in the database path.
/// </summary>
public class QuestionBuild
{
    public int questionThemeID;
    public SQLiteAPIRow row;

    public QuestionBuild(int questionThemeID, SQLiteAPIRow row)
    {
        this.questionThemeID = questionThemeID;
        this.row = row;
    }
}

/// <summary>
/// Pairs a Themes row with its parsed theme ID.
/// </summary>
public class ThemeBuild
{
    public int themeID;
    public SQLiteAPIRow row;

    public ThemeBuild(int themeID, SQLiteAPIRow row)
    {
        this.themeID = themeID;
        this.row = row;
    }
}

/// <summary>
/// Pairs a Perturbateurs row with its theme ID; the one-argument constructor leaves themeID at 0,
/// which matches theme 0 in the join.
/// </summary>
public class PerturbateurBuild
{
    public SQLiteAPIRow row;
    public int themeID;

    public PerturbateurBuild(SQLiteAPIRow row)
    {
        this.row = row;
    }

    public PerturbateurBuild(int themeID, SQLiteAPIRow row)
    {
        this.row = row;
        this.themeID = themeID;
    }
}
