/*
 * Waits for the database update flag, giving up after five seconds. It then rebuilds
 * GameStatus.levels from the Levels table, reading one numLevel per child of the levels transform.
 * On a first launch, recorded in PlayerPrefs, it points GameStatus.level at the first level and
 * shows the 2D root with its back panel and camera. Otherwise it activates the board object.
 */
using UnityEngine;
using System.Collections;
using BoardGames.GameLogic;
using System.Collections.Generic;

/**
* Load various elements from database
**/
public class LevelLoading : MonoBehaviour
{
    public Transform levels;
    public GameObject plateau;
    private float startTime = 0;

    void Start()
    {
    }
    
    IEnumerator WaitForDatabase() 
    { 
        Debug.Log("START WAITING");
        startTime = Time.time; 
        // The wait ends either when the flag is set or after five seconds, and the code below runs
        // in both cases, so the queries can run against a database that has not finished updating.
        while (!DatabaseHandler.databaseUpdated && Time.time - startTime < 5) 
        {
            Debug.Log("Waiting for database");
            yield return null; 
        }

        #region SET LEVELS
        Debug.LogError("Creating Levels");
        GameStatus.levels = new List<Level>();
        
        int i = 1;
        // The index is 1-based to match numLevel: with three children, the loop queries numLevel
        // 1, 2 and 3. Numbers with no row are skipped, so the list can be shorter than childCount.
        while(i <= levels.childCount)
        {
            Transform level = levels.GetChild(i-1).FindChild("Level" + i);

            if( DatabaseHandler.database.SelectAllFromTable("Levels","numLevel = " + i,-1).Count > 0)
            {
                // Only the first matching row is read; the casts below expect each column to hold
                // a boxed int.
                SQLiteAPIRow row = DatabaseHandler.database.SelectAllFromTable("Levels"," numLevel = " + i,-1)[0];
                int numLevel = (int)row.FindData("numLevel").dataValue;
                int uneEtoile = (int)row.FindData("uneEtoile").dataValue;
                int deuxEtoile = (int)row.FindData("deuxEtoile").dataValue;
                int troisEtoile = (int)row.FindData("troisEtoile").dataValue;
                int nbQuestions = (int) row.FindData("nbQuestions").dataValue;
                int idTheme = (int)row.FindData("themeID").dataValue;
                int universeID = (int)row.FindData("universeID").dataValue;
                
                Score score = new Score(uneEtoile,deuxEtoile,troisEtoile);
                
                Level levelInstance = new Level(numLevel,score,nbQuestions,universeID);
                GameStatus.levels.Add(levelInstance);
            }
            i++;
        }
        #endregion
        #region IF FIRST LAUNCH
        // A missing key counts as not a first launch and falls through to the board branch.
        if (PlayerPrefs.HasKey("firstLaunch") && PlayerPrefs.GetInt("firstLaunch") == 0)
        {
            // This needs at least one level row; with an empty list the indexing throws.
            GameStatus.level = GameStatus.levels[0];
            GameStatus.root2D.SetActive(true);
            GameStatus.root2D.GetComponent<GameNavigation>().backPanel.SetActive(true);

            GameStatus.root2D.GetComponentInChildren<Camera>().enabled = true;
        }
        #endregion
        else
        {
            plateau.SetActive(true);
        }
    }
}
